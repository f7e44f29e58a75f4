/*
 * Shows the stored transactions for one record found by track id, with a formatted current
 * quantity and a flag for whether the server can be reached. StartListenForMessages loads the
 * record and its list, then subscribes to connection changes and to transaction messages on a
 * channel named from the record's id. Each transaction message edits the list, re-reads the record
 * and raises a change for every property. StopListenForMessages removes the subscriptions and
 * forgets the record, so a later start with the same track id loads it again. Upload and clear go
 * through the global transaction repository.
 */
using CpNetApi;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using System.Collections.ObjectModel;

using GalleDor.InventoryLib;

namespace GalleDor
{
    public class B4_TransactionListPageViewModel : INotifyPropertyChanged
	{
		bool _listening = false;
		bool _networkavailable = false;
		string _curqtystr = "";
		string _subscribeto = "";

        string _trackid = null;
        Prdtl2 _prdtl2 = null;
        public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged (string propertyName)
		{
			if (PropertyChanged != null) {
				this.PropertyChanged (this, new PropertyChangedEventArgs (propertyName));
			}
		}

		ObservableCollection<Transaction> _displayList;

		public bool IsNetworkAvailable { 
			get { return _networkavailable; }
			private set {
				// Only a real change raises a notification, and only for IsUploadEnabled; callers
				// that need IsNetworkAvailable refreshed raise it themselves.
				if (value != _networkavailable) {
					_networkavailable = value;
					OnPropertyChanged ("IsUploadEnabled");
				}
			}
		}
		public bool IsUploadEnabled {
			get {
				// Upload needs both a non-zero count from the repository and a reachable server;
				// either one alone gives false.
				int count = CPGlobals.TransactionRepository.Count ();
				if (count > 0 && IsNetworkAvailable == true) {
					return true;
				}
				return false;
			}
		}

		public bool IsClearEnabled {
			get {
				if (_displayList.Count > 0) {
					return true;
				}
				return false;
			}
		}

		public string TitleString { get;set;}
		public B4_TransactionListPageViewModel(string trackid)
        {
			// The collection is created once and only cleared and refilled later, so a binding to
			// TransactionList stays attached to the same object; the trackid argument is not used
			// here.
			_displayList = new ObservableCollection<Transaction> ();
			if (CPGlobals.CPServer.CanConnect () == ConnectionError.Connected) {
				IsNetworkAvailable = true;
			} else {
				IsNetworkAvailable = false;
			}
        }
		~B4_TransactionListPageViewModel ()

		{
			// The finalizer calls StopListenForMessages so that the subscriptions are removed.
			StopListenForMessages ();
		}
		public void CheckConnection()
		{
			if (CPGlobals.CPServer.CanConnect () == ConnectionError.Connected) {
				IsNetworkAvailable = true;
			} else {
				IsNetworkAvailable = false;
			}
			OnPropertyChanged("IsNetworkAvailable");
		}
		public void StartListenForMessages(string trackid)
		{
			if (_listening == false)

            {
				_listening = true;

                MessagingCenter.Subscribe<ConnectionMessage, Boolean>(this, "ConnectionChange", (msg, isconnected) =>
                {
					if (isconnected) {
						if (CPGlobals.CPServer.CanConnect () == ConnectionError.Connected) {
							IsNetworkAvailable = true;
						} else {
							IsNetworkAvailable = false;
						}
						
					} else {
						IsNetworkAvailable = false;
					}
					Device.BeginInvokeOnMainThread (() => {
						OnPropertyChanged("UploadImage");
						OnPropertyChanged("ClearImage");
						OnPropertyChanged("IsNetworkAvailable");
						OnPropertyChanged("IsClearEnabled");
					});

				});
				if (string.IsNullOrEmpty (_subscribeto) == false) {
					StopListenForMessages ();
				}
				// The record is reloaded only for a non-empty id that differs from the current
				// one, so repeated starts with the same id keep the loaded list.
				if (string.IsNullOrEmpty(trackid) == false && trackid != _trackid) {
					_trackid = trackid;
					TitleString = trackid;
					_prdtl2 = CPGlobals.Prdtl2Repository.FindPrdtl2(trackid);
					if (_prdtl2 != null) {
						LoadDisplayList ();

						// "{0:#,0}" adds group separators, so a quantity of 12345 becomes "12,345"
						// and 0 becomes "0".
						_curqtystr = string.Format ("{0:#,0}", Convert.ToInt32 (_prdtl2.Qty));
						if (string.IsNullOrEmpty (_curqtystr) == true) {
							_curqtystr = "0";
						}
					}
					// An empty property name tells bindings that every property may have changed.
					OnPropertyChanged (string.Empty);
				}


				if (_prdtl2 != null) {
					// The channel name is kept so Stop can unsubscribe it; a record with Id 42
					// listens on "P42".
					_subscribeto = "P" + Convert.ToString (_prdtl2.Id);
					MessagingCenter.Subscribe<TransactionMessage> (this, _subscribeto, (msg) => {
						if (msg != null) {

							if (msg.Operation.Value == TxMessageType.Clear.Value) {
								_displayList.Clear ();
							} else if (msg.Operation.Value == TxMessageType.Delete.Value) {
								int removeid = msg.TransactionId;
								// If no displayed item has this id, t is null and Remove leaves
								// the list unchanged.
								if (removeid >= 0) {
									Transaction t = _displayList.FirstOrDefault (x => x.Id == removeid);
									_displayList.Remove (t);
								}
							}
							// The record is re-read after every Clear or Delete so that CurQtyStr
							// matches the database.
							_prdtl2.SyncWithDB ();

							_curqtystr = string.Format ("{0:#,0}", Convert.ToInt32 (_prdtl2.Qty));
							if (string.IsNullOrEmpty (_curqtystr) == true) {
								_curqtystr = "0";
							}
							OnPropertyChanged (string.Empty);



						}
					});
					// This channel name is the same for every record.
					MessagingCenter.Subscribe<TransactionMessage> (this, TxMessageType.ClearAll.Value, (msg) => {
						if (msg != null) {
							_displayList.Clear ();
							_prdtl2.SyncWithDB ();

							OnPropertyChanged (string.Empty);
						}
					});

				}
			}
		}
		public void StopListenForMessages()

        {
			if (_listening == true) {
				MessagingCenter.Unsubscribe<ConnectionMessage, Boolean> (this, "ConnectionChange");
				if ((string.IsNullOrEmpty (_subscribeto) == false)) {
					MessagingCenter.Unsubscribe<TransactionMessage> (this, _subscribeto);
					_subscribeto = "";
				}
				MessagingCenter.Unsubscribe<TransactionMessage> (this, TxMessageType.ClearAll.Value);
				_listening = false;
			}
			// The record and track id are cleared even when no listener was active.
			_prdtl2 = null;
			_trackid = "";

        }

		public void LoadDisplayList()
		{
			if (_prdtl2 != null) {
				_displayList.Clear ();
				List<Transaction> list = CPGlobals.TransactionRepository.GetTransactionsForPrdtl2 (_prdtl2.Id, null);
				foreach(Transaction t in list)
				{
					_displayList.Add (t);
				}
			}
		}
		public ObservableCollection<Transaction> TransactionList
		{
			get{ return _displayList;}
		}

		public bool UploadTransactions()
        {
			// The upload sends a copy of the displayed list; only on success is the list reloaded
			// and a refresh raised.
			bool uploaded = CPGlobals.TransactionRepository.UploadTransactionList (_displayList.ToList ());
			if (uploaded == true) {
				Reset ();
			}
			return uploaded;
        }
		public void ClearTransactions()
        {
			if (_prdtl2 != null) {
				// Only the repository is changed here; the displayed list and the bound properties
				// are left as they are.
				CPGlobals.TransactionRepository.DeleteTransactionsForPrdtl2 (_prdtl2);
			}
		}
		public void Reset()
        {
			LoadDisplayList ();
			OnPropertyChanged (string.Empty);
		}


		public string FromTrackId {
			get {
				if (_prdtl2 == null) {
					return "";
				}
				return _prdtl2.TrackId;
			}
		}
		public string FromPltnme {
			get {
				if (_prdtl2 == null) {
					return "";
				}
				return _prdtl2.Pltnme;
			}
		}
		public string FromSourceName {
			get {
				if (_prdtl2 == null) {
					return "";
				}
				return _prdtl2.SourceName;
			}
		}

		public string CurQtyStr {
			get {
				return _curqtystr;
			}
		}
		public string OrigQtyStr {
			get {
				if (_prdtl2 == null) {
					return "0";
				}
				// A negative OriginalValuesId means the current record supplies the original
				// quantity; otherwise that record is looked up, and "0" is shown if it is missing.
				if (_prdtl2.OriginalValuesId < 0) {
					return string.Format ("{0:#,0}", Convert.ToInt32 (_prdtl2.Qty));
				}
				Prdtl2 orig = CPGlobals.Prdtl2Repository.GetPrdtl2 (_prdtl2.OriginalValuesId);
				if (orig == null) {
					return "0";
				}
				return string.Format("{0:#,0}", Convert.ToInt32(orig.Qty));
			}
		}

    }
}
