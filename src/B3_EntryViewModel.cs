/*
 * Base view model that the entry pages bind to, wrapping the one Transaction in _transaction that
 * each derived constructor creates. Setters turn what the choosers and pickers hand over into the
 * transaction's ids and dates. They then raise change events for the edited property and for the
 * names derived from it, so bound labels follow. Reads go to the transaction every time, so
 * nothing is cached here.
 */
using System;
using System.ComponentModel;
using GalleDor.InventoryLib;

namespace GalleDor
{
    /// <summary>
    /// What the entry pages' view models share: the transaction they edit, and its location,
    /// locseg, category and dates as the pages' choosers and pickers set them.
    /// </summary>
    public abstract class B3_EntryViewModel : INotifyPropertyChanged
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

        /// <summary>
        /// Set by each derived constructor. Every property here dereferences it, so reading one
        /// before it is set throws NullReferenceException.
        /// </summary>
        protected Transaction _transaction;

        #region Choices: codes set by the pages' choosers, " " = none
        public string LocationStr
        {
            get { return _transaction.ToLocationId < 0 ? "" : _transaction.ToSourceStr; }
            set
            {
                // Trimming turns the chooser's " " for none into an empty code. Whenever
                // FindLocation returns null the id becomes -1, which the getter above shows as an
                // empty string.
                Location location = Repository.LocationDB.FindLocation(value?.Trim());
                _transaction.ToLocationId = location == null ? -1 : location.Id;
                OnPropertyChanged("LocationStr");
                // LocationName is derived from the same id, so it is raised too, or its label
                // would keep the old name.
                OnPropertyChanged("LocationName");
            }
        }

        public string LocationName
        {
            get { return _transaction.ToSourceName; }
        }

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

        /// <summary>Any negative id (-1, or the -2 of the category placeholder) is none.</summary>
        public int CategoryId
        {
            get { return _transaction.ToCategoryId; }
            set
            {
                // For example, -2 is stored as -1, so the transaction only ever holds -1 for none.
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
            // With no date stored the picker is handed today, but nothing is written until a
            // setter runs, so IsPlantDateVisible stays false.
            get { return IsPlantDateVisible ? _transaction.ToPlantDate : DateTime.Today; }
            set
            {
                // Only the date part is kept: 14:30 on a day is stored as midnight of that day.
                _transaction.ToPlantDate = value.Date;
                PlantDateChanged();
            }
        }

        public string SetDefaultPlantDate()
        {
            if (!IsPlantDateVisible)
            {
                PlantDate = DateTime.Today;
            }
            return "";
        }

        /// <summary>The picker closed: the date it showed is taken when none was set.</summary>
        public void PlantDateUnfocused()
        {
            // A picker closed without a change never calls the setter, so the today it showed is
            // written here. PlantDateChanged then notifies even when a date already existed.
            SetDefaultPlantDate();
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
            // Same as PlantDateUnfocused: stores today when no sell date is set, then notifies the
            // three sell-date properties.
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
    }
}
