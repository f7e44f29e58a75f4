/*
 * Displays and edits the details for one track id through a view model bound as the page's binding
 * context. Message listening starts when the page appears and stops when it disappears. The back
 * paths either save notes first or skip saving. The server download checks the connection, shows a
 * loading dialog and runs the download on a worker thread between StartTransaction and
 * StopTransaction. On success it pushes a page showing the downloaded transactions. The
 * _navigating flag makes repeated taps on the navigation buttons do nothing while one is in
 * progress.
 */
using Xamarin.Forms;
using GalleDor;
using CpNetApi;

namespace GalleDor
{
    public partial class B4_DetailsPage : ContentPage
    {
        B4_DetailsPageViewModel _viewmodel;
        string _trackid;
        /// <summary>
        /// Set by GoServerTx and GoTransactions and cleared on every return path of
        /// DownloadServerTransactions and its worker, so a second tap is ignored until then.
        /// </summary>
        bool _navigating;

        public B4_DetailsPage(string trackid)
        {
            InitializeComponent();

            _trackid = trackid;

            _viewmodel = new B4_DetailsPageViewModel();

            this.BindingContext = _viewmodel;

            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (_viewmodel != null)
            {
                _viewmodel.CheckConnection();
                // Paired with StopListenForMessages in OnDisappearing, so listening restarts with
                // the stored track id each time the page comes back into view.
                _viewmodel.StartListenForMessages(_trackid);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (_viewmodel != null)
                _viewmodel.StopListenForMessages();            
        }


        public async void GoClear(object sender, System.EventArgs args)        
        {
            CPGlobals.Click();

			string msg = "Do you want to completely remove all transactions for this TrackId? It cannot be undone.";
            // Only a Yes answer clears the transactions; No leaves everything as it was.
            if (await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(new Acr.UserDialogs.ConfirmConfig().SetTitle("Just Checking").SetMessage(msg).UseYesNo()))
            {
                _viewmodel.ClearTransactions();
            }
        }

        void GoBack(object sender, System.EventArgs e)
        {
            CPGlobals.Click();

            // Sends the on-screen back button through the same save-then-pop logic as the hardware
            // back button.
            OnBackButtonPressed();
        }

        protected override bool OnBackButtonPressed()
        {
            // SaveNotes returns an error text, or an empty one on success. A non-empty text keeps
            // the user on the page, so a failed save does not leave the page.
            string errmsg = _viewmodel.SaveNotes();
            if (!string.IsNullOrEmpty(errmsg))
            {
                Acr.UserDialogs.UserDialogs.Instance.Alert(errmsg, "Error!");
                // Returning true in both branches marks the back press as handled, so the platform
                // never navigates by itself and popping happens only through the explicit
                // PopAsync.
                return true;
            }

            Navigation.PopAsync();

            return true;
        }

        /// <summary>
        /// Pops without calling SaveNotes. Any exception from the click sound or from hiding the
        /// keyboard is swallowed, so the pop still runs.
        /// </summary>
        void CancelBack(object sender, System.EventArgs e)
        {
            try
            {
                CPGlobals.Click();
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
            catch (System.Exception)
            {
            }

            Navigation.PopAsync();
        }

        public void GoServerTx(object sender, System.EventArgs e)
        {
            CPGlobals.Click();

            if (_navigating)
                return;

            _navigating = true;

			// DownloadServerTransactions is async void and returns at its first await; the flag
			// stays set until DownloadServerTransactions_BG is done, or the server cannot be reached.
			DownloadServerTransactions();
        }

		public void GoTransactions(object sender, System.EventArgs e)
		{
            CPGlobals.Click();

            if (_navigating)
                return;

            _navigating = true;

			var navigationStack = this.Navigation.NavigationStack;
			// The last entry of NavigationStack is the page on top. The push is skipped when a
			// transaction list is already showing, so repeated taps cannot stack duplicates.
			var lastPage = navigationStack[navigationStack.Count - 1];

			if (lastPage.GetType() != typeof(B4_TransactionListPage))
				Navigation.PushAsync(new B4_TransactionListPage(_viewmodel.TrackId));
			
			// PushAsync is not awaited, so the flag is cleared as soon as the push has been
			// started.
			_navigating = false;
		}

        async void DownloadServerTransactions()
        {
            // Any status other than Connected is treated as a failure to connect.
            if (CPGlobals.CPServer.CanConnect() != ConnectionError.Connected)
            {

                string errmsg = CPGlobals.CPServer.LastError;
                if (!string.IsNullOrEmpty(errmsg))
                    Acr.UserDialogs.UserDialogs.Instance.Alert(errmsg, "Error!");
                else
                {
                    errmsg = "Unknown error attempting to connect to the server.";
                    Acr.UserDialogs.UserDialogs.Instance.Alert(errmsg, "Error!");
                }
                _navigating = false;
                return;
            }

            // Built from the view model's FromTrackId, not from the _trackid passed to this page.
            B5_ServerTransactionPageViewModel serverViewModel =
                new B5_ServerTransactionPageViewModel(_viewmodel.FromTrackId);

            bool cancelled = false;
            // The cancel callback only sets a local flag. After the worker returns, the flag
            // decides whether a Cancelled alert is shown.
            using (var dlg = Acr.UserDialogs.UserDialogs.Instance.Loading("Downloading...", () => cancelled = true))
            {
                dlg.Title = "Download";
                // The download runs on a worker thread. Every dialog or navigation from
                // DownloadServerTransactions_BG is therefore posted back with BeginInvokeOnMainThread.
                await System.Threading.Tasks.Task.Run<bool>(() => DownloadServerTransactions_BG(serverViewModel));
                if (cancelled == true)
                {
                    Acr.UserDialogs.UserDialogs.Instance.Alert("Cancelled", "Download");
                }
            }
        }

        bool DownloadServerTransactions_BG(B5_ServerTransactionPageViewModel serverViewModel)
        {

            // If StartTransaction fails, the method returns without calling StopTransaction. Once
            // it succeeds, StopTransaction runs on both the exception path and the normal path.
            if (!CPGlobals.CPServer.StartTransaction("DownloadTransactions"))
            {
                string errmsg = CPGlobals.CPServer.LastError;
                if (errmsg.Length == 0)
                    errmsg = "Error: Unknown error attempting to connect to server, unable to download.";

                cputilities.Log(errmsg);

                Device.BeginInvokeOnMainThread(
                    () => Acr.UserDialogs.UserDialogs.Instance.Alert(errmsg, "Error!"));

                _navigating = false;
                return false;
            }
            try
            {
                serverViewModel.DownloadTransactions();
            }
            catch (System.Exception e)
            {
                cputilities.Log("DownloadTransactions: Exception thrown: " + e.Message);
                Device.BeginInvokeOnMainThread(
                    () => Acr.UserDialogs.UserDialogs.Instance.Alert("DownloadTransactions: " + e.Message, "Error!"));

                CPGlobals.CPServer.StopTransaction();
                _navigating = false;
                return false;
            }
            CPGlobals.CPServer.StopTransaction();


            bool succeeded = false;

            // Success is judged by the repository's LastError being empty after the download, not
            // by anything DownloadTransactions returns.
            string result = CPGlobals.TransactionRepository.LastError;
            if (!string.IsNullOrEmpty(result))
            { 
                Device.BeginInvokeOnMainThread(
                    () => Acr.UserDialogs.UserDialogs.Instance.Alert(result, "Error!"));
            }
            else
            {
                var navigationStack = this.Navigation.NavigationStack;
                var lastPage = navigationStack[navigationStack.Count - 1];

                // The same top-of-stack check as in GoTransactions prevents pushing a second
                // server transaction page.
                if (lastPage.GetType() != typeof(B5_ServerTransactionPage))
                    Device.BeginInvokeOnMainThread(
                        () => Navigation.PushAsync(new B5_ServerTransactionPage(serverViewModel)));
                succeeded = true;
            }
            _navigating = false;

            return succeeded;
        }

	}
}
