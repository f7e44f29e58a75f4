/*
 * Keeps the full pair list and a filtered list built from it. Setting FilterString rebuilds the
 * filtered list from all pairs and raises change notices for both FilterString and FilteredList,
 * so bindings on either refresh. Until a filter is set, every pair is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GalleDor.InventoryLib;

namespace GalleDor
{
    /// <summary>
    /// Binding context of ChooseAStringPage: the pairs to choose from, shown filtered by
    /// FilterString (part of the DisplayName or the Code, any case).
    /// </summary>
    public class ChooseAStringViewModel : INotifyPropertyChanged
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

        private NameValueList _list;
        /// <summary>
        /// Replaced by a new list on each filter change, never edited in place.
        /// </summary>
        private List<CodeNamePair> _filteredlist;
        private string _screentitle = "";
        private string _filterstring = "";

        public ChooseAStringViewModel(NameValueList list)
        {
            // A null list is replaced by an empty one.
            _list = list ?? new NameValueList();
            // A copy, so FilteredList starts with every pair.
            _filteredlist = new List<CodeNamePair>(_list.PairList);
        }

        public string ScreenTitle
        {
            get { return _screentitle; }
            set
            {
                _screentitle = value;
                OnPropertyChanged("ScreenTitle");
            }
        }

        public string FilterString
        {
            get { return _filterstring; }
            set
            {
                // A null filter is stored as "", and IndexOf with "" gives 0, so it matches every
                // pair.
                _filterstring = value ?? "";
                // Always filters the full list rather than the last result, so deleting characters
                // widens the match again; with filter "ab", a pair named "Abc" matches because
                // case is ignored.
                _filteredlist = _list.PairList.FindAll(p => Matches(p.DisplayName) || Matches(p.Code));
                OnPropertyChanged("FilterString");
                // FilteredList has no setter, so its change notice is raised here.
                OnPropertyChanged("FilteredList");
            }
        }

        public List<CodeNamePair> FilteredList
        {
            get { return _filteredlist; }
        }

        private bool Matches(string text)
        {
            // Null text counts as "", which only an empty filter matches.
            return (text ?? "").IndexOf(_filterstring, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }
    }
}
