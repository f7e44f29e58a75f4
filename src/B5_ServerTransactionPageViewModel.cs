/*
 * Holds one track id and the transactions fetched for it from the shared transaction repository,
 * for a page to bind to. DownloadTransactions must run before LoadDisplayList, which copies the
 * fetched list into the observable collection the page shows. HasData and NoData are computed from
 * that collection's count on each read.
 */
using GalleDor.InventoryLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace GalleDor
{
    public class B5_ServerTransactionPageViewModel : INotifyPropertyChanged
    {
        private string _trackid;
        private ObservableCollection<TransactionFromServer> _displayList;
        private List<TransactionFromServer> _transactions;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public string TitleString { get { return _trackid; } }
        public ObservableCollection<TransactionFromServer> TransactionList { get { return _displayList; } }
        public bool HasData { get { return TransactionList.Count > 0; } }
        public bool NoData { get { return TransactionList.Count <= 0; } }

        public string FromTrackId { get { return _trackid; } }

        public B5_ServerTransactionPageViewModel(string trackid)
        {
            _trackid = trackid;
            _displayList = new ObservableCollection<TransactionFromServer>();
        }
        /// <summary>
        /// Appends each fetched item without clearing the collection first; before any download the
        /// stored list is null and nothing is added.
        /// </summary>
        public void LoadDisplayList()
        {
            if (_transactions != null)
            { foreach (var item in _transactions) { _displayList.Add(item); } }
        }

        public bool DownloadTransactions()
        {
            _transactions = CPGlobals.TransactionRepository.DownloadTransactions(_trackid);
            var error = CPGlobals.TransactionRepository.LastError;
            // Success depends only on the repository's LastError text being empty, not on the
            // returned list.
            if (error.Length>0) { return false; }
            return true;
        }
    }
}
