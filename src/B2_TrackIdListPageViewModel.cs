using GalleDor.InventoryLib;
using static GalleDor.InventoryLib.Repository;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;

namespace GalleDor
{
	public class B2_TrackIdListPageViewModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		//=========================================================
		ObservableCollection<Prdtl2Bundle> _prdtl2List;    // the bundle contains the colors collection
		Location _location;                                // the locations that this page was showing
		public ObservableCollection<Prdtl2Bundle> Prdtl2List
		{
			get { return _prdtl2List; }                     // no need to notify about this 
		}
		public string LocationString
		{ get { if (_location == null) return ""; else return _location.Title; } }
		// the selected Prdtl record that was clicked.
		Prdtl2Bundle _selecteditem;
		public Prdtl2Bundle SelectedItem
		{
			get { return _selecteditem; }
			set
			{
				if (value != _selecteditem)
				{
					// Every flag below is derived from the selection, so each one is re-announced
					// when it changes.
					_selecteditem = value;
					OnPropertyChanged("LossMoveEnabled");
					OnPropertyChanged("AdjTxEnabled");
					OnPropertyChanged("ButtonsEnabled");
					OnPropertyChanged("ButtonsDisabled");
					OnPropertyChanged("ButtonsLocked");
					OnPropertyChanged("LockText");
				}
			}
		}
		// loss/move button depends on whether the _selecteditem is a regular record
		public bool LossMoveEnabled
		{
			get
			{
				if (_selecteditem == null)
					return false;
				else
					return _selecteditem.AsDownloaded.IsRegularRecord;
			}
		}

		/// <summary>
		/// You can edit any trackid if it has a record
		/// </summary>
		public bool AdjTxEnabled
		{
			get
			{
				if (_selecteditem == null)
					return false;

				return true;
			}
		}
		//=========================================================
		public bool ButtonsEnabled
		{
			get { return !ButtonsDisabled; }
		}
		public bool ButtonsDisabled
		{
			get
			{
				// With nothing selected, the buttons are disabled but not shown as locked. A
				// non-empty lock order number disables them and marks them locked.
				if (_selecteditem != null)
				{
					if (!String.IsNullOrEmpty(_selecteditem.AsDownloaded.LockOrderno))
						return true;
					else
						return false;
				}
				else
					return true;
			}
		}

		//=========================================================
		public bool ButtonsLocked
		{
			get
			{
				if (_selecteditem != null)
				{
					if (!String.IsNullOrEmpty(_selecteditem.AsDownloaded.LockOrderno))
						return true;
					else
						return false;
				}
				else
					return false;
			}
		}
		//=========================================================
		public string LockText
		{
			get
			{
				if (_selecteditem != null)
				{
					if (!String.IsNullOrEmpty(_selecteditem.AsDownloaded.LockOrderno))
						return "Trackid locked by order #" + _selecteditem.AsDownloaded.LockOrderno;
					else
						return "";
				}
				else
					return "";
			}
		}

		string _subscribeto = "";
		//=========================================================
		public B2_TrackIdListPageViewModel(Location loc)
		{
			_location = loc;    // keep up the location we were instantiated with

			_prdtl2List = new ObservableCollection<Prdtl2Bundle>();
			// create the receiver from the repository
			ObservableCollection<Prdtl2> prdtlList = new ObservableCollection<Prdtl2>(Prdtl2DB.GetPrdtl2sForLocation(loc.Id));
			foreach (Prdtl2 prdtl in prdtlList)
			{
				Prdtl2Bundle bundle = new Prdtl2Bundle(prdtl);
				_prdtl2List.Add(bundle);
			}

			//Register for new stuff in si/so
			_subscribeto = "L" + Convert.ToString(_location.Id);
			// get the adjtxdone message each time anything is posted
			MessagingCenter.Subscribe<Prdtl2Message>(this, _subscribeto,
				(msg) =>
				{
					// Update messages are ignored here because they do not add or remove rows.
					// Only those changes require a full reload, done on the main thread that shows the list.
					if (msg != null && msg.Operation.Value != TxMessageType.Update.Value)     //we only do restfresh when a new record is added or removed from our view
						Device.BeginInvokeOnMainThread(() => Refresh(true));
				});
			//Also need to clear everything because someone has cleared si/so
			MessagingCenter.Subscribe<Prdtl2Message>(this, TxMessageType.ClearAll.Value,
				(msg) =>
				{
					if (msg != null)
						Device.BeginInvokeOnMainThread(() => Refresh(true));
				});
		}

		/// <summary>
		/// Both subscriptions stay active until the finalizer runs, so the handlers can keep
		/// reloading until the object is collected.
		/// </summary>
		~B2_TrackIdListPageViewModel()
		{
			if (!String.IsNullOrEmpty(_subscribeto))
				MessagingCenter.Unsubscribe<Prdtl2Message>(this, _subscribeto);

			MessagingCenter.Unsubscribe<Prdtl2Message>(this, TxMessageType.ClearAll.Value);
		}

		//=========================================================
		public void Refresh(bool forcereload)
		{
			if (forcereload)
			{
				_prdtl2List.Clear();
				// The selected bundle is no longer listed.
				SelectedItem = null;
				ObservableCollection<Prdtl2> prdtlList = new ObservableCollection<Prdtl2>(Prdtl2DB.GetPrdtl2sForLocation(_location.Id));
				foreach (Prdtl2 prdtl in prdtlList)
				{
					Prdtl2Bundle bundle = new Prdtl2Bundle(prdtl);
					_prdtl2List.Add(bundle);
				}
			}
			else
			{
				if (SelectedItem != null)
					SelectedItem.Refresh();
			}
			Device.BeginInvokeOnMainThread(() =>
			{
				// An empty property name tells bindings that every property changed, so the list
				// and all button and lock flags are re-read. It is posted to the main thread
				// because messages can arrive from whichever thread sent them.
				OnPropertyChanged(string.Empty);
			});

		}
	}
}
