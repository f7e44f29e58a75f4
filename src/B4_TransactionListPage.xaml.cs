/*
 * Lists the transactions for one track id and lets the user clear them, download server
 * transactions, or upload local ones. The view model listens for messages only while the page is
 * visible, starting in OnAppearing and stopping in OnDisappearing. A download checks the
 * connection on the UI thread first. A thread-pool worker then runs the download between
 * StartTransaction and StopTransaction, shows alerts through the main thread, and pushes a
 * B5_ServerTransactionPage on success. An upload checks the connection and runs on the calling
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Acr.UserDialogs;

using GalleDor.InventoryLib;

namespace GalleDor
{
	public partial class B4_TransactionListPage : ContentPage
    {
        B4_TransactionListPageViewModel _viewmodel;
        /// <summary>
        /// Kept so listening can restart with the same id each time the page reappears.
        /// </summary>
        string _trackid;

        public B4_TransactionListPage(string trackid)
        {
            InitializeComponent();

            _trackid = trackid;
            _viewmodel = new B4_TransactionListPageViewModel(trackid);
            this.BindingContext = _viewmodel;

            itemList.ItemTemplate = new DataTemplate(typeof(B4_TransactionCell));

            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Set by GoServerTx and cleared on every exit path of the connection check and the
        /// background worker, so only one download runs at a time.
        /// </summary>
        bool _navigating = false;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if(_viewmodel != null)
            {
                _viewmodel.CheckConnection();
                _viewmodel.StartListenForMessages(_trackid);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if(_viewmodel != null)
            {
                _viewmodel.StopListenForMessages();
            }
        }

        async public void GoClear(object sender, EventArgs args)
        {
            CPGlobals.Click();
            string alert = "Do you want to completely remove all transactions for this TrackId? It cannot be undone.";
            ConfirmConfig dlgconfig = new ConfirmConfig();
            dlgconfig.SetTitle("Just Checking");
            dlgconfig.SetMessage(alert);
            dlgconfig.UseYesNo();
            // ClearTransactions runs only when the user answers Yes; No leaves the list untouched.
            if (await UserDialogs.Instance.ConfirmAsync(dlgconfig))
            {
                _viewmodel.ClearTransactions();
            }
        }

        void GoBack(object sender, EventArgs e)
        {
            CPGlobals.Click();
            OnBackButtonPressed();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true stops the platform from handling back a second time after the
            // explicit pop.
            Navigation.PopAsync();
            return true;
        }


        public void GoServerTx(object sender, EventArgs e)
        {
            CPGlobals.Click();
            if (!_navigating)
            {
                _navigating = true;
                // DownloadServerTransactions is async void and returns at its first await. The flag
                // stays set until the background worker completes, or the server cannot be reached.
                DownloadServerTransactions();
            }
        }

        public void GoUpload(object sender, EventArgs e)
        {
            CPGlobals.Click();
            UploadTransactions();
        }

        async void DownloadServerTransactions()
        {
            if (CPGlobals.CPServer.CanConnect() != ConnectionError.Connected) // indicates a problem
            {
                string msg = CPGlobals.CPServer.LastError;
                if (!String.IsNullOrEmpty(msg))
                {
                    UserDialogs.Instance.Alert(msg, "Error!", null);
                }
                else
                {
                    msg = "Unknown error attempting to connect to the server.";
                    UserDialogs.Instance.Alert(msg, "Error!", null);
                }
                _navigating = false;
                return;
            }
            // The new view model gets the list's FromTrackId, is filled by the worker, and is then
            // handed to the pushed page, so that page shows the data just downloaded.
            B5_ServerTransactionPageViewModel serverViewModel = new B5_ServerTransactionPageViewModel(_viewmodel.FromTrackId);
            bool cancelled = false;
            // The cancel callback only sets a flag. The awaited worker still runs to completion,
            // and the "Cancelled" alert appears only after it returns. The loading dialog closes
            // when the using block exits.
            using (IProgressDialog dlg = UserDialogs.Instance.Loading("Downloading...", () => { cancelled = true; }))
            {
                dlg.Title = "Download";
                await Task.Run<bool>(() => DownloadServerTransactions_BG(serverViewModel)); // run in background
                if (cancelled) // user pressed cancel
                {
                    UserDialogs.Instance.Alert("Cancelled", "Download", null);
                    return;
                }
            }
        }

        bool DownloadServerTransactions_BG(B5_ServerTransactionPageViewModel serverViewModel)
        {
            // If the server transaction cannot be started, the download is skipped, and the
            // server's LastError, or a fixed message when it is empty, is logged and shown.
            if (!CPGlobals.CPServer.StartTransaction("DownloadTransactions"))
            {
                string errmsg = CPGlobals.CPServer.LastError;
                if (String.IsNullOrEmpty(errmsg))
                {
                    errmsg = "Error: Unknown error attempting to connect to server, unable to download.";
                }
                CpNetApi.cputilities.Log(errmsg);
                // The worker runs on the thread pool, so every alert and push is sent to the main
                // thread.
                Device.BeginInvokeOnMainThread(() => UserDialogs.Instance.Alert(errmsg, "Error!", null));
                _navigating = false;
                return false;
            }

            try
            {
                serverViewModel.DownloadTransactions();
            }
            catch (Exception ex)
            {
                CpNetApi.cputilities.Log("DownloadTransactions: Exception thrown: " + ex.Message);
                Device.BeginInvokeOnMainThread(() => UserDialogs.Instance.Alert("DownloadTransactions: " + ex.Message, "Error!", null));
                // The server transaction is stopped on the exception path too, before the worker
                // returns false.
                CPGlobals.CPServer.StopTransaction();
                _navigating = false;
                return false;
            }

            CPGlobals.CPServer.StopTransaction();

            bool succeeded = false;
            // A non-empty repository LastError counts as a failure even when no exception was
            // thrown; no page is pushed in that case.
            string result = CPGlobals.TransactionRepository.LastError;
            if (!String.IsNullOrEmpty(result))
            {
                Device.BeginInvokeOnMainThread(() => UserDialogs.Instance.Alert(result, "Error!", null));
            }
            else
            {
                IReadOnlyList<Page> stack;
                int count;
                stack = Navigation.NavigationStack;
                count = stack.Count;
                // The top of the navigation stack is checked so a second B5_ServerTransactionPage
                // is not pushed on top of one already showing.
                if (stack[count - 1].GetType() != typeof(B5_ServerTransactionPage))
                {
                    Device.BeginInvokeOnMainThread(() => Navigation.PushAsync(new B5_ServerTransactionPage(serverViewModel)));
                }
                succeeded = true;
            }
            _navigating = false;
            return succeeded;
        }

        async void UploadTransactions()
        {
            if (CPGlobals.CPServer.CanConnect() != ConnectionError.Connected)
            {
                string msg = CPGlobals.CPServer.LastError;
                if (!String.IsNullOrEmpty(msg))
                {
                    UserDialogs.Instance.Alert(msg, "Error!", null);
                }
                else
                {
                    msg = "Unknown error attempting to connect to the server.";
                    UserDialogs.Instance.Alert(msg, "Error!", null);
                }
                return;
            }

            bool result = false;
            try
            {
                // Unlike a download, the upload runs directly on the calling thread, with no
                // progress dialog and no _navigating guard.
                result = _viewmodel.UploadTransactions();
            }
            catch (Exception ex)
            {
                // result stays false, so the error alert below is shown.
                CpNetApi.cputilities.Log("Upload: Exception thrown: " + ex.Message);
                CPGlobals.CPServer.StopTransaction();
            }

            if (!result)
            {
                // The alert text comes from the repository's LastError and is shown even if that
                // text is empty.
                string msg = CPGlobals.TransactionRepository.LastError;
                UserDialogs.Instance.Alert(msg, "Error!", null);
            }
            else
            {
                UserDialogs.Instance.Alert("Upload Complete", "", null);
            }
        }
    }
}
