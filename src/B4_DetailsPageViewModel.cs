/*
 * Backs a details page for one inventory record found by track id. StartListenForMessages loads
 * the record, copies its spec and note fields into editable backing fields, formats the current
 * quantity and counts the record's transactions. The editable properties enforce length limits and
 * publish character counts; Changes compares them with the loaded record, and SaveNotes writes
 * them back through the repository. While listening, MessagingCenter subscriptions track
 * connection state and transaction messages for this record, re-reading it from the database and
 * refreshing the view. StopListenForMessages removes those subscriptions and forgets the record,
 * so the page must call Start again to show one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Xamarin.Forms;

using CpNetApi;

namespace GalleDor
{
    /// <summary>
    /// _prdtl2 is the record being shown and the edit fields are copies of it, so edits reach the
    /// record object only when SaveNotes runs.
    /// </summary>
    public class B4_DetailsPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// _trackid starts null, is set when StartListenForMessages loads a record and is reset to
        /// an empty string by StopListenForMessages; a load runs only when the requested id differs
        /// from it.
        /// </summary>
        private string _trackid;
        private InventoryLib.Prdtl2 _prdtl2;
        /// <summary>
        /// _listening is set by Start and cleared by Stop; while it is set, a further Start call
        /// does nothing.
        /// </summary>
        private bool _listening;
        private bool _networkavailable;
        /// <summary>
        /// _txcount is the number of transactions for the loaded record, set at load and updated by
        /// the transaction message handlers; it drives IsTransactionsEnabled.
        /// </summary>
        private int _txcount;

        // this event is required to signal binding that a property has changed
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raising with an empty name, as the load and message handlers do, tells bindings that
        /// every property may have changed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string TrackId
        {
            get
            {
                return _trackid;
            }
        }

        public bool IsNetworkAvailable
        {
            get
            {
                return _networkavailable;
            }
            // Only a real change raises a notification, and it names IsUploadEnabled;
            // CheckConnection and the connection handler raise IsNetworkAvailable separately.
            private set
            {
                if (value != _networkavailable)
                {
                    _networkavailable = value;
                    OnPropertyChanged("IsUploadEnabled");
                }
            }
        }

        public bool IsTransactionsEnabled
        {
            get
            {
                if (_txcount > 0)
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
        /// Set to the track id when a record loads; it raises no change of its own and is picked up
        /// by the empty-name notification that follows the load.
        /// </summary>
        public string TitleString { get; set; }

        /// <summary>
        /// This and the following record-based string properties return an empty string while no
        /// record is loaded and otherwise pass the record's value through unchanged.
        /// </summary>
        public string FromTrackId
        {
            get
            {
                if (_prdtl2 == null)
                {
                    return "";
                }
                else
                {
                    return _prdtl2.TrackId;
                }
            }
        }

        public string FromPltnme
        {
            get
            {
                if (_prdtl2 == null)
                {
                    return "";
                }
                else
                {
                    return _prdtl2.Pltnme;
                }
            }
        }

        public string FromSourceStr
        {
            get
            {
                if (_prdtl2 == null)
                {
                    return "";
                }
                else
                {
                    return _prdtl2.Source;
                }
            }
        }

        public string FromSourceName
        {
            get
            {
                if (_prdtl2 == null)
                {
                    return "";
                }
                else
                {
                    return _prdtl2.SourceName;
                }
            }
        }

        public string RowSeqStr
        {
            get
            {
                if (_prdtl2 == null)
                {
                    return "";
                }
                else
                {
                    return _prdtl2.RowSeqStr;
                }
            }
        }

        public string ProdDescr
        {
            get
            {
                if (_prdtl2 == null)
                {
                    return "";
                }
                else
                {
                    return _prdtl2.ProdDescr;
                }
            }
        }

        public string PlantDateStr
        {
            get
            {
                if (_prdtl2 == null)
                {
                    return "";
                }
                else
                {
                    return _prdtl2.PlantDateStr;
                }
            }
        }

        public string SellDateStr
        {
            get
            {
                if (_prdtl2 == null)
                {
                    return "";
                }
                else
                {
                    return _prdtl2.SellDateStr;
                }
            }
        }

        /// <summary>
        /// _subscribeto holds the MessagingCenter message name for the loaded record's
        /// transactions, such as "P42" for Id 42, and is empty when no record subscription is
        /// active.
        /// </summary>
        private string _subscribeto = "";

        /// <summary>
        /// _curqtystr is formatted at load and again on each per-record transaction message, not on
        /// every read.
        /// </summary>
        private string _curqtystr = "";

        public string CurQtyStr
        {
            get
            {
                return _curqtystr;
            }
        }

        /// <summary>
        /// A negative OriginalValuesId means the record itself holds the original quantity;
        /// otherwise the original values are in another record fetched by that id on every read,
        /// and a missing one shows "0". The "{0:#,0}" format adds group separators and keeps at
        /// least one digit, so 12345 shows as 12,345 under an English culture and 0 as 0.
        /// </summary>
        public string OrigQtyStr
        {
            get
            {
                if (_prdtl2 == null)
                {
                    return "0";
                }
                else
                {
                    if (_prdtl2.OriginalValuesId < 0)
                    {
                        return string.Format("{0:#,0}", Convert.ToInt32(_prdtl2.Qty));
                    }
                    else
                    {
                        InventoryLib.Prdtl2 origprdtl2 = CPGlobals.Prdtl2Repository.GetPrdtl2(_prdtl2.OriginalValuesId);
                        if (origprdtl2 == null)
                        {
                            return "0";
                        }
                        else
                        {
                            return string.Format("{0:#,0}", Convert.ToInt32(origprdtl2.Qty));
                        }
                    }
                }
            }
        }

        private string _spec01 = "";
        public string Spec01
        {
            get
            {
                return _spec01;
            }
            // A value over 30 characters is dropped without notice and the old text stays; only
            // the count string is announced, not Spec01 itself.
            set
            {
                if (value != _spec01)
                    
                {
                    if (value.Length <= 30)
                    {
                        _spec01 = value;
                        OnPropertyChanged("Spec01CountStr");
                    }
                }
            }
        }

        /// <summary>
        /// Eight characters, for example, give "8/30 chars".
        /// </summary>
        public string Spec01CountStr
        {
            get
            {
                int count = _spec01.Length;
                return Convert.ToString(count) + "/30 chars";
            }
        }

        private string _notes = "";
        public string Notes
        {
            get
            {
                return _notes;
            }
            // Same pattern as Spec01, with a 78-character limit.
            set
            {
                if (value != _notes)
                {
                    if (value.Length <= 78)
                    {
                        _notes = value;
                        OnPropertyChanged("NotesCountStr");
                    }
                }
            }
        }

        public string NotesCountStr
        {
            get
            {
                int count = _notes.Length;
                return Convert.ToString(count) + "/78 chars";
            }
        }

        private string _notes1 = "";
        /// <summary>
        /// Notes1, Notes2 and Notes3 each accept at most 500 characters and otherwise follow the
        /// Spec01 pattern, each announcing its own count string.
        /// </summary>
        public string Notes1
        {
            get
            {
                return _notes1;
            }
            set
            {
                if (value != _notes1)
                {
                    if (value.Length <= 500)
                    {
                        _notes1 = value;
                        OnPropertyChanged("Notes1CountStr");
                    }
                }
            }
        }

        public string Notes1CountStr
        {
            get
            {
                int count = _notes1.Length;
                return Convert.ToString(count) + "/500 chars";
            }
        }

        private string _notes2 = "";
        public string Notes2
        {
            get
            {
                return _notes2;
            }
            set
            {
                if (value != _notes2)
                {
                    if (value.Length <= 500)
                    {
                        _notes2 = value;
                        OnPropertyChanged("Notes2CountStr");
                    }
                }
            }
        }

        public string Notes2CountStr
        {
            get
            {
                int count = _notes2.Length;
                return Convert.ToString(count) + "/500 chars";
            }
        }

        private string _notes3 = "";
        public string Notes3
        {
            get
            {
                return _notes3;
            }
            set
            {
                if (value != _notes3)
                {
                    if (value.Length <= 500)
                    {
                        _notes3 = value;
                        OnPropertyChanged("Notes3CountStr");
                    }
                }
            }
        }

        public string Notes3CountStr
        {
            get
            {
                int count = _notes3.Length;
                return Convert.ToString(count) + "/500 chars";
            }
        }

        /// <summary>
        /// Compares each edit field with the loaded record by string equality, so any difference in
        /// case or spacing counts; with no record it reports no changes, which makes SaveNotes do
        /// nothing.
        /// </summary>
        public bool Changes
        {
            get
            {
                if (_prdtl2 == null)
                {
                    return false;
                }
                else
                {
                    if (_spec01 != _prdtl2.Spec01 ||
                        _notes != _prdtl2.Notes ||
                        _notes1 != _prdtl2.Notes1 ||
                        _notes2 != _prdtl2.Notes2 ||
                        _notes3 != _prdtl2.Notes3)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Takes the initial connection state from a live CanConnect check; because the field
        /// starts false, only a connected result raises a notification.
        /// </summary>
        public B4_DetailsPageViewModel()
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

        /// <summary>
        /// A finalizer runs whenever the garbage collector chooses, so the unsubscribe here happens
        /// at no set time.
        /// </summary>
        ~B4_DetailsPageViewModel()
        {
            StopListenForMessages(); // unsubscribe for messages; causes app crash on resume.
        }

        /// <summary>
        /// Re-checks the server and always raises IsNetworkAvailable, even when the value did not
        /// change, so a page can force its view to refresh.
        /// </summary>
        public void CheckConnection()
        {
            if (CPGlobals.CPServer.CanConnect() == ConnectionError.Connected)
            {
                IsNetworkAvailable = true;
            }
            else
            {
                IsNetworkAvailable = false;
            }
            OnPropertyChanged("IsNetworkAvailable"); ;
        }


        /// <summary>
        /// Does nothing while already listening, so a second Start with another track id loads
        /// nothing until Stop has run. The record is reloaded only when trackid is non-empty and
        /// differs from the current one; Stop resets the id to empty, so the same id reloads after
        /// a Stop and Start cycle.
        /// </summary>
        public void StartListenForMessages(string trackid)
        {
            if (!_listening)
            {
                _listening = true;
                // A true message is confirmed with CanConnect before the network is marked
                // available; a false one marks it unavailable without checking.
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
                    // The notifications are posted to the main thread so bound views update there.
                    Device.BeginInvokeOnMainThread(() => {
                        OnPropertyChanged("UploadImage"); // cause page to update the view
                        OnPropertyChanged("ClearImage"); // cause page to update the view
                        OnPropertyChanged("IsNetworkAvailable"); // cause page to update the view
                        OnPropertyChanged("IsClearEnabled"); // cause page to update the view
                    });
                });
                if (!string.IsNullOrEmpty(_subscribeto))
                {
                    StopListenForMessages();
                }
                if (!string.IsNullOrEmpty(trackid) && trackid != _trackid)
                {
                    _trackid = trackid;
                    TitleString = trackid;
                    // FindPrdtl2 may return null; then the edit fields and count keep their
                    // previous values, the record-based properties show empty strings and no
                    // per-record subscription is made.
                    _prdtl2 = CPGlobals.Prdtl2Repository.FindPrdtl2(trackid);
                    if (_prdtl2 != null)
                    {
                        _spec01 = _prdtl2.Spec01;
                        _notes = _prdtl2.Notes;
                        _notes1 = _prdtl2.Notes1;
                        _notes2 = _prdtl2.Notes2;
                        _notes3 = _prdtl2.Notes3;

                        _curqtystr = string.Format("{0:#,0}", Convert.ToInt32(_prdtl2.Qty));
                        if (string.IsNullOrEmpty(_curqtystr))
                        {
                            _curqtystr = "0";
                        }
                        // Only the count of the returned list is kept; it enables
                        // IsTransactionsEnabled.
                        List<InventoryLib.Transaction> txlist = CPGlobals.TransactionRepository.GetTransactionsForPrdtl2(_prdtl2.Id, null);
                        _txcount = txlist.Count;
                    }
                    OnPropertyChanged(string.Empty); // cause page to update the view
                }
                // listening for a Prdtl2 with zero quantity will be the error case.  Shouldn't happen, but every possible case
                // should be listened for, to avoid subtle bugs.
                if (_prdtl2 != null)
                {
                    // Messages for other records use other names and so never reach this handler.
                    _subscribeto = "P" + Convert.ToString(_prdtl2.Id);

                    MessagingCenter.Subscribe<InventoryLib.TransactionMessage>(this, _subscribeto, (msg) => {
                        if (msg != null)
                        {
                            // Synchronize this Prdtl obj with the DB (its quantity probably changed)
                            if (msg.Operation.Value == InventoryLib.TxMessageType.Clear.Value)
                            {
                                // A Clear operation sets the count to zero without a query.
                                _txcount = 0;
                            }
                            else if (msg.Operation.Value == InventoryLib.TxMessageType.Delete.Value)
                            {
                                // For a Delete with a non-negative id the count is re-queried
                                // rather than decremented; a negative id leaves it as it was.
                                int id = msg.TransactionId;
                                if (id >= 0)
                                {
                                    List<InventoryLib.Transaction> txlist = CPGlobals.TransactionRepository.GetTransactionsForPrdtl2(_prdtl2.Id, null);
                                    _txcount = txlist.Count;
                                }
                            }
                            // this re-reads the prdtl from the DB.
                            _prdtl2.SyncWithDB();

                            // Reformatted after SyncWithDB so CurQtyStr shows the re-read
                            // quantity.
                            _curqtystr = string.Format("{0:#,0}", Convert.ToInt32(_prdtl2.Qty));
                            if (string.IsNullOrEmpty(_curqtystr))
                            {
                                _curqtystr = "0";
                            }

                            OnPropertyChanged(string.Empty); // cause page to update the view
                        }
                    });
                    // ClearAll messages are not tied to a record, so every listening page resets
                    // its count and re-reads its record.
                    MessagingCenter.Subscribe<InventoryLib.TransactionMessage>(this, InventoryLib.TxMessageType.ClearAll.Value, (msg) => {
                        // Synchronize this Prdtl obj with the DB (its quantity changed)
                        if (msg != null)
                        {
                            _txcount = 0;
                            _prdtl2.SyncWithDB();
                            OnPropertyChanged(string.Empty); // cause page to update the view
                        }
                    });
                }
            }
        }

        /// <summary>
        /// When not listening, only the record and id are cleared; in both cases the page shows
        /// empty values until Start loads again.
        /// </summary>
        public void StopListenForMessages()
        {
            if (_listening)
            {
                MessagingCenter.Unsubscribe<ConnectionMessage, bool>(this, "ConnectionChange");
                if (!string.IsNullOrEmpty(_subscribeto))
                {
                    MessagingCenter.Unsubscribe<InventoryLib.TransactionMessage>(this, _subscribeto);
                    _subscribeto = "";
                }
                MessagingCenter.Unsubscribe<InventoryLib.TransactionMessage>(this, InventoryLib.TxMessageType.ClearAll.Value);
                _listening = false;
            }
            // Clearing the record and id makes the next Start reload even for the same track id,
            // and makes Changes report false.
            _prdtl2 = null;
            _trackid = "";
        }

        /// <summary>
        /// Returns the repository's result string, or an empty string when nothing changed or no
        /// record is loaded. The edits are copied into the loaded record object before saving, so
        /// it holds them whatever the repository returns.
        /// </summary>
        public string SaveNotes()
        {
            string retstr = "";
            if (Changes)
            {
                _prdtl2.Spec01 = _spec01;
                _prdtl2.Notes = _notes;
                _prdtl2.Notes1 = _notes1;
                _prdtl2.Notes2 = _notes2;
                _prdtl2.Notes3 = _notes3;
                retstr = CPGlobals.Prdtl2Repository.SaveNotes(_prdtl2);
            }

            return retstr;
        }

        /// <summary>
        /// Deletes through the repository only; the local count changes when a transaction message
        /// for this record arrives while listening.
        /// </summary>
        public void ClearTransactions()
        {
            if (_prdtl2 != null)
            {
                CPGlobals.TransactionRepository.DeleteTransactionsForPrdtl2(_prdtl2);
            }
        }
    }
}
