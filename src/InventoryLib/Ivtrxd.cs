/*
 * Turns one Transaction into the text of a single INSERT statement for the ivtrxd table, or into a
 * message starting with "Error:" when a required part is missing, so callers must check for that
 * prefix before running the result. FormatInsertString first validates the transaction. It then
 * looks up location, product, plant, category and notes through Repository, and grows two strings
 * in step: backtick-quoted column names and single-quoted values. Each optional column is appended
 * to both strings or to neither, which keeps names and values paired. Text values pass through
 * SqlEscape before they are wrapped in quotes.
 */
using System;
using GalleDor.InventoryLib;

namespace GalleDor.InventoryLib
{
    public class Ivtrxd
    {
        private string _fromtrackid = "";
        private Transaction _transaction;
        /// <summary>
        /// Written as the first value, into the `trackid` column of the generated row.
        /// </summary>
        private string _ivtrxdtrackid = "";


        /// <summary>
        /// Reads t.FromTrackid at once, so t must not be null.
        /// </summary>
        public Ivtrxd(Transaction t, string trackid)
        {
            _transaction = t;
            _fromtrackid = _transaction.FromTrackid;
            _ivtrxdtrackid = trackid;
        }

        /// <summary>
        /// Doubles every backslash and every single quote so the value can sit inside a
        /// single-quoted literal. For example, it's becomes it''s and a\b becomes a\\b. Null and
        /// empty input come back unchanged, and a null concatenated later adds nothing between the
        /// quotes.
        /// </summary>
        internal static string SqlEscape(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Converts any object through ToString and then escapes it, and a null object stays null.
        /// </summary>
        private static string SqlEscape(object value)
        {
            return value == null ? null : SqlEscape(value.ToString());
        }

        /// <summary>
        /// batchid is stored in the `origin` column. The checks run in a fixed order, and the first
        /// one that fails returns its error string, so nothing is looked up or built for an invalid
        /// transaction.
        /// </summary>
        public string FormatInsertString(string batchid)
        {
            if (_transaction.TransType.Length == 0)
            {
                return "Error: Transaction type is null.";
            }
            // "New" and "Notes" may come without a source detail, and every other type must have
            // one. A destination detail is required for every type.
            if (_transaction.FromPrdtl2 == null && _transaction.TransType != "New" && _transaction.TransType!= "Notes")
            {
                return "Error: FromPrdtl2 is null.";
            }
            if (_transaction.ToPrdtl2 == null)
            {
                return "Error: ToPrdtl2 is null.";
            }
            Prdtl2 fromPrdtl = _transaction.FromPrdtl2;
            Prdtl2 toPrdtl = _transaction.ToPrdtl2;

            // A negative id is treated as not set. Only "New" needs plant and production type,
            // because it has no source row to take them from.
            if (_transaction.TransType == "New")
            {
                if(toPrdtl.PlantId < 0)
                {
                    return "Error: Plant is required for transaction type New. It is not set.";
                }
                if(toPrdtl.ProductionTypeId < 0)
                {
                    return "Error: ProductionType is required for transaction type New. It is not set.";
                }
            }
            // The error text carries the source track id and the quantity change so the failing
            // row can be found.
            if(toPrdtl.SourceId < 0)
            {
                return "Error: Location is required. TrackId=" + _transaction.FromTrackid + ", Change Qty=" + _transaction.DeltaQty.ToString();
            }

            //for lookup info in the database.
            Location location = Repository.LocationDB.GetLocation(toPrdtl.SourceId);
            Product product = null;
            // "New" takes the product from the destination detail. Every other type takes it from
            // the source detail.
            if(_transaction.TransType == "New")
            {
                product = Repository.ProductDB.GetProduct(toPrdtl.ProductId);
            }
            else
            {
                product = Repository.ProductDB.GetProduct(fromPrdtl.ProductId);
            }

            if (product == null)
            {
                return "Error: Product not found on TrackId=" + _transaction.FromTrackid + ", Change Qty=" + _transaction.DeltaQty.ToString();
            }
            // Looks up the plant by the product's plant id first, and falls back to a search by
            // Pltno only when that gives nothing and Pltno is not empty.
            Plant plant = Repository.PlantDB.GetPlant(product.PlantId);
            if (plant == null && !string.IsNullOrEmpty(product.Pltno))
            {
                plant = Repository.PlantDB.FindPlant(product.Pltno);
            }
            // The category comes from the destination detail, and a missing category only drops
            // the `category` column.
            Category category = Repository.CategoryDB.GetCategory(toPrdtl.CategoryId);

            // The column list is left open, and values starts with the closing parenthesis and
            // VALUES keyword, so the final fields + values + ")" forms one statement. The seven
            // fixed columns here match the seven values appended next, in the same order.
            string fields = "INSERT INTO `ivtrxd` (`trackid`,`date`,`countedby`,`logname`,`origin`,`trxcode`,`trxtype`";
            string values = ") VALUES ('";
            values += SqlEscape(_ivtrxdtrackid) + "'";
            // Uses the current local date in yyyy-MM-dd, not a date carried by the transaction.
            values += ",'" + DateTime.Now.ToString("yyyy-MM-dd") + "'";
            // The same username fills both `countedby` and `logname`.
            values += ",'" + SqlEscape(CPGlobals.Settings.Username) + "'";
            values += ",'" + SqlEscape(CPGlobals.Settings.Username) + "'";
            values += ",'" + SqlEscape(batchid) + "'";
            // Fixed code for the `trxcode` column. The switch below supplies `trxtype`.
            values += ",'TX'";
            // Loss maps to LO, Move to MV, and Adj, Notes and New all map to AJ.
            switch (_transaction.TransType)
            {
                case "Loss":
                    values += ",'LO'";
                    break;
                case "Adj":
                case "Notes":
                    values += ",'AJ'";
                    break;
                case "New":
                    values += ",'AJ'";
                    break;
                case "Move":
                    values += ",'MV'";
                    break;

            }

            //TO
            fields += ",`rowseq`";
            values += ",'" + SqlEscape(toPrdtl.RowSeqStr) + "'";
            fields += ",`relno`";
            values += ",'" + SqlEscape(toPrdtl.PickOrderStr) + "'";
            fields += ",`productiontype`";
            values += ",'" + SqlEscape(toPrdtl.ProductionTypeStr) + "'";
            // Adds the category only when a lookup found one with a non-negative Id, so the -1
            // default of an unsaved Category is left out.
            if (category != null && category.Id >= 0)
            {
                fields += ",`category`";
                values += ",'" + SqlEscape(category.ServerCategoryId) + "'";
            }
            if (plant != null)
            {
                fields += ",`pltno`";
                values += ",'" + SqlEscape(plant.Pltno) + "'";
            }
            // product was checked for null above, so these four columns are written on every path
            // that reaches here.
            if (product != null)
            {
                fields += ",`product`";
                values += ",'" + SqlEscape(product.ServerProductId) + "'";
                fields += ",`size`";
                values += ",'" + SqlEscape(product.Size) + "'";
                fields += ",`type`";
                values += ",'" + SqlEscape(product.Type) + "'";
                fields += ",`grade`";
                values += ",'" + SqlEscape(product.Grade) + "'";
            }
            fields += ",`locseg`";
            values += ",'" + SqlEscape(toPrdtl.Locseg) + "'";

            fields += ",`quantity`";
            // Quantities are written as ToString text inside quotes, like the text columns.
            values += ",'" + _transaction.DeltaQty.ToString() + "'";
            fields += ",`rsvprd`";
            values += ",'" + _transaction.Reserved.ToString() + "'";
            fields += ",`unsprd`";
            values += ",'" + _transaction.Unsaleable.ToString() + "'";

            if (!string.IsNullOrEmpty(_transaction.Reason))
            {
                fields += ",`reason`";
                values += ",'" + SqlEscape(_transaction.Reason) + "'";
            }
            // With no location found, all three source columns are left out together.
            if (location != null)
            {
                fields += ",`source`";
                values += ",'" + SqlEscape(location.Source) + "'";
                fields += ",`sourcem`";
                values += ",'" + SqlEscape(location.Sourcem) + "'";
                fields += ",`sourced`";
                values += ",'" + SqlEscape(location.Sourced) + "'";
            }
            // Dates are added only when the detail gives a non-empty SQL date string, so an unset
            // date leaves the column out instead of writing an empty value.
            if (!string.IsNullOrEmpty(toPrdtl.SellDateSqlStr))
            {
                fields += ",`selldate`";
                values += ",'" + SqlEscape(toPrdtl.SellDateSqlStr) + "'";
            }
            if (!string.IsNullOrEmpty(toPrdtl.PlantDateSqlStr))
            {
                fields += ",`plant_date`";
                values += ",'" + SqlEscape(toPrdtl.PlantDateSqlStr) + "'";
            }

            //FROM
            if (fromPrdtl != null)
            {
                fields += ",`frmorderno`";
                values += ",'" + SqlEscape(fromPrdtl.TrackId) + "'";

                fields += ",`frmsource`";
                values += ",'" + SqlEscape(fromPrdtl.Source) + "'";

                fields += ",`frmproduct`";
                values += ",'" + SqlEscape(fromPrdtl.ProductStr) + "'";

                // Looks up size, type and grade of the source product separately, and skips them
                // for a negative id or a failed lookup.
                if (fromPrdtl.ProductId >= 0)
                {
                    Product fromProduct = Repository.ProductDB.GetProduct(fromPrdtl.ProductId);
                    if (fromProduct != null)
                    {
                        fields += ",`fromsize`";
                        values += ",'" + SqlEscape(fromProduct.Size) + "'";
                        fields += ",`fromtype`";
                        values += ",'" + SqlEscape(fromProduct.Type) + "'";
                        fields += ",`fromgrade`";
                        values += ",'" + SqlEscape(fromProduct.Grade) + "'";
                    }
                }
                fields += ",`fromqty`";
                values += ",'" + fromPrdtl.Qty.ToString() + "'";
                if (!string.IsNullOrEmpty(fromPrdtl.SellDateSqlStr))
                {
                    fields += ",`frmselldate`";
                    values += ",'" + SqlEscape(fromPrdtl.SellDateSqlStr) + "'";
                }
                if (!string.IsNullOrEmpty(fromPrdtl.PlantDateSqlStr))
                {
                    fields += ",`frmplantdate`";
                    values += ",'" + SqlEscape(fromPrdtl.PlantDateSqlStr) + "'";
                }
            }

            // Only note fields flagged as changed are written, so unchanged notes do not appear in
            // the statement.
            NoteFields noteFields = Repository.NotesDB.FindNotes(_transaction);
            if (noteFields != null)
            {
                if (noteFields.NotesChanged)
                {
                    fields += ",`notes`";
                    values += ",'" + SqlEscape(noteFields.Notes) + "'";
                }
                if (noteFields.Notes1Changed)
                {
                    fields += ",`notes1`";
                    values += ",'" + SqlEscape(noteFields.Notes1) + "'";
                }
                if (noteFields.Notes2Changed)
                {
                    fields += ",`notes2`";
                    values += ",'" + SqlEscape(noteFields.Notes2) + "'";
                }
                if (noteFields.Notes3Changed)
                {
                    fields += ",`notes3`";
                    values += ",'" + SqlEscape(noteFields.Notes3) + "'";
                }
                if (noteFields.Spec01Changed)
                {
                    fields += ",`spec01`";
                    values += ",'" + SqlEscape(noteFields.Spec01) + "'";
                }
            }

            // Closes the values list. The open parenthesis came from the start of values.
            return fields + values + ")";
        }
    }
}
