/*
 * Lists all transactions through a view model and lets the user upload or clear them. The view
 * model is created once, bound as the page's context, and listens for messages only while the page
 * is visible. Upload checks server connectivity, runs the repository upload on a background task
 * under a cancellable loading dialog, reports the outcome, then resets the view model. Clearing
 * runs only after a yes/no confirmation.
 */
using static GalleDor.InventoryLib.Repository;
using System;
using System.Threading.Tasks;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using static GalleDor.CPGlobals;
using Xamarin.Essentials;

namespace GalleDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class B2_AllTransactionsListPage : ContentPage
    {
        B2_AllTransactionsListPageViewModel _viewmodel;
        public B2_AllTransactionsListPage()
        {
            InitializeComponent();
            _viewmodel = new B2_AllTransactionsListPageViewModel();
            this.BindingContext = _viewmodel;
            // Each row of itemList is built as a B2_TransactionCell.
            this.itemList.ItemTemplate = new DataTemplate(typeof(B2_TransactionCell));
            NavigationPage.SetHasNavigationBar(this, false);
        }
        protected override void OnAppearing()
        {
            _viewmodel.StartListenForMessages();
        }
        protected override void OnDisappearing()
        {
            if (_viewmodel != null)
            {
                _viewmodel.StopListenForMessages();
            }
        }

        private void GoBack(object sender, EventArgs e)
        {
            Click();
            // Routing through OnBackButtonPressed means the on-screen button and the hardware back
            // button both pop the page.
            this.OnBackButtonPressed();
        }

        protected override bool OnBackButtonPressed()
        {
            Navigation.PopAsync();
            // Returning true marks the back press as handled, so the platform does not navigate a
            // second time.
            return true;
        }
        public void GoUpload(object sender, EventArgs e)
        {
            Click();
            UploadTransactions();
        }

        public async void GoClear(object sender, EventArgs e)
        {
            Click();
            string msgtxt = "Do you want to completely remove all transactions? It cannot be undone.";
            string title = "Just Checking";
            var config = new ConfirmConfig()
            {
                Title = title,
                Message = msgtxt
            };
            config.UseYesNo();
            // Only a Yes answer clears; No or dismissing the dialog leaves transactions untouched.
            if (await UserDialogs.Instance.ConfirmAsync(config))
            {
                _viewmodel.ClearTransactions();
            }
        }
        private async void UploadTransactions()
        {
            // this is the upload transactions function.
            if (CPGlobals.CPServer.CanConnect() == ConnectionError.Connected)
            {
                bool result = false;
                CancellationTokenSource cancelTokenSrc = new CancellationTokenSource();
                // Passing cancelTokenSrc.Cancel as the dialog's cancel action signals the same
                // token the upload receives; leaving the using block closes the dialog.
                using (var progressDialog = UserDialogs.Instance.Loading("Uploading Transactions", cancelTokenSrc.Cancel, null, true, null))
                {
                    try
                    {
                        // Task.Run keeps the upload off the UI thread, and the await resumes on
                        // the UI context, so the alerts below run there.
                        result = await Task.Run(() =>
                        {
                            return GalleDor.InventoryLib.Repository.TransactionDB.UploadAllTransactions(cancelTokenSrc);
                            
                        });
                    }
                    catch (Exception ex)
                    {
                        CpNetApi.cputilities.Log("Upload: Exception thrown: " + ex.Message);
                    }
                    finally
                    {
                        // StopTransaction runs whether the upload returned or threw.
                        CPServer.StopTransaction();
                    }
                }
                // Cancellation is checked first, so a cancelled upload reports Cancelled even
                // though result is false; an exception also leaves result false and shows
                // LastError.
                if (cancelTokenSrc.IsCancellationRequested)
                {
                    UserDialogs.Instance.Alert("Cancelled", "Upload");
                }
                else if (result == false)
                {
                    // post the error message.
                    UserDialogs.Instance.Alert(TransactionDB.LastError, "Error!");
                }
                else
                {
                    UserDialogs.Instance.Alert("Upload Complete", "");
                }
                cancelTokenSrc.Dispose();
                cancelTokenSrc = null;
                _viewmodel.Reset();

            }
            else
            {
                UserDialogs.Instance.Alert("Unable to connect to the FenlaLio server. Check your internet and/or try again later.");
            }
        }

    }


}
