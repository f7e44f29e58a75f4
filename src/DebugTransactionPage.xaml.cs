/*
 * Lets the user view, upload and clear stored transactions. The page creates and binds its own
 * view model, which listens for messages only while the page is showing. An upload first checks
 * the server connection, then uploads through the shared transaction repository, shows the result
 * and resets the view model. Clearing asks for a yes/no confirmation first.
 */
using System;

using Plugin.Settings;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CpNetApi;

namespace GalleDor
{
	public partial class DebugTransactionPage : ContentPage
	{
		private DebugTransactionPageViewModel _viewmodel;

		public DebugTransactionPage()
		{
			InitializeComponent();

			_viewmodel = new DebugTransactionPageViewModel();
			BindingContext = _viewmodel;

			itemList.ItemTemplate = new DataTemplate(typeof(DebugTransactionCell));

			NavigationPage.SetHasNavigationBar(this, false);
		}

		protected override void OnAppearing()
		{
			_viewmodel.StartListenForMessages();
		}

		protected override void OnDisappearing()
		{
			if (_viewmodel != null ) 
			{
				_viewmodel.StopListenForMessages();
			}
		}

		void GoBack(object sender, EventArgs e)
		{
			CPGlobals.Click();
			OnBackButtonPressed();
		}

		protected override bool OnBackButtonPressed()
		{
			
			Navigation.PopAsync();
			// Returning true marks the back press as handled, so the platform does not navigate
			// back a second time.
			return true;
		}

		public void GoUpload(object sender, EventArgs e)
		{
			CPGlobals.Click();
			UploadTransactions();  
		}

		public async void GoClear(object sender, EventArgs e)
		{
			CPGlobals.Click();

			ConfirmConfig confirm = new ConfirmConfig();
			confirm.SetTitle("Just Checking");
			confirm.SetMessage("Do you want to completely remove all transactions? It cannot be undone.");
			confirm.UseYesNo();


			bool answer = await UserDialogs.Instance.ConfirmAsync(confirm);
			if (answer == true)
			{
				_viewmodel.ClearTransactions();
			}
		}

        private async void UploadTransactions()
        {
			// check for network access
			if (CPGlobals.CPServer.CanConnect() != ServerResult.SUCCESS)
			{
				UserDialogs.Instance.Alert("Unable to connect to the FenlaLio server. Check your internet and/or try again later.");
				return;
			}

			bool success = false;
			try
			{
				// If this throws, success stays false, so the alert below shows the repository's
				// LastError.
				success = CPGlobals.TransactionRepository.UploadAllTransactions();
			}
			catch (Exception e)
			{
				cputilities.Log("Upload: Exception thrown: " + e.Message);
				// stop showing syncing msg
				CPGlobals.CPServer.StopTransaction();
			}


			if (success == false)
			{
				UserDialogs.Instance.Alert(CPGlobals.TransactionRepository.LastError, "Error!");
			}
			else
			{
				UserDialogs.Instance.Alert("Upload Complete", "");
			}

			// Runs after every upload that passed the connection check, whether or not it
			// succeeded.
			_viewmodel.Reset();
  
        }


    }
}
