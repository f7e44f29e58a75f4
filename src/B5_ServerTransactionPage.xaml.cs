/*
 * Shows a transaction list from a view model handed in by the caller. The constructor has the view
 * model load its display list before binding it, renders each row with B5_TransactionCell and
 * hides the navigation bar.
 */
using System;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;


namespace GalleDor
{
	public partial class B5_ServerTransactionPage : ContentPage
	{
		private B5_ServerTransactionPageViewModel _viewmodel;
		private string _trackid;

		public B5_ServerTransactionPage(B5_ServerTransactionPageViewModel vm)
		{
			InitializeComponent();
			_viewmodel = vm;
			_trackid = _viewmodel.FromTrackId;

			_viewmodel.LoadDisplayList();

			BindingContext = _viewmodel;

			itemList.ItemTemplate = new DataTemplate(typeof(B5_TransactionCell));
			NavigationPage.SetHasNavigationBar(this, false);
		}

		public void GoNothing(object sender, EventArgs args)
		{
		}

		void GoBack(object sender, EventArgs e)
		{
			CPGlobals.Click();
			OnBackButtonPressed();
		}

		protected override bool OnBackButtonPressed()
		{

			Navigation.PopAsync();
			return true;
		}

		void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Clearing the selection at once keeps rows from staying highlighted, and tapping the
			// same row again raises the event again.
			itemList.SelectedItem = null;
		}


    }
}
