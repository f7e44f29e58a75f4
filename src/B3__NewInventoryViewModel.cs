/*
 * Edits a New inventory record together with its New transaction, either fresh at a location or
 * loaded from storage. Plant, product, production type, locseg, category, dates and location are
 * chosen into the transaction only. The record keeps its earlier values until Save checks them and
 * copies them across. Quantity stays as text until Save parses it.
 */
using System;
using System.Globalization;
using System.Linq;
using GalleDor.InventoryLib;

namespace GalleDor
{
    /// <summary>
    /// Binding context of the New page: a record of RecordType "New" and the New transaction that
    /// made it. The choices go into the transaction; Save copies them into the record and stores
    /// both.
    /// </summary>
    public class B3__NewInventoryViewModel : B3_EntryViewModel
    {
        private Prdtl2 _record;
        private string _qtystr = "";

        /// <summary>A new record at the location, numbered from Settings.NextTrackid.</summary>
        public B3__NewInventoryViewModel(int locationId)
        {
            // The counter is read and advanced as soon as a view model is built, so a page left
            // without saving still uses up its number.
            int next = CPGlobals.Settings.NextTrackid;
            CPGlobals.Settings.NextTrackid = next + 1;

            _record = new Prdtl2();
            _record.RecordType = "New";
            // D5 pads to at least five digits: 42 gives "N00042", and 123456 gives "N123456".
            _record.TrackId = "N" + next.ToString("D5");
            _record.SourceId = locationId;

            _transaction = new Transaction(_record, "New");
            // Set on the transaction too, since Save copies the location from the transaction into
            // the record.
            _transaction.ToLocationId = locationId;
        }

        /// <summary>An existing New record and its New transaction.</summary>
        public B3__NewInventoryViewModel(Prdtl2 toPrdtl2)
        {
            // A fresh copy, so that the caller's record is not changed before Save.
            _record = Repository.Prdtl2DB.GetPrdtl2(toPrdtl2.Id) ?? toPrdtl2;

            // First throws InvalidOperationException when the record has no New transaction, so
            // this constructor needs one to be stored.
            _transaction = Repository.TransactionDB.GetTransactionsForPrdtl2(_record.Id, "New").First();
            // A stored quantity of 0 or less shows as an empty field rather than "0".
            _qtystr = _transaction.Qty > 0 ? _transaction.Qty.ToString() : "";
        }

        public string TrackId
        {
            get { return _record.TrackId; }
        }

        #region Location
        public int LocationId
        {
            get { return _transaction.ToLocationId; }
            set
            {
                _transaction.ToLocationId = value;
                OnPropertyChanged("LocationId");
                OnPropertyChanged("LocationName");
            }
        }
        #endregion

        #region Plant and product
        public Plant Plant
        {
            get { return _transaction.ToPlantId < 0 ? null : Repository.PlantDB.GetPlant(_transaction.ToPlantId); }
        }

        public int PlantId
        {
            get { return _transaction.ToPlantId; }
            set
            {
                _transaction.ToPlantId = value;
                // A product of another plant no longer fits.
                Product product = Product;
                // For example, switching to a plant whose Pltno differs from the product's clears
                // the product to -1, while a product of the same plant is kept. With no plant, a
                // negative id, any product is cleared.
                if ((product != null) && (Plant == null || product.Pltno != Plant.Pltno))
                {
                    _transaction.ToProductId = -1;
                }
                // All seven plant and product properties are raised, because changing one id can
                // change the other id, both names and IsPlantChosen.
                PlantAndProductChanged();
            }
        }

        public string PlantName
        {
            get { return _transaction.ToPltnme; }
        }

        public bool IsPlantChosen
        {
            get { return Plant != null; }
        }

        public Product Product
        {
            get { return _transaction.ToProduct; }
        }

        /// <summary>Choosing a product also sets its plant.</summary>
        public int ProductId
        {
            get { return _transaction.ToProductId; }
            set
            {
                _transaction.ToProductId = value;
                PlantAndProductChanged();
            }
        }

        public string ProductName
        {
            get
            {
                if (_transaction.ToProductId < 0)
                {
                    return "";
                }
                // Joins code and description with a space; Trim drops that space when either part
                // is empty.
                return (_transaction.ToProductStr + " " + _transaction.ToProdDescStr).Trim();
            }
        }

        private void PlantAndProductChanged()
        {
            OnPropertyChanged("Plant");
            OnPropertyChanged("PlantId");
            OnPropertyChanged("PlantName");
            OnPropertyChanged("IsPlantChosen");
            OnPropertyChanged("Product");
            OnPropertyChanged("ProductId");
            OnPropertyChanged("ProductName");
        }
        #endregion

        #region Production type; a negative id is none
        public int ProductionTypeId
        {
            get { return _transaction.ToProductionTypeId; }
            set
            {
                _transaction.ToProductionTypeId = value;
                OnPropertyChanged("ProductionTypeId");
                OnPropertyChanged("ProductionTypeName");
            }
        }

        public string ProductionTypeName
        {
            get { return _transaction.ToProductionTypeDescr; }
        }

        #endregion

        /// <summary>Kept as typed; Save reads it.</summary>
        public string QtyStr
        {
            get { return _qtystr; }
            set
            {
                if (_qtystr == value)
                    return;
                _qtystr = value;
                OnPropertyChanged("QtyStr");
            }
        }

        /// <summary>
        /// Stores the record and its New transaction. Returns "" when stored, otherwise the text
        /// of what stops it. Saving again updates the same record and transaction.
        /// </summary>
        public string Save()
        {
            if (Plant == null)
            {
                return "Choose a plant.";
            }
            if (_transaction.ToProductId < 0)
            {
                return "Choose a product.";
            }
            if (_transaction.ToProductionTypeId < 0)
            {
                return "Choose a production type.";
            }
            double qty;
            // Parsed directly rather than through an empty-as-zero reader, so an empty field fails
            // here just like "0" or "-1".
            if (!double.TryParse(_qtystr, NumberStyles.Number, CultureInfo.CurrentCulture, out qty) || (qty <= 0))
            {
                return "The quantity must be a number greater than 0.";
            }
            // Checks run in this order and the first failure is returned, so the user sees one
            // message at a time.
            if (_transaction.ToLocationId < 0)
            {
                return "Choose a location.";
            }

            _transaction.Qty = qty;
            // Copied only after every check passes, so the record mirrors the transaction's chosen
            // values and the parsed quantity.
            _record.SourceId = _transaction.ToLocationId;
            _record.PlantId = _transaction.ToPlantId;
            _record.ProductId = _transaction.ToProductId;
            _record.ProductionTypeId = _transaction.ToProductionTypeId;
            _record.Locseg = _transaction.ToLocsegStr;
            _record.CategoryId = _transaction.ToCategoryId;
            _record.PlantDate = _transaction.ToPlantDate;
            _record.SellDate = _transaction.ToSellDate;
            _record.Qty = qty;
            try
            {
                // When this throws, the record fields above have already been overwritten in
                // memory, so a retry after the cause is removed saves the copied values.
                Repository.TransactionDB.SaveTransaction(_transaction, _record);
            }
            catch (Exception ex)
            {
                return "The new inventory could not be stored: " + ex.Message;
            }
            return "";
        }
    }
}
