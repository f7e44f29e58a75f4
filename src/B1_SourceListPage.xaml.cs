/*
 * Lists the stored locations sorted by title and opens the tapped one's track-id list. The
 * transactions and settings pages open the same way, each through Open, so a repeated tap pushes
 * only one page. The download first checks the server connection. It then runs the repository
 * download on a worker thread under a cancellable loading dialog, reloads the list and reports the
 * result.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Acr.UserDialogs;
using GalleDor.InventoryLib;

namespace GalleDor
{
    /// <summary>
    /// The main page: the locations, each opening its track-id list, and the download from the
    /// server.
    /// </summary>
    public partial class B1_SourceListPage : ContentPage
    {
        public B1_SourceListPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs every time this page comes back into view, so locations added by a download or
            // on another page show without a restart.
            LoadLocations();
        }

        void LoadLocations()
        {
            itemList.ItemsSource = Repository.LocationDB.GetAllLocations().OrderBy(x => x.Title).ToList();
        }

        // Pushes the page unless one of its kind is already on top, so a double tap opens one.
        void Open(Page page)
        {
            var stack = Navigation.NavigationStack;
            if (stack[stack.Count - 1].GetType() != page.GetType())
            {
                Navigation.PushAsync(page);
            }
        }

        void ListItemTapped(object sender, ItemTappedEventArgs e)
        {
            CPGlobals.Click();
            if (e.Item != null)
            {
                Open(new B2_TrackIdListPage((Location)e.Item));
            }
        }

        async void GoDownload(object sender, EventArgs e)
        {
            CPGlobals.Click();
            if (CPGlobals.CPServer.CanConnect() != ConnectionError.Connected)
            {
                UserDialogs.Instance.Alert(CPGlobals.CPServer.LastError, "Error!");
                return;
            }
            string error;
            CancellationTokenSource cancelTokenSrc = new CancellationTokenSource();
            // Tapping cancel in the loading dialog calls Cancel on the same source that
            // DownloadAll_BG receives. Disposing the dialog at the end of the using block closes
            // it.
            using (UserDialogs.Instance.Loading("Downloading", cancelTokenSrc.Cancel))
            {
                error = await Task.Run(() => Repository.DownloadAll_BG(cancelTokenSrc));
            }
            LoadLocations();
            // A cancel outranks an error: a cancelled download reports Cancelled even when it also
            // returned error text.
            if (cancelTokenSrc.IsCancellationRequested)
            {
                UserDialogs.Instance.Alert("Cancelled", "Download");
            }
            else if (error.Length > 0)
            {
                UserDialogs.Instance.Alert(error, "Error!");
            }
            else
            {
                UserDialogs.Instance.Alert("Download Complete", "");
            }
        }

        void GoTransactions(object sender, EventArgs e)
        {
            CPGlobals.Click();
            Open(new B2_AllTransactionsListPage());
        }

        void GoSettings(object sender, EventArgs e)
        {
            CPGlobals.Click();
            Open(new SettingsPage());
        }
    }
}
