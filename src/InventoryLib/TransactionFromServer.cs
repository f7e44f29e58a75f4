/*
 * Holds one transaction as received from the server, split into a source side (From...) and a
 * destination side (To...). Read-only properties turn the referenced objects, numbers and dates
 * into display text. Each of these returns an empty string, or 0 for quantities, when its backing
 * object is null or its value is unset, so a view can bind to them without null checks.
 * DateTime.MinValue marks an unset date, and set dates show as two-digit month/day/year. EndingQty
 * combines the starting quantity with the change according to TransType.
 */
using SQLite;
using System;

namespace GalleDor.InventoryLib
{
    public class TransactionFromServer : IHasId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Compared against "Loss" and "Move" in EndingQty, and any other value counts as an
        /// increase.
        /// </summary>
        public string TransType { get; set; }

        public Prdtl2 FromPrdtl2 { get; set; }

        public Product FromProduct { get; set; }
        public Plant FromPlant { get; set; }
        public Location FromLocation { get; set; }
        public double FromQty { get; set; }
        /// <summary>
        /// Taken from FromProduct.Pltnme, not from FromPlant, so it is empty whenever FromProduct
        /// is null, even if FromPlant is set.
        /// </summary>
        public string FromPlantName
        {
            get
            {
                if (FromProduct != null)
                {
                    return FromProduct.Pltnme;
                }
                else
                {
                    return "";
                }
            }
        }

        private ProductionType FromProductionType;
        public string FromProductionTypeName
        {
            get
            {
                if (FromProductionType != null)
                {
                    return FromProductionType.Description;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Prefers the product description and falls back to the production type description, then
        /// to an empty string. ToDescription uses the same order.
        /// </summary>
        public string FromDescription
        {
            get
            {
                if(FromProduct != null)
                {
                    return FromProduct.ProdDescr;
                }
                else if(FromProductionType!= null)
                {
                    return FromProductionType.Description;
                }
                else
                {
                    return "";
                }
            }
        }

        public string FromSourceName
        {
            get
            {
                if (FromLocation != null)
                {
                    return FromLocation.Title;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Looks up the Locseg through Repository by the detail's Locseg code on every read. It
        /// returns empty when there is no source detail or no match.
        /// </summary>
        public string FromLocsegName
        {
            get
            {
                if (FromPrdtl2 != null)
                {
                    string name = "";
                    Locseg locseg = Repository.LocsegDB.FindLocseg(FromPrdtl2.Locseg);
                    if(locseg!= null)
                    {
                        name = locseg.Name;
                    }
                    return name;
                }
                else
                {
                    return "";
                }
            }
        }

        public string FromCategoryDesc
        {
            get
            {
                if (FromPrdtl2 != null)
                {
                    return FromPrdtl2.CategoryDescr;
                }
                else
                {
                    return "";
                }
            }
        }

        public string FromRowSeqStr
        {
            get
            {
                if (FromPrdtl2 != null)
                {
                    return FromPrdtl2.RowSeqStr;
                }
                else
                {
                    return "";
                }
            }
        }
        public string FromPickOrderStr
        {
            get
            {
                if (FromPrdtl2 != null)
                {
                    return FromPrdtl2.PickOrderStr;
                }
                else
                {
                    return "";
                }
            }
        }
        /// <summary>
        /// Reserved and unsaleable counts read from the source detail, or 0 when there is none.
        /// </summary>
        public double FromReserved
        {
            get
            {
                if (FromPrdtl2 != null)
                {
                    return FromPrdtl2.Reserved;
                }
                else
                {
                    return 0;
                }
            }
        }
        public double FromUnsaleable
        {
            get
            {
                if (FromPrdtl2 != null)
                {
                    return FromPrdtl2.Unsaleable;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Starts at MinValue, which FromPlantDateStr treats as unset and shows as an empty string.
        /// </summary>
        public DateTime FromPlantDate { get; set; } = DateTime.MinValue;
        public string FromPlantDateStr
        {
            get
            {
                if (FromPlantDate > DateTime.MinValue )
                {
                    return FromPlantDate.ToString("MM/dd/yy");
                }
                else
                {
                    return "";
                }
            }
        }

        public DateTime FromSellDate { get; set; } = DateTime.MinValue;
        public string FromSellDateStr
        {
            get
            {
                if (FromSellDate > DateTime.MinValue )
                {
                    return FromSellDate.ToString("MM/dd/yy");
                }
                else
                {
                    return "";
                }
            }
        }



        //TO
        public string ToPltno { get; set; }
        public string ToPltnme { get; set; }
        public Product ToProduct { get; set; }
        public Location ToLocation { get; set; }
        public ProductionType ToProductionType { get; set; }
        public Locseg ToLocseg { get; set; }
        public Category ToCategory { get; set; }
        public Reason Reason { get; set; }
        public double Qty { get; set; }


        /// <summary>
        /// Loss and Move remove Qty from the starting quantity, and every other type adds it. For
        /// example, with FromQty 100 and Qty 30, a Loss gives 70 and an Adj gives 130.
        /// </summary>
        public double EndingQty
        {
            get
            {
                double result = 0;
                if (TransType == "Loss" || TransType == "Move")
                {
                    result = FromQty - Qty;
                }
                else
                {
                    result = FromQty + Qty;
                }
                return result;
            }
        }

        /// <summary>
        /// Returns the production type's Pnt code. ToProductionTypeName returns its description.
        /// </summary>
        public string ToProductionTypeCode
        {
            get
            {
                if (ToProductionType == null)
                {
                    return "";
                }
                return ToProductionType.Pnt;
            }
        }
        public string ToProductionTypeName
        {
            get
            {
                if(ToProductionType== null)
                {
                    return "";
                }
                return ToProductionType.Description;
            }
        }
        public string ToDescription
        {
            get
            {
                if (ToProduct != null)
                {
                    return ToProduct.ProdDescr;
                }
                else if (ToProductionType != null)
                {
                    return ToProductionType.Description;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Code and name pairs: ToSourceCode, ToLocsegCode and ToCategoryCode give the server-side
        /// code, and the matching ...Name or ...Descr property gives the readable text.
        /// </summary>
        public string ToSourceCode
        {
            get
            {
                if (ToLocation == null)
                {
                    return "";
                }
                return ToLocation.Source;
            }
        }
        public string ToSourceName
        {
            get
            {
                if(ToLocation == null)
                {
                    return "";
                }
                return ToLocation.Title;
            }
        }
        public string ToLocsegCode
        {
            get
            {
                if (ToLocseg == null) { return ""; }
                return ToLocseg.ServerLocsegId;
            }
        }

        public string ToLocsegName
        {
            get
            {
                if(ToLocseg == null)
                {
                    return "";
                }
                return ToLocseg.Name;
            }
        }

        public string ToCategoryCode
        {
            get
            {
                if (ToCategory == null)
                {
                    return "";
                }
                return ToCategory.ServerCategoryId;
            }
        }
        public string ToCategoryDescr
        {
            get
            {
                if (ToCategory == null)
                {
                    return "";
                }
                return ToCategory.Description;
            }
        }

        public string ReasonStr
        {
            get
            {
                if (this.Reason == null)
                {
                    return "";
                }
                return this.Reason.Name;
            }
        }

        private int _toRowSeq;
        public int ToRowSeq
        {
            get { return _toRowSeq; }
            set { _toRowSeq = value; }
        }
        /// <summary>
        /// Shows zero and negative values as empty, so the default of 0 set in the constructor
        /// displays blank. A value of 12 shows as "12".
        /// </summary>
        public string ToRowSeqStr
        {
            get
            {
                if (_toRowSeq > 0)
                {
                    return Convert.ToString(_toRowSeq);
                }
                else
                {
                    return "";
                }

            }
        }
        private int _toPickOrder;
        public int ToPickOrder
        {
            get { return _toPickOrder; }
            set { _toPickOrder = value; }
        }
        /// <summary>
        /// Same rule as ToRowSeqStr: values above zero are shown, anything else is blank.
        /// </summary>
        public string ToPickOrderStr
        {
            get
            {
                if (_toPickOrder > 0)
                {
                    return Convert.ToString(_toPickOrder);
                }
                else
                {
                    return "";
                }
            }
        }
        private double _toUnsaleable;
        public double ToUnsaleable
        {
            get { return _toUnsaleable; }
            set { _toUnsaleable = value; }
        }
        /// <summary>
        /// Convert.ToInt32 rounds to the nearest whole number, with halves going to the even
        /// neighbour, and "#,0" adds group separators of the current culture. For example, 1234.6
        /// shows as "1,235" and 2.5 as "2". Unlike the other strings, zero shows as "0" rather than
        /// blank.
        /// </summary>
        public string ToUnsaleableStr
        {
            get
            {
                return (Convert.ToInt32(_toUnsaleable)).ToString("#,0");
            }
        }

        private double _toReserved;
        public double ToReserved
        {
            get { return _toReserved; }
            set { _toReserved = value; }
        }
        /// <summary>
        /// Same rounding and grouping as ToUnsaleableStr, applied to the reserved quantity.
        /// </summary>
        public string ToReservedStr
        {
            get
            {
                return (Convert.ToInt32(_toReserved)).ToString("#,0");
            }
        }

        /// <summary>
        /// Transaction date. MinValue means unset, and TxDateStr then shows an empty string.
        /// </summary>
        public DateTime TxDate { get; set; } = DateTime.MinValue;
        public string TxDateStr
        {
            get
            {
                if (TxDate > DateTime.MinValue)
                {
                    return TxDate.ToString("MM/dd/yy");
                }
                else
                {
                    return "";
                }
            }
        }
        /// <summary>
        /// Has no initializer. The constructor sets it and ToPlantDate to MinValue, so both start
        /// out as unset.
        /// </summary>
        public DateTime ToSellDate { get; set; }
        public string ToSellDateStr
        {
            get
            {
                if (ToSellDate > DateTime.MinValue)
                {
                    return ToSellDate.ToString("MM/dd/yy");
                }
                else
                {
                    return "";
                }
            }
        }

        public DateTime ToPlantDate { get; set; }
        public string ToPlantDateStr
        {
            get
            {
                if (ToPlantDate > DateTime.MinValue )
                {
                    return ToPlantDate.ToString("MM/dd/yy");
                }
                else
                {
                    return "";
                }
            }
        }

        public string CountedBy { get; set; }
        public string Logname { get; set; }
        public string Trackid { get; set; }

        public string FromTrackid { get; set; }
        /// <summary>
        /// Sets the row sequence to 0 and both destination dates to MinValue, so all of them
        /// display blank until they are assigned.
        /// </summary>
        public TransactionFromServer()
        {
            ToRowSeq = 0;
            ToPlantDate = DateTime.MinValue;
            ToSellDate = DateTime.MinValue;
        }

    }
}
