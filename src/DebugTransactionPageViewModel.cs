/*
 * Backs a debug page that lists every stored transaction. The constructor loads them into an
 * observable collection the page binds to, with flags that enable clearing when the list is
 * non-empty and uploading when the network is also available. Repository deletes made here do not
 * edit the list directly; while StartListenForMessages is active, Delete and ClearAll transaction
 * messages remove entries and connection messages update the network flag. Reset reloads the whole
 * list, and StopListenForMessages removes the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using Xamarin.Forms;

using CpNetApi;
using GalleDor.InventoryLib;

namespace GalleDor
{
    public class DebugTransactionPageViewModel : INotifyPropertyChanged
    {
        private bool _listening;
        private bool _networkavailable;
        private ObservableCollection<Transaction> _items;  // _items contains the records to be shown in the debug page

        // this event is required to signal binding that a property has changed
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public bool IsNetworkAvailable
        {
            get
            {
                return _networkavailable;
            }
            // As in the details view model, a real change raises IsUploadEnabled only.
            private set
            {
                if (value != _networkavailable)
                {
                    _networkavailable = value;
                    OnPropertyChanged("IsUploadEnabled");
                }
            }
        }

        /// <summary>
        /// Needs both at least one listed transaction and a connection; three items while offline
        /// give false.
        /// </summary>
        public bool IsUploadEnabled
        {
            get
            {
                if (_items.Count > 0 && IsNetworkAvailable)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool IsClearEnabled
        {
            get
            {
                if (_items.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The same collection instance is kept for the object's lifetime; Reset and the handlers
        /// modify it in place, so a bound list sees each add and remove.
        /// </summary>
        public ObservableCollection<Transaction> TransactionList
        {
            get
            {
                return _items;
            }
        }

        public DebugTransactionPageViewModel()
        {

            // The list is filled from GetAllTransactions before the network check runs.
            _items = new ObservableCollection<Transaction>(CPGlobals.TransactionRepository.GetAllTransactions());
            if (CPGlobals.CPServer.CanConnect() == ConnectionError.Connected)
            {
                IsNetworkAvailable = true;
            }
            else
            {
                IsNetworkAvailable = false;
            }
        }

        ~DebugTransactionPageViewModel()
        {
            StopListenForMessages(); // unsubscribe for messages; causes app crash on resume.
        }

        /// <summary>
        /// _items is not edited here; the row leaves the list through the Delete message handler or
        /// a later Reset.
        /// </summary>
        public void DeleteTransaction(Transaction victim)
        {
            CPGlobals.TransactionRepository.DeleteTransaction(victim);
            OnPropertyChanged(string.Empty); // cause page to update the view
        }

        /// <summary>
        /// Clearing in place keeps the bound collection; a null result from the repository leaves
        /// the list empty. The catch-all notification is posted to the main thread.
        /// </summary>
        public void Reset()
        {
            _items.Clear();
            var newtxlist = CPGlobals.TransactionRepository.GetAllTransactions();
            if (newtxlist != null)
            {
                foreach (var item in newtxlist)
                {
                    _items.Add(item);
                }
            }
            Device.BeginInvokeOnMainThread(() => {
                OnPropertyChanged(string.Empty); // cause page to update the view
            });
        }

        /// <summary>
        /// Only the repository is cleared; the list empties when the ClearAll message handler runs.
        /// </summary>
        public void ClearTransactions()
        {
            CPGlobals.TransactionRepository.DeleteAllTransactions();
        }

        /// <summary>
        /// The _listening flag keeps a second call from subscribing again.
        /// </summary>
        public void StartListenForMessages()
        {
            if (!_listening)
            {
                _listening = true;
                MessagingCenter.Subscribe<ConnectionMessage, bool>(this, "ConnectionChange", (sender, isconnected) => {
                    if (isconnected)
                    {
                        if (CPGlobals.CPServer.CanConnect() == ConnectionError.Connected)
                        {
                            IsNetworkAvailable = true;
                        }
                        else
                        {
                            IsNetworkAvailable = false;
                        }
                    }
                    else
                    {
                        IsNetworkAvailable = false;
                    }
                    Device.BeginInvokeOnMainThread(() => {
                        OnPropertyChanged("UploadImage"); // cause page to update the view
                        OnPropertyChanged("ClearImage"); // cause page to update the view
                        OnPropertyChanged("IsNetworkAvailable"); // cause page to update the view
                        OnPropertyChanged("IsClearEnabled"); // cause page to update the view
                    });
                });
                MessagingCenter.Subscribe<TransactionMessage>(this, TxMessageType.Delete.Value, (sender) => {
                    if (sender != null)
                    {
                        int id = sender.TransactionId;
                        // A negative id skips removal but still refreshes; an id that is not
                        // listed removes nothing.
                        if (id >= 0)
                        {
                            // Entries are matched by transaction Id.
                            Transaction victim = _items.FirstOrDefault(x => x.Id == id);
                            _items.Remove(victim);
                        }
                        OnPropertyChanged(string.Empty); // cause page to update the view
                    }
                });
                // Empties the list without a repository query.
                MessagingCenter.Subscribe<TransactionMessage>(this, TxMessageType.ClearAll.Value, (sender) => {
                    if (sender != null)
                    {
                        _items.Clear();
                        OnPropertyChanged(string.Empty); // cause page to update the view
                    }
                });
            }
        }

        /// <summary>
        /// Removes all three subscriptions; the list and network flag keep their last values.
        /// </summary>
        public void StopListenForMessages()
        {
            if (_listening)
            {
                MessagingCenter.Unsubscribe<ConnectionMessage, bool>(this, "ConnectionChange");
                MessagingCenter.Unsubscribe<TransactionMessage>(this, TxMessageType.Delete.Value);
                MessagingCenter.Unsubscribe<TransactionMessage>(this, TxMessageType.ClearAll.Value);
                _listening = false;
            }
        }
    }
}
