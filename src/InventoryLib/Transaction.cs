/*
 * Holds one inventory transaction: a source stock record, the destination values it sets, and the
 * quantities it moves or adjusts. Each destination value is kept as an id plus a cached lookup
 * object from the CPGlobals repositories, and the display strings re-query when the cache is
 * empty. Source values are read through FromPrdtl2ForDisplay, which falls back to an empty record.
 * The typed constructor validates the type and then either clears the destination for New or
 * copies it from the source record. Change notifications come from most setters, so a bound form
 * sees destination and quantity edits.
 */
using System;
using System.ComponentModel;
using SQLite;

namespace GalleDor.InventoryLib
{
    public class Transaction : IHasId, INotifyPropertyChanged
    {
        #region PropertyChange
        /// <summary>
        /// Raised only by the To*, quantity, row, pick order and date setters; changing TransType
        /// or FromPrdtl2Id raises nothing.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        // Create the OnPropertyChanged method to raise the event
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no handler attached the call does nothing, which is always the case inside the
            // constructors.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// -1 until SQLite-net assigns it on insert, so that SaveElement inserts a new transaction.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// The typed constructor accepts only "Loss", "Adj", "New" or "Move", and the default
        /// constructor leaves it "". IsNotesOnly, DeltaQty and ToAvailable compare it literally and
        /// case-sensitively.
        /// </summary>
        public string TransType { get; set; }

        #region FromPrdtl2Properties
        /// <summary>
        /// Cache of the source record; -1 in the id means there is no source, as for New.
        /// </summary>
        private Prdtl2 _fromprdtl2 = null;
        private int _fromprdtl2id = -1;

        public int FromPrdtl2Id
        {
            get { return this._fromprdtl2id; }
            set
            {
                // Any negative id is stored as -1 and drops the cache, so -5 and -1 behave the
                // same.
                if (value < 0)
                {
                    this._fromprdtl2 = null;
                    this._fromprdtl2id = -1;
                    return;
                }
                this._fromprdtl2id = value;
                // The lookup may return null; FromPrdtl2ForDisplay then retries on each read.
                this._fromprdtl2 = CPGlobals.Prdtl2Repository.GetPrdtl2(value);
            }
        }
        
        // Use for display only.  The actual record should never be updated.
        public Prdtl2 FromPrdtl2ForDisplay
        {
            get
            {
                if (this._fromprdtl2 == null)
                {
                    // This is usually because the prdtl2 record wasn't available from the server.
                    this._fromprdtl2 = CPGlobals.Prdtl2Repository.GetPrdtl2(this._fromprdtl2id);
                }
                // The empty record is not cached, so while the source is missing every read
                // queries the repository again and returns a new empty record.
                if (this._fromprdtl2 == null)
                {
                    // Return an empty record for display
                    return Prdtl2.GetEmptyPrdtl2();
                }
                return this._fromprdtl2;
            }
        }

        /// <summary>
        /// Like every From* getter below, this reads through FromPrdtl2ForDisplay, so with no
        /// source it returns the empty record's value instead of throwing.
        /// </summary>
        public string FromTrackid
        {
            get
            {
                return this.FromPrdtl2ForDisplay.TrackId;
            }
        }

        public int FromProductId
        {
            get
            {
                return this.FromPrdtl2ForDisplay.ProductId;
            }
        }

        public string FromServerProductId
        {
            get
            {
                return this.FromPrdtl2ForDisplay.ProductStr;
            }
        }

        public string FromProdDesc
        {
            get
            {
                return this.FromPrdtl2ForDisplay.ProdDescr;
            }
        }

        public int FromPlantId
        {
            get
            {
                return this.FromPrdtl2ForDisplay.PlantId;
            }
        }

        public string FromPlant
        {
            get
            {
                return this.FromPrdtl2ForDisplay.Pltnme;
            }
        }

        public int FromProductionTypeId
        {
            get
            {
                return this.FromPrdtl2ForDisplay.ProductionTypeId;
            }
        }

        public string FromProductionType
        {
            get
            {
                return this.FromPrdtl2ForDisplay.ProductionTypeStr;
            }
        }

        public int FromLocationId
        {
            get
            {
                return this.FromPrdtl2ForDisplay.SourceId;
            }
        }

        public string FromSourceName
        {
            get
            {
                return this.FromPrdtl2ForDisplay.SourceName;
            }
        }

        public string FromLocseg
        {
            get
            {
                return this.FromPrdtl2ForDisplay.Locseg;
            }
        }

        /// <summary>
        /// Passed through as the record formats it, unlike the To*Str quantities, which this class
        /// formats as "#,0".
        /// </summary>
        public string OrigQtyStr
        {
            get
            {
                return this.FromPrdtl2ForDisplay.OrigQtyStr;
            }
        }

        public string PrevQtyStr
        {
            get
            {
                // Uses the default ToString of PrevQty with no grouping, so 1234.5 shows as
                // "1234.5" and not as "1,235".
                return this.FromPrdtl2ForDisplay.PrevQty.ToString();
            }
        }
#endregion

        #region From and To records
        // The source record; the empty record where there is none (New).
        public Prdtl2 FromPrdtl2
        {
            // Returns the same object as FromPrdtl2ForDisplay; it is never null.
            get { return this.FromPrdtl2ForDisplay; }
        }

        /// <summary>Id of the record a New transaction created; -1 for the other types.</summary>
        public int ToPrdtl2Id { get; set; } = -1;

        /// <summary>
        /// Where the stock goes: the New record, or for the other types a record made of the To
        /// values on the source's trackid.
        /// </summary>
        public Prdtl2 ToPrdtl2
        {
            get
            {
                // A New transaction points at a stored record; the repository may still return
                // null, which ToTrackid allows for.
                if (this.ToPrdtl2Id >= 0)
                {
                    return CPGlobals.Prdtl2Repository.GetPrdtl2(this.ToPrdtl2Id);
                }
                // Builds a new object on every read, so edits to the returned record are lost.
                // Each field comes from the matching To getter, so unset values arrive as -1, ""
                // or DateTime.MinValue. Locseg receives the text of ToLocsegStr, which is
                // "NotFound" when the locseg id no longer resolves.
                return new Prdtl2()
                {
                    TrackId = this.FromTrackid,
                    RecordType = "To",
                    SourceId = this.ToLocationId,
                    ProductId = this.ToProductId,
                    PlantId = this.ToPlantId,
                    ProductionTypeId = this.ToProductionTypeId,
                    CategoryId = this.ToCategoryId,
                    Locseg = this.ToLocsegStr,
                    RowSeq = this.ToRowSeq,
                    PickOrder = this.ToPickOrder,
                    PlantDate = this.ToPlantDate,
                    SellDate = this.ToSellDate
                };
            }
        }

        public string ToTrackid
        {
            // With ToPrdtl2Id below zero the built record copies FromTrackid, so for Move, Adj and
            // Loss this equals the source trackid.
            get { return this.ToPrdtl2?.TrackId ?? ""; }
        }

        public bool IsNotesOnly
        {
            // The typed constructor rejects "Notes", so this is true only after TransType is
            // assigned directly.
            get { return this.TransType == "Notes"; }
        }
        #endregion

        #region ToProduct
        /// <summary>
        /// Cache and id for the destination product; -1 with a null cache means none is chosen.
        /// </summary>
        private Product _toproduct = null;
        private int _toproductid = -1;

        public int ToProductId
        {
            get { return this._toproductid; }
            set
            {
                // A negative value clears both fields, and unlike some setters below it still
                // raises the notifications at the end.
                if (value < 0)
                {
                    this._toproduct = null;
                    this._toproductid = -1;
                }
                else
                {
                    this._toproductid = value;
                    // May be null when the id is unknown; the plant block below is then skipped,
                    // and the getters retry the lookup later.
                    this._toproduct = CPGlobals.ProductRepository.GetProduct(value);

                    // Change plant in the hand-held automatically
                    if ((this._toproduct != null) && !string.IsNullOrEmpty(this._toproduct.Pltno))
                    {
                        // Writes the plant fields directly instead of going through ToPlantId, then
                        // raises the three plant notifications here. Selecting a product therefore
                        // moves the plant to that product's plant, or to none when that plant is
                        // not held. If ToPlantId is assigned after ToProductId, the later plant
                        // wins; if it is assigned before, these lines overwrite it.
                        this._toplant = CPGlobals.PlantRepository.FindPlant(this._toproduct.Pltno);
                        // A Pltno the plant repository cannot find leaves the plant id at -1 and
                        // the plant cache null.
                        this._toplantid = this._toplant?.Id ?? -1;
                        OnPropertyChanged("ToPlantId");
                        OnPropertyChanged("ToPltno");
                        OnPropertyChanged("ToPltnme");
                    }
                }
                // Raised in both branches, so clearing the product also refreshes bound views.
                OnPropertyChanged("ToProductId");
                OnPropertyChanged("ToProduct");
            }
        }

        public Product ToProduct
        {
            get
            {
                // A null cache with a valid id means the earlier lookup failed or was skipped, so
                // it is retried. The result may still be null.
                if (this._toproduct == null)
                {
                    if (this._toproductid < 0)
                    {
                        return null;
                    }
                    this._toproduct = CPGlobals.ProductRepository.GetProduct(this._toproductid);
                }
                return _toproduct;
            }
        }

        public string ToProductStr
        {
            get
            {
                // Three outcomes: id -1 gives "", id 7 with no product in the repository gives
                // "NotFound", and otherwise the product's ServerProductId.
                if (this._toproduct == null)
                {
                    if (this._toproductid < 0)
                    {
                        return "";
                    }
                    this._toproduct = CPGlobals.ProductRepository.GetProduct(this._toproductid);
                    if (this._toproduct == null)
                    {
                        return "NotFound";
                    }
                }
                // Reached with a cached product, including one cached by the ToProduct getter.
                return this._toproduct.ServerProductId;
            }
        }

        public string ToProdDescStr
        {
            get
            {
                // Same pattern as ToProductStr, returning the description instead.
                if (this._toproduct == null)
                {
                    if (this._toproductid < 0)
                    {
                        return "";
                    }
                    this._toproduct = CPGlobals.ProductRepository.GetProduct(this._toproductid);
                    if (this._toproduct == null)
                    {
                        return "NotFound";
                    }
                }
                return this._toproduct.ProdDescr;
            }
        }

#endregion

        #region ToPlant
        /// <summary>
        /// Cache and id for the destination plant; ToProductId can also write both fields directly.
        /// </summary>
        private Plant _toplant = null;
        private int _toplantid = -1;

        public int ToPlantId
        {
            get { return this._toplantid; }
            set
            {
                // A negative value clears to -1 and still raises all three plant notifications.
                if (value < 0)
                {
                    this._toplant = null;
                    this._toplantid = -1;
                }
                else
                {
                    this._toplantid = value;
                    // A null result is kept, and ToPltno and ToPltnme then report "NotFound".
                    this._toplant = CPGlobals.PlantRepository.GetPlant(value);
                }
                OnPropertyChanged("ToPlantId");
                OnPropertyChanged("ToPltno");
                OnPropertyChanged("ToPltnme");
            }
        }

        public string ToPltno
        {
            get
            {
                // The returned string is "" with no plant id and "NotFound" when the id does not
                // resolve. Otherwise it is the plant's Pltno.
                if (this._toplant == null)
                {
                    if (this._toplantid < 0)
                    {
                        return "";
                    }
                    this._toplant = CPGlobals.PlantRepository.GetPlant(this._toplantid);
                    if (this._toplant == null)
                    {
                        return "NotFound";
                    }
                }
                return this._toplant.Pltno;
            }
        }

        public string ToPltnme
        {
            get
            {
                // Same lookup as ToPltno, returning the plant name.
                if (this._toplant == null)
                {
                    if (this._toplantid < 0)
                    {
                        return "";
                    }
                    this._toplant = CPGlobals.PlantRepository.GetPlant(this._toplantid);
                    if (this._toplant == null)
                    {
                        return "NotFound";
                    }
                }
                return this._toplant.Pltnme;
            }
        }
#endregion

        #region ToProductionType
        /// <summary>
        /// Cache and id for the destination production type; the typed constructor copies them from
        /// the source record.
        /// </summary>
        private ProductionType _toproductiontype = null;
        private int _toproductiontypeid = -1;

        public int ToProductionTypeId
        {
            get { return this._toproductiontypeid; }
            set
            {
                // A negative value clears to -1 and still raises both notifications.
                if (value < 0)
                {
                    this._toproductiontype = null;
                    this._toproductiontypeid = -1;
                }
                else
                {
                    this._toproductiontypeid = value;
                    this._toproductiontype = CPGlobals.ProductionTypeRepository.GetProductionType(value);
                }
                OnPropertyChanged("ToProductionTypeId");
                OnPropertyChanged("ToProductionType");
            }
        }

        public ProductionType ToProductionType
        {
            get
            {
                // Returns null with no id; with an id it retries the lookup and may still return
                // null.
                if (this._toproductiontype == null)
                {
                    if (this._toproductiontypeid < 0)
                    {
                        return null;
                    }
                    this._toproductiontype = CPGlobals.ProductionTypeRepository.GetProductionType(this._toproductiontypeid);
                }
                return _toproductiontype;
            }
        }

        public string ToProductionTypeStr
        {
            get
            {
                // The returned string is "" with no id and "NotFound" for an id the repository
                // cannot resolve. Otherwise it is the type's Pnt.
                if (this._toproductiontype == null)
                {
                    if (this._toproductiontypeid < 0)
                    {
                        return "";
                    }
                    this._toproductiontype = CPGlobals.ProductionTypeRepository.GetProductionType(this._toproductiontypeid);
                    if (this._toproductiontype == null)
                    {
                        return "NotFound";
                    }
                }
                return this._toproductiontype.Pnt;
            }
        }

        public string ToProductionTypeDescr
        {
            get
            {
                // Same pattern, returning the production type's Description.
                if (this._toproductiontype == null)
                {
                    if (this._toproductiontypeid < 0)
                    {
                        return "";
                    }
                    this._toproductiontype = CPGlobals.ProductionTypeRepository.GetProductionType(this._toproductiontypeid);
                    if (this._toproductiontype == null)
                    {
                        return "NotFound";
                    }
                }
                return this._toproductiontype.Description;
            }
        }

        #endregion

        #region ToCategory
        /// <summary>
        /// Cache and id for the destination category.
        /// </summary>
        private Category _tocategory = null;
        private int _tocategoryid = -1;

        public int ToCategoryId
        {
            get { return this._tocategoryid; }
            set
            {
                // A negative value clears to -1 and still raises both notifications.
                if (value < 0)
                {
                    this._tocategory = null;
                    this._tocategoryid = -1;
                }
                else
                {
                    this._tocategoryid = value;
                    this._tocategory = CPGlobals.CategoryRepository.GetCategory(value);
                }
                OnPropertyChanged("ToCategoryId");
                OnPropertyChanged("ToCategory");
            }
        }

        public Category ToCategory
        {
            get
            {
                // Returns null with no id; with an id it retries the lookup and may still return
                // null.
                if (this._tocategory == null)
                {
                    if (this._tocategoryid < 0)
                    {
                        return null;
                    }
                    this._tocategory = CPGlobals.CategoryRepository.GetCategory(this._tocategoryid);
                }
                return _tocategory;
            }
        }

        public string ToCategoryStr
        {
            get
            {
                // The returned string is "" with no id and "NotFound" for an unknown id. Otherwise
                // it is the category's ServerCategoryId.
                if (this._tocategory == null)
                {
                    if (this._tocategoryid < 0)
                    {
                        return "";
                    }
                    this._tocategory = CPGlobals.CategoryRepository.GetCategory(this._tocategoryid);
                    if (this._tocategory == null)
                    {
                        return "NotFound";
                    }
                }
                return this._tocategory.ServerCategoryId;
            }
        }

        public string ToCategoryDescr
        {
            get
            {
                // Same pattern, returning the category's Description.
                if (this._tocategory == null)
                {
                    if (this._tocategoryid < 0)
                    {
                        return "";
                    }
                    this._tocategory = CPGlobals.CategoryRepository.GetCategory(this._tocategoryid);
                    if (this._tocategory == null)
                    {
                        return "NotFound";
                    }
                }
                return this._tocategory.Description;
            }
        }

        #endregion

        #region ToLocation
        /// <summary>
        /// Cache and id for the destination location; Adj and Loss copy the source's SourceId into
        /// the id, and Move leaves it at -1.
        /// </summary>
        private Location _tolocation = null;
        private int _tolocationid = -1;

        public int ToLocationId
        {
            get { return this._tolocationid; }
            set
            {
                // A negative value clears and returns before the notifications, so clearing the
                // location raises no event.
                if (value < 0)
                {
                    this._tolocation = null;
                    this._tolocationid = -1;
                    return;
                }
                this._tolocationid = value;
                this._tolocation = CPGlobals.LocationRepository.GetLocation(value);
                OnPropertyChanged("ToLocationId");
                OnPropertyChanged("ToSourceStr");
                OnPropertyChanged("ToSourceName");
            }
        }

        public string ToSourceStr
        {
            get
            {
                if (this._tolocation == null)
                {
                    if (this._tolocationid < 0)
                    {
                        // With no location this returns "NONE", while ToSourceName returns "" for
                        // the same state.
                        return "NONE";
                    }
                    this._tolocation = CPGlobals.LocationRepository.GetLocation(this._tolocationid);
                    if (this._tolocation == null)
                    {
                        return "NotFound";
                    }
                }
                return this._tolocation.Source;
            }
        }

        public string ToSourceName
        {
            get
            {
                // The returned string is "" with no id and "NotFound" for an unknown id. Otherwise
                // it is the location's Title.
                if (this._tolocation == null)
                {
                    if (this._tolocationid < 0)
                    {
                        return "";
                    }
                    this._tolocation = CPGlobals.LocationRepository.GetLocation(this._tolocationid);
                    if (this._tolocation == null)
                    {
                        return "NotFound";
                    }
                }
                return this._tolocation.Title;
            }
        }
        #endregion

        #region ToLocseg
        /// <summary>
        /// Cache and id for the destination locseg; ToLocsegStr also supplies the Locseg of the
        /// built ToPrdtl2 record.
        /// </summary>
        private Locseg _tolocseg = null;
        private int _tolocsegid = -1;

        public int ToLocsegId
        {
            get { return this._tolocsegid; }
            set
            {
                // A negative value clears and returns early, so no notification is raised when the
                // locseg is cleared.
                if (value < 0)
                {
                    this._tolocseg = null;
                    this._tolocsegid = -1;
                    return;
                }
                this._tolocsegid = value;
                this._tolocseg = CPGlobals.LocsegRepository.GetLocseg(value);
                OnPropertyChanged("ToLocsegId");
                OnPropertyChanged("ToLocsegStr");
                OnPropertyChanged("ToLocsegName");
            }
        }

        public string ToLocsegStr
        {
            get
            {
                // The returned string is "" with no id and "NotFound" for an unknown id. Otherwise
                // it is the locseg's ServerLocsegId.
                if (this._tolocseg == null)
                {
                    if (this._tolocsegid < 0)
                    {
                        return "";
                    }
                    this._tolocseg = CPGlobals.LocsegRepository.GetLocseg(this._tolocsegid);
                    if (this._tolocseg == null)
                    {
                        return "NotFound";
                    }
                }
                return this._tolocseg.ServerLocsegId;
            }
        }

        public string ToLocsegName
        {
            get
            {
                // Same pattern, returning the locseg's Name.
                if (this._tolocseg == null)
                {
                    if (this._tolocsegid < 0)
                    {
                        return "";
                    }
                    this._tolocseg = CPGlobals.LocsegRepository.GetLocseg(this._tolocsegid);
                    if (this._tolocseg == null)
                    {
                        return "NotFound";
                    }
                }
                return this._tolocseg.Name;
            }
        }
        #endregion

        #region ToReason
        /// <summary>
        /// Cache and id for the reason; New looks one up in its constructor, and the other types
        /// start at -1.
        /// </summary>
        private Reason _toreason = null;
        private int _toreasonid = -1;

        public int ToReasonId
        {
            get { return this._toreasonid; }
            set
            {
                // A negative value clears and returns early without any notification.
                if (value < 0)
                {
                    this._toreason = null;
                    this._toreasonid = -1;
                    return;
                }
                this._toreasonid = value;
                this._toreason = CPGlobals.ReasonRepository.GetReason(value);
                OnPropertyChanged("ToReasonId");
                // Only ReasonStr is announced; bindings to Reason are not told the value changed.
                OnPropertyChanged("ReasonStr");
            }
        }

        public string ReasonStr
        {
            get
            {
                // The returned string is "" with no id and "NotFound" for an unknown id. Otherwise
                // it is the reason's Name.
                if (this._toreason == null)
                {
                    if (this._toreasonid < 0)
                    {
                        return "";
                    }
                    this._toreason = CPGlobals.ReasonRepository.GetReason(this._toreasonid);
                    if (this._toreason == null)
                    {
                        return "NotFound";
                    }
                }
                return this._toreason.Name;
            }
        }

        // The reason's code, as the server keeps it.
        public string Reason
        {
            get
            {
                if (this._toreasonid < 0)
                {
                    return "";
                }
                // Queries the repository on every read and ignores the cache; an unknown id gives
                // "" here, not "NotFound".
                return CPGlobals.ReasonRepository.GetReason(this._toreasonid)?.ReasonCode ?? "";
            }
        }
        #endregion

        #region ToQty
        // The quantity to move ("Mv"), to adjust to ("Adj"), or to "Loss"
        private double _toQty;

        public double Qty
        {
            get { return this._toQty; }
            set
            {
                // Exact double comparison, so assigning the current value raises nothing.
                if (this._toQty != value)
                {
                    this._toQty = value;
                    OnPropertyChanged("Qty");
                }
            }
        }

        // The signed change of the stock: the adjustment for "Adj", otherwise Qty.
        public double DeltaQty
        {
            // Adj returns AdjustedQty and every other type returns Qty unchanged. With Qty 10 and
            // AdjustedQty -3, Adj gives -3; Loss with Qty 4 gives +4, not -4.
            get { return this.TransType == "Adj" ? this._adjustedQty : this._toQty; }
        }
        #endregion

        #region ToAdjQty
        // The adjusted quantity displayed on the screen. _toQty was symetical with Loss so it only
        // needed one variable for the loss but Adjustments need to account for inc or decrease.
        private double _adjustedQty;

        public double AdjustedQty
        {
            get { return this._adjustedQty; }
            set
            {
                // Raises only on an actual change, like Qty.
                if (this._adjustedQty != value)
                {
                    this._adjustedQty = value;
                    OnPropertyChanged("AdjustedQty");
                }
            }
        }
        #endregion

        #region ToUnsalable
        // The unsalable quantity to move ("Mn"),to adjust to ("Adj"),or to be used in "Loss"
        private double _tounsalable;

        public double ToUnsalable
        {
            get { return this._tounsalable; }
            set
            {
                // Both the number and its formatted string are announced, so a bound label
                // refreshes.
                if (this._tounsalable != value)
                {
                    this._tounsalable = value;
                    OnPropertyChanged("ToUnsalable");
                    OnPropertyChanged("ToUnsalableStr");
                }
            }
        }

        public string ToUnsalableStr
        {
            get
            {
                // Convert.ToInt32 rounds half to even before the "#,0" grouping. 1234.5 becomes
                // 1234 and shows as "1,234", and a value beyond the Int32 range throws
                // OverflowException.
                return string.Format("{0:#,0}", Convert.ToInt32(this._tounsalable));
            }
        }

        public double Unsaleable
        {
            // Read-only alias of the same field as ToUnsalable.
            get { return this._tounsalable; }
        }
        #endregion

        #region ToReserved
        // The reserved quantity to move ("Mn"),to adjust to ("Adj"),or to be used in "Loss"
        private double _toreserved;

        public double ToReserved
        {
            get { return this._toreserved; }
            set
            {
                // Raises only on an actual change, and then announces both the number and its
                // string.
                if (this._toreserved != value)
                {
                    this._toreserved = value;
                    OnPropertyChanged("ToReserved");
                    OnPropertyChanged("ToReservedStr");
                }
            }
        }

        public string ToReservedStr
        {
            get
            {
                // Rounds and groups as ToUnsalableStr does, so 2.5 shows as "2".
                return string.Format("{0:#,0}", Convert.ToInt32(this._toreserved));
            }
        }

        public double Reserved
        {
            // Read-only alias of the same field as ToReserved.
            get { return this._toreserved; }
        }
        #endregion

        #region ToAvailable
        // Report purposes only
        public double ToAvailable
        {
            get
            {
                // Starts from the source's previous quantity, forced to 0 below when there is no
                // real source record, as for New.
                double p = this.FromPrdtl2ForDisplay.PrevQty;
                if (this.FromPrdtl2ForDisplay.IsEmptyRecord)
                {
                    p = 0;
                }
                // Loss subtracts Qty and every other type adds it, including Adj, which adds Qty
                // and not AdjustedQty. With PrevQty 100, unsalable 5, reserved 10 and Qty 20, Loss
                // gives 65 and Move gives 105.
                double avail = p  - this._tounsalable - this._toreserved;
                if (this.TransType == "Loss")
                {
                    avail = avail - this._toQty;
                }
                else
                {
                    // Move-in or Adj
                    avail = avail + this._toQty;
                }
                return avail;
            }
        }

        public string ToAvailableStr
        {
            get
            {
                // Rounds half to even and groups, so 1234.5 shows as "1,234"; it can throw
                // OverflowException like the other formatted quantities.
                return string.Format("{0:#,0}", Convert.ToInt32(this.ToAvailable));
            }
        }
        #endregion

        #region ToRowSeq
        // Just a count of scans on the way out.
        // Placed into the Prdtl2 record SeqNo field.
        // Not required for anything. Just for debugging purpose.
        private int _torowseq;

        public int ToRowSeq
        {
            get { return this._torowseq; }
            set
            {
                // Raises only on change, announcing both the number and its string form.
                if (this._torowseq != value)
                {
                    this._torowseq = value;
                    OnPropertyChanged("ToRowSeq");
                    OnPropertyChanged("ToRowSeqStr");
                }
            }
        }

        public string ToRowSeqStr
        {
            get
            {
                // Plain integer text with no grouping.
                return ToRowSeq.ToString();
            }
        }
        #endregion

        #region ToPickOrder
        private int _topickorder;

        public int ToPickOrder
        {
            get { return this._topickorder; }
            set
            {
                // Raises only on change, announcing both the number and its string form.
                if (this._topickorder != value)
                {
                    this._topickorder = value;
                    OnPropertyChanged("ToPickOrder");
                    OnPropertyChanged("ToPickOrderStr");
                }
            }
        }

        public string ToPickOrderStr
        {
            get
            {
                return ToPickOrder.ToString();
            }
        }
        #endregion

        #region SellDate
        // To get the original sell date, search the hh_db Prdtl2.SellDate
        // using the selected product in this record.
        private DateTime _toselldate = DateTime.MinValue;

        /// <summary>
        /// DateTime.MinValue means no sell date; the typed constructor copies the source record's
        /// date.
        /// </summary>
        public DateTime ToSellDate
        {
            get { return this._toselldate; }
            set
            {
                // Raises for the date and both of its string forms, but only on an actual change.
                if (this._toselldate != value)
                {
                    this._toselldate = value;
                    OnPropertyChanged("ToSellDate");
                    OnPropertyChanged("ToSellDateStr");
                    OnPropertyChanged("ToSellDateSqlStr");
                }
            }
        }

        public string ToSellDateStr
        {
            get
            {
                // Empty for the MinValue default. In these custom formats "/" is replaced by the
                // current culture's date separator.
                if (this._toselldate > DateTime.MinValue)
                {
                    return _toselldate.ToString("MM/dd/yy");
                }
                return "";
            }
        }

        public string ToSellDateSqlStr
        {
            get
            {
                if (this._toselldate > DateTime.MinValue)
                {
                    // Orders two-digit year, month, day, with the culture's date separator, and is
                    // empty when unset.
                    return _toselldate.ToString("yy/MM/dd");
                }
                return "";
            }
        }
        #endregion

        #region PlantDate
        /// <summary>
        /// DateTime.MinValue means no plant date; the default and New constructors keep it there.
        /// </summary>
        private DateTime _toplantdate = DateTime.MinValue;

        public DateTime ToPlantDate
        {
            get { return this._toplantdate; }
            set
            {
                // Raises for the date and both of its string forms, but only on an actual change.
                if (this._toplantdate != value)
                {
                    this._toplantdate = value;
                    OnPropertyChanged("ToPlantDate");
                    OnPropertyChanged("ToPlantDateStr");
                    OnPropertyChanged("ToPlantDateSqlStr");
                }
            }
        }

        public string ToPlantDateStr
        {
            get
            {
                // Empty for the MinValue default, and otherwise month/day/two-digit year.
                if (this._toplantdate > DateTime.MinValue)
                {
                    return _toplantdate.ToString("MM/dd/yy");
                }
                return "";
            }
        }

        public string ToPlantDateSqlStr
        {
            get
            {
                // Two-digit year first, the same layout as ToSellDateSqlStr.
                if (this._toplantdate > DateTime.MinValue)
                {
                    return _toplantdate.ToString("yy/MM/dd");
                }
                return "";
            }
        }
        #endregion

        public Transaction()
        {
            // -1 marks an unsaved transaction, as the Id summary says.
            this.Id = -1;
            this.TransType = "";
            // Goes through the setter with a negative value, so no repository call is made and the
            // cache stays null.
            this.FromPrdtl2Id = -1;

            // These values equal the field defaults, so the setters see no change and raise
            // nothing.
            this.ToRowSeq = 0;
            this.ToPlantDate = DateTime.MinValue;
            this.ToSellDate = DateTime.MinValue;
        }

        public Transaction(Prdtl2 prdtl2, string txtype) : this()
        {
            // * txtype New or Move handler.
            // * Quiz type will use TrackingId scanned that will search hh_db
            // * for a prdtl2 record with the tackid. The result prdtl2 will then be
            // * sent to NewTransaction() and applied to the NewTransactionForm.
            if (string.IsNullOrEmpty(txtype))
            {
                // Both null and "" are rejected before any field beyond the defaults is set.
                throw new Exception("Transaction constructor: TransactionType is required.");
            }
            // The check is case-sensitive, so "move" or "Notes" are rejected here.
            if ((txtype != "Loss") && (txtype != "Adj") && (txtype != "New") && (txtype != "Move"))
            {
                throw new Exception("Transaction constructor: Unrecognized TransactionType: " + txtype + ".");
            }

            this.TransType = txtype;

            // The null check runs for New too, although New reads none of the record's fields.
            if (prdtl2 == null)
            {
                throw new Exception("Transaction passed a null prdtl2 record. From record is required.");
            }

            // Destination fields are written directly rather than through setters, so no
            // notifications or product-to-plant switching happen.
            if (txtype == "New")
            {
                // This is a "New" inventory (receiving), not a move or adjustment.
                // from-data is empty. All to-data should be cleared to force a new product and location.
                this._fromprdtl2id = -1;

                this._toproductid = -1;
                _toproduct = null;

                this._toplantid = -1;
                _toplant = null;
                this._toproductiontypeid = -1;
                _toproductiontype = null;
                this._tocategoryid = -1;
                _tocategory = null;
                this._tolocsegid = -1;
                _tolocseg = null;

                // A reason missing from the repository leaves the reason id at -1.
                Reason reason = CPGlobals.ReasonRepository.FindReason("N");
                if (reason != null)
                {
                    _toreasonid = reason.Id;
                }
                this.ToRowSeq = 0;
                this.ToPickOrder = 0;
                this.ToPlantDate = DateTime.MinValue;
                this.ToSellDate = DateTime.MinValue;
                // The location id is not touched and keeps the -1 from the default constructor.
                return;
            }

            // This is "Move", "Adj" or "Loss"
            // set defaults to (or from) selected product record
            this._fromprdtl2 = prdtl2;  // Use for display only.
            // Stored directly, so the record passed in becomes the display cache without a
            // repository lookup.
            this._fromprdtl2id = prdtl2.Id;

            // Load Product object and Id into toproduct
            Product product = CPGlobals.ProductRepository.GetProduct(prdtl2.ProductId);
            // Written to the fields directly, so the ToProductId plant switch does not run; the
            // plant comes from the source record below instead.
            if (product == null)
            {
                this._toproductid = -1;
                _toproduct = null;
            }
            else
            {
                this._toproductid = product.Id;
                _toproduct = product;
            }

            // These go through setters, but nothing can be subscribed to the event before the
            // constructor returns.
            this.ToRowSeq = prdtl2.RowSeq;
            this.ToPickOrder = prdtl2.PickOrder;

            // The plant is looked up by the source's PlantId, so it can differ from the product's
            // own plant.
            Plant plant = CPGlobals.PlantRepository.GetPlant(prdtl2.PlantId);
            if (plant == null)
            {
                this._toplantid = -1;
                _toplant = null;
            }
            else
            {
                _toplantid = plant.Id;
                _toplant = plant;
            }

            // Use the production type of the source record because it
            // cannot be changed. Grade moves and prod moves require a new record.
            ProductionType productiontype = CPGlobals.ProductionTypeRepository.GetProductionType(this._fromprdtl2.ProductionTypeId);
            // An unknown production type id leaves -1, and later reads of the type strings return
            // "NotFound" only for ids that were stored.
            if (productiontype == null)
            {
                this._toproductiontypeid = -1;
                _toproductiontype = null;
            }
            else
            {
                _toproductiontypeid = productiontype.Id;
                _toproductiontype = productiontype;
            }

            // The locseg is resolved from its string form, not from an id.
            if (string.IsNullOrEmpty(this._fromprdtl2.Locseg))
            {
                this._tolocsegid = -1;
                _tolocseg = null;
            }
            else
            {
                // A string the repository cannot find leaves the locseg id at -1.
                Locseg ls = CPGlobals.LocsegRepository.FindLocseg(prdtl2.Locseg);
                if (ls == null)
                {
                    this._tolocsegid = -1;
                    _tolocseg = null;
                }
                else
                {
                    this._tolocsegid = ls.Id;
                    _tolocseg = ls;
                }
            }

            // The id only gates the lookup; the category is found by CategoryStr. A record with a
            // valid id but an unknown string gets -1.
            if (this._fromprdtl2.CategoryId < 0)
            {
                this._tocategoryid = -1;
                _tocategory = null;
            }
            else
            {
                Category category = CPGlobals.CategoryRepository.FindCategory(prdtl2.CategoryStr);
                if (category == null)
                {
                    this._tocategoryid = -1;
                    _tocategory = null;
                }
                else
                {
                    this._tocategoryid = category.Id;
                    _tocategory = category;
                }
            }

            // Adj and Loss keep the stock where it is, so the destination is the source's
            // location; Move leaves it at -1 to be chosen.
            if((txtype == "Adj") || (txtype == "Loss"))
            {
                // Written without the setter, so a negative SourceId is kept as it is rather than
                // normalised to -1.
                this._tolocationid = this._fromprdtl2.SourceId;
            }

            try
            {
                // Any exception while reading the source's plant date falls back to MinValue,
                // which displays as "".
                this.ToPlantDate = prdtl2.PlantDate;
            }
            catch (Exception)
            {
                this.ToPlantDate = DateTime.MinValue;
            }

            try
            {
                // The sell date gets the same fallback as the plant date, so a failure on one does
                // not affect the other.
                this.ToSellDate = prdtl2.SellDate;
            }
            catch (Exception)
            {
                this.ToSellDate = DateTime.MinValue;
            }
        }
    }
}
