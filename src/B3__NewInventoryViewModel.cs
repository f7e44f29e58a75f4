using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Globalization;
using GalleDor.InventoryLib;

namespace GalleDor
{
    /// <summary>
    /// Binding context of the New page: a record of RecordType "New" and the New transaction that
    /// made it. The choices go into the transaction; Save copies them into the record and stores
    /// both.
    /// </summary>
    public class B3__NewInventoryViewModel : INotifyPropertyChanged
    {
        #region PropertyChanged plumbing
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        private Prdtl2 _record;
        private Transaction _transaction;
        private string _qtystr = "";

        /// <summary>A new record at the location, numbered from Settings.NextTrackid.</summary>
        public B3__NewInventoryViewModel(int locationId)
        {
            int next = CPGlobals.Settings.NextTrackid;
            CPGlobals.Settings.NextTrackid = next + 1;

            _record = new Prdtl2();
            _record.RecordType = "New";
            _record.TrackId = "N" + next.ToString("D5");
            _record.SourceId = locationId;

            _transaction = new Transaction(_record, "New");
            _transaction.ToLocationId = locationId;
        }

        /// <summary>An existing New record and its New transaction.</summary>
        public B3__NewInventoryViewModel(Prdtl2 toPrdtl2)
        {
            // A fresh copy, so that the caller's record is not changed before Save.
            _record = Repository.Prdtl2DB.GetPrdtl2(toPrdtl2.Id) ?? toPrdtl2;

            List<Transaction> list = Repository.TransactionDB.GetTransactionsForPrdtl2(_record.Id, "New");
            if (list.Count > 0)
            {
                _transaction = list[0];
            }
            else
            {
                _transaction = new Transaction(_record, "New");
                _transaction.ToLocationId = _record.SourceId;
                _transaction.ToPlantId = _record.PlantId;
                _transaction.ToProductId = _record.ProductId;
                _transaction.ToProductionTypeId = _record.ProductionTypeId;
                _transaction.ToLocsegId = Repository.LocsegDB.GetLocsegId(_record.Locseg);
                _transaction.ToCategoryId = _record.CategoryId;
                _transaction.ToPlantDate = _record.PlantDate;
                _transaction.ToSellDate = _record.SellDate;
                _transaction.Qty = _record.Qty;
            }
            _qtystr = _transaction.Qty > 0 ? _transaction.Qty.ToString() : "";
        }

        public Prdtl2 Record
        {
            get { return _record; }
        }

        public Transaction Transaction
        {
            get { return _transaction; }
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

        /// <summary>Set with a Location.Source code; " " is none.</summary>
        public string LocationStr
        {
            get { return _transaction.ToLocationId < 0 ? "" : _transaction.ToSourceStr; }
            set
            {
                Location location = Repository.LocationDB.FindLocation(value?.Trim());
                LocationId = location == null ? -1 : location.Id;
            }
        }

        public string LocationName
        {
            get { return _transaction.ToSourceName; }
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
                if ((product != null) && (Plant == null || product.Pltno != Plant.Pltno))
                {
                    _transaction.ToProductId = -1;
                }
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

        #region Production type, locseg and category; a negative id is none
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

        /// <summary>Set with a locseg code; " " is none.</summary>
        public string Locseg
        {
            get { return _transaction.ToLocsegStr; }
            set
            {
                _transaction.ToLocsegId = Repository.LocsegDB.GetLocsegId(value?.Trim());
                OnPropertyChanged("Locseg");
                OnPropertyChanged("LocsegName");
            }
        }

        public string LocsegName
        {
            get { return _transaction.ToLocsegName; }
        }

        public int CategoryId
        {
            get { return _transaction.ToCategoryId; }
            set
            {
                _transaction.ToCategoryId = value < 0 ? -1 : value;
                OnPropertyChanged("CategoryId");
                OnPropertyChanged("CategoryName");
            }
        }

        public string CategoryName
        {
            get { return _transaction.ToCategoryDescr; }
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

        #region Dates: DateTime.MinValue is no date; the pickers show today until one is set
        public bool IsPlantDateVisible
        {
            get { return _transaction.ToPlantDate > DateTime.MinValue; }
        }

        public bool IsPlantDateHidden
        {
            get { return !IsPlantDateVisible; }
        }

        public DateTime PlantDate
        {
            get { return IsPlantDateVisible ? _transaction.ToPlantDate : DateTime.Today; }
            set
            {
                _transaction.ToPlantDate = value.Date;
                PlantDateChanged();
            }
        }

        /// <summary>The picker closed: the date it showed is taken when none was set.</summary>
        public void PlantDateUnfocused()
        {
            if (!IsPlantDateVisible)
            {
                _transaction.ToPlantDate = DateTime.Today;
            }
            PlantDateChanged();
        }

        private void PlantDateChanged()
        {
            OnPropertyChanged("PlantDate");
            OnPropertyChanged("IsPlantDateVisible");
            OnPropertyChanged("IsPlantDateHidden");
        }

        public bool IsSellDateVisible
        {
            get { return _transaction.ToSellDate > DateTime.MinValue; }
        }

        public bool IsSellDateHidden
        {
            get { return !IsSellDateVisible; }
        }

        public DateTime SellDate
        {
            get { return IsSellDateVisible ? _transaction.ToSellDate : DateTime.Today; }
            set
            {
                _transaction.ToSellDate = value.Date;
                SellDateChanged();
            }
        }

        public string SetDefaultSellDate()
        {
            if (!IsSellDateVisible)
            {
                SellDate = DateTime.Today;
            }
            return "";
        }

        public void SellDateUnfocused()
        {
            SetDefaultSellDate();
            SellDateChanged();
        }

        private void SellDateChanged()
        {
            OnPropertyChanged("SellDate");
            OnPropertyChanged("IsSellDateVisible");
            OnPropertyChanged("IsSellDateHidden");
        }
        #endregion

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
            if (!double.TryParse(_qtystr, NumberStyles.Number, CultureInfo.CurrentCulture, out qty) || (qty <= 0))
            {
                return "The quantity must be a number greater than 0.";
            }
            if (_transaction.ToLocationId < 0)
            {
                return "Choose a location.";
            }

            _transaction.Qty = qty;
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
