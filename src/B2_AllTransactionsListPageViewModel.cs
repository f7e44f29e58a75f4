/*
 * Keeps an observable list of stored transactions for a page and derives from the list's size and
 * the server's reachability whether the upload and clear actions are enabled. The constructor
 * loads every transaction from TransactionDB and checks the server once. StartListenForMessages
 * subscribes to MessagingCenter messages for connection changes, single deletes and clear-all;
 * these update the list or the network flag and raise change notifications on the main thread.
 * StopListenForMessages removes the same subscriptions, and Reset reloads the list from the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using static GalleDor.InventoryLib.Repository;
using GalleDor.InventoryLib;
using System.ComponentModel;
using System.Collections.ObjectModel;
using CpNetApi;



namespace GalleDor
{
    public class B2_AllTransactionsListPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Set while the three subscriptions exist, so repeated Start or Stop calls do nothing and
        /// no message is handled twice.
        /// </summary>
        bool _listening;
        bool _networkavailable;

        ObservableCollection<Transaction> _items;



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
            get { return _networkavailable; }
            private set {
                if (value != _networkavailable)
                {
                    _networkavailable = value;
                    // The setter notifies only IsUploadEnabled; bindings to IsNetworkAvailable
                    // itself rely on the explicit or empty-name raises in the handlers.
                    OnPropertyChanged("IsUploadEnabled");
                }
            }
        }

        /// <summary>
        /// Computed on every read with no backing field, e.g. 3 items while offline gives false,
        /// and 0 items while online also gives false.
        /// </summary>
        public bool IsUploadEnabled
        {
            get {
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
            get {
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

       

        public ObservableCollection<Transaction> TransactionList
        {
            get { return _items; }
        }

        public B2_AllTransactionsListPageViewModel()
        {
            // PropertyChanged has no handlers yet during construction, so the IsNetworkAvailable
            // assignments below notify nobody; a view reads the values when it binds.
            _items = new ObservableCollection<Transaction>(TransactionDB.GetAllTransactions());

            if (CPGlobals.CPServer.CanConnect() == ConnectionError.Connected)
            {
                IsNetworkAvailable = true;
            }
            else
            {
                IsNetworkAvailable = false;
            }
            
        }

        /// <summary>
        /// Unsubscribes when the object is finalized, in case StopListenForMessages was never
        /// called.
        /// </summary>
        ~B2_AllTransactionsListPageViewModel()
        {
            StopListenForMessages();
        }

        public void DeleteTransaction(Transaction victim)
        {
            // Only the database row is removed; _items changes when a Delete message is handled or
            // Reset runs.
            TransactionDB.DeleteTransaction(victim);
            // An empty property name tells bindings that every property may have changed.
            OnPropertyChanged(string.Empty);
        }

        public void Reset()
        {
            // The existing collection is cleared and refilled rather than replaced, so anything
            // bound to TransactionList keeps observing the same instance.
            _items.Clear();

            var items = TransactionDB.GetAllTransactions();

            // A null result from the database leaves the list empty.
            if (items != null)
            {
                foreach (var item in items)
                {
                    _items.Add(item);
                }

            }

            // The notification is marshalled to the UI thread so that bound controls are updated
            // there.
            Device.BeginInvokeOnMainThread(() =>
            {
                OnPropertyChanged(string.Empty);
            });
        }

        public void ClearTransactions()
        {
            // Empties the database only; the list is cleared by the ClearAll message handler or by
            // Reset.
            TransactionDB.DeleteAllTransactions();
        }




        
        public void StartListenForMessages()
        {
            if (!_listening)
            {
                _listening = true;

                // The bool payload reports device connectivity: false marks the network
                // unavailable at once, and true triggers a server check.
                MessagingCenter.Subscribe<ConnectionMessage, bool>(this, "ConnectionChange", (msg, isconnected) =>
                {

                    if (isconnected)
                    {
                        // Device connectivity alone is not enough; the server must also be
                        // reachable, and a result of ConnectionError.Connected counts as reachable.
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


                    Device.BeginInvokeOnMainThread(() =>
                    {
                        OnPropertyChanged("UploadImage");
                        OnPropertyChanged("ClearImage");
                        OnPropertyChanged("IsNetworkAvailable");
                        OnPropertyChanged("IsClearEnabled");
                    });
                });

                MessagingCenter.Subscribe<TransactionMessage>(this, TxMessageType.Delete.Value, (msg) =>
                {

                    if (msg != null)
                    {
                        var id = msg.TransactionId;
                        // A negative id skips the removal, but the refresh below still runs.
                        if (id >= 0)
                        {
                            var victim = _items.FirstOrDefault(x => x.Id == id);
                            _items.Remove(victim);
                        }
              

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            OnPropertyChanged(string.Empty);
                        });
                    }
                });

                MessagingCenter.Subscribe<TransactionMessage>(this, TxMessageType.ClearAll.Value, (msg) =>
                {
                    if (msg != null)
                    {
                        // The ClearAll message carries no payload that is read; any non-null
                        // message empties the whole list.
                        _items.Clear();

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            OnPropertyChanged(String.Empty);
                            });

                    }

                });

            }
        }

        public void StopListenForMessages()
        {
            if (_listening)
            {
                // Each unsubscribe uses the same sender type and message key as its subscription,
                // or the handler would stay registered.
                MessagingCenter.Unsubscribe<ConnectionMessage, bool>(this, "ConnectionChange");
                MessagingCenter.Unsubscribe<TransactionMessage>(this, TxMessageType.Delete.Value);
                MessagingCenter.Unsubscribe<TransactionMessage>(this, TxMessageType.ClearAll.Value);

                _listening = false;
            }

        }


    }





}
