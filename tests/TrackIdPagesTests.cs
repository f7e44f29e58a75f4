/*
 * Tests that drive the track id pages through the test host. Each test saves local transactions,
 * pushes pages onto the top navigation stack, presses buttons by their text and checks each list's
 * row count against the local transaction store and the server's ivtrxd table. The constructor
 * resets shared state first: it points the settings at the test server, deletes every local
 * transaction, presses Download on the top page and clears recorded alerts.
 */
using System;
using System.Linq;
using GalleDor.Host;
using GalleDor.InventoryLib;
using Xamarin.Forms;
using Xunit;

namespace GalleDor.Tests
{
    // A track id's details and transactions, the server's history, all pending transactions and
    // the debug pages.
    public class TrackIdPagesTests
    {
        /// <summary>
        /// Shared test dialogs: Answer is the reply given to a confirmation, and Alerts records the
        /// text of each alert shown.
        /// </summary>
        readonly TestDialogs _dialogs;

        public TrackIdPagesTests()
        {
            _dialogs = TestSetup.Globals();
            CpServerFixture.PointSettingsAtServer();
            // Every test starts with an empty local transaction table, so list counts below only
            // include transactions the test saved itself.
            Repository.TransactionDB.DeleteAllTransactions();
            TestSetup.Press(TestSetup.Top(), "Download");
            // Download may raise its own alert, so clearing here leaves Alerts holding only what
            // the test triggers.
            _dialogs.Alerts.Clear();
        }

        /// <summary>
        /// Saves a Loss of qty against the downloaded record for trackid and returns it, so a test
        /// can later delete that exact transaction.
        /// </summary>
        static Transaction Loss(string trackid, double qty)
        {
            var loss = new Transaction(Repository.Prdtl2DB.FindDownloadPrdtl2(trackid), "Loss") { Qty = qty };
            Repository.TransactionDB.SaveTransaction(loss);
            return loss;
        }

        static Page Push(Page page)
        {
            // Navigation is run through HostPlatform.Run, the same way every other UI change in
            // these tests is made.
            HostPlatform.Run(() => TestSetup.Top().Navigation.PushAsync(page));
            return page;
        }

        static int Count(Page page)
        {
            // Works for any page whose ListView is named itemList. ItemsSource is a non-generic
            // IEnumerable, hence the Cast before Count.
            return page.FindByName<ListView>("itemList").ItemsSource.Cast<object>().Count();
        }

        [Fact]
        public void NotesTypedOnTheDetailsAreKeptOnBackAndUploaded()
        {
            Page details = Push(new B4_DetailsPage("T25-0010"));
            HostPlatform.Run(() => details.Descendants().OfType<MyEditorField>().First().Text = "Needs spacing");
            // Pressing Back is the step expected to store the typed notes in NotesDB.
            TestSetup.Press(details, "Back");

            Assert.Equal("Needs spacing", Repository.NotesDB.FindNotes("T25-0010").Notes);
            // A fresh details page must load the stored notes rather than start empty.
            details = Push(new B4_DetailsPage("T25-0010"));
            Assert.Equal("Needs spacing", details.Descendants().OfType<MyEditorField>().First().Text);
            Assert.True(Repository.TransactionDB.UploadAllTransactions(), Repository.TransactionDB.LastError);
            var sent = CPGlobals.CPServer.Query("SELECT `trackid`,`notes` FROM `ivtrxd`").FieldValues.Rows.Cast<System.Data.DataRow>();
            // Last is used because the server table can hold more than one row for this track id.
            Assert.Equal("Needs spacing", sent.Last(r => (string)r["trackid"] == "T25-0010")["notes"]);
        }

        [Fact]
        public void ClearOnTheDetailsRemovesTheTrackIdsTransactions()
        {
            Loss("T25-0005", 3);
            Loss("T25-0008", 2);
            Page details = Push(new B4_DetailsPage("T25-0005"));
            TestSetup.Press(details, "Clear");
            // Clear on T25-0005 removes only its own transaction, so T25-0008's loss is the single
            // one left.
            Assert.Equal("T25-0008", Repository.TransactionDB.GetAllTransactions().Single().FromTrackid);
            // With no transactions left, the details page turns its Transactions button off.
            Assert.False(((B4_DetailsPageViewModel)details.BindingContext).IsTransactionsEnabled);
        }

        [Fact]
        public void ATrackIdsTransactionsAreClearedOrUploadedAndReadBack()
        {
            Loss("T25-0006", 4);
            Loss("T25-0006", 1);
            Loss("T25-0007", 2);
            Page details = Push(new B4_DetailsPage("T25-0006"));
            TestSetup.Press(details, "Transactions");
            var list = Assert.IsType<B4_TransactionListPage>(TestSetup.Top());
            // Two of the three losses belong to T25-0006, so its list shows 2.
            Assert.Equal(2, Count(list));

            // Declining the confirmation must leave both transactions in place.
            _dialogs.Answer = false;
            TestSetup.Press(list, "Clear");
            Assert.Equal(2, Count(list));

            TestSetup.Press(list, "Upload");
            Assert.Equal(new[] { "Upload Complete" }, _dialogs.Alerts);
            Assert.Equal(0, Count(list));
            // Upload sends only this track id's two losses, so T25-0007's loss is still stored
            // locally.
            Assert.Single(Repository.TransactionDB.GetAllTransactions());

            TestSetup.Press(list, "Server Tx");
            var server = Assert.IsType<B5_ServerTransactionPage>(TestSetup.Top());
            var rows = server.FindByName<ListView>("itemList").ItemsSource.Cast<TransactionFromServer>();
            // The server history keeps the uploaded losses in save order: 4, then 1.
            Assert.Equal(new double[] { 4, 1 }, rows.Where(r => r.TransType == "Loss").TakeLast(2).Select(r => r.Qty));
            TestSetup.Press(server, "Back");
            // Back from the server page returns to the same list instance, not a new one.
            Assert.Same(list, TestSetup.Top());

            Loss("T25-0006", 3);
            // The list is refreshed by the disappearing/appearing pair, which is how it picks up
            // the loss saved behind it.
            HostPlatform.Run(() => { list.SendDisappearing(); list.SendAppearing(); });
            _dialogs.Answer = true;
            TestSetup.Press(list, "Clear");
            Assert.Equal(0, Count(list));
            Assert.Single(Repository.TransactionDB.GetAllTransactions());
        }

        [Fact]
        public void AListSeenTwiceStillFollowsDeletes()
        {
            Transaction kept = Loss("T25-0006", 4);
            Page list = Push(new B4_TransactionListPage("T25-0006"));
            // A transaction kept after the list was filled is deleted without harm.
            Repository.TransactionDB.DeleteTransaction(Loss("T25-0006", 1));
            // The list still shows only the loss that existed when it was filled.
            Assert.Equal(1, Count(list));
            // Opening details and going Back makes the list appear a second time.
            Push(new B4_DetailsPage("T25-0006"));
            TestSetup.Press(TestSetup.Top(), "Back");
            Assert.Same(list, TestSetup.Top());
            TestSetup.Press(list, "Back");

            // Deleting the first transaction after the list has appeared twice must still succeed
            // and leave the store empty.
            Repository.TransactionDB.DeleteTransaction(kept);
            Assert.Empty(Repository.TransactionDB.GetAllTransactions());
        }

        [Fact]
        public void AServerHistoryThatCannotBeReadIsAFailure()
        {
            CpServerFixture.PointSettingsAtServer("wrong");
            // A history read that fails must come back as false from DownloadTransactions.
            Assert.False(new B5_ServerTransactionPageViewModel("T25-0006").DownloadTransactions());
        }

        [Fact]
        public void AllPendingTransactionsAreDeletedClearedAndUploaded()
        {
            Transaction first = Loss("T25-0009", 5);
            Loss("T25-0011", 1);
            Loss("T25-0012", 2);
            TestSetup.Press(TestSetup.Top(), "Transactions");
            // The top page's Transactions button opens the list of every pending transaction, one
            // per saved loss here.
            var all = Assert.IsType<B2_AllTransactionsListPage>(TestSetup.Top());
            Assert.Equal(3, Count(all));

            // The cell is built off-screen and bound directly to the first transaction.
            var cell = new B2_TransactionCell { BindingContext = first };
            // A reused cell shows only its new transaction.
            int shown = ((Grid)cell.View).Children.Count;
            cell.BindingContext = null;
            cell.BindingContext = first;
            Assert.Equal(shown, ((Grid)cell.View).Children.Count);
            // Delete in the cell's context menu removes the transaction from the store, and the
            // open list drops to 2.
            HostPlatform.Run(() => ((IMenuItemController)cell.ContextActions.Single(m => m.Text == "Delete")).Activate());
            Assert.Equal(2, Count(all));

            TestSetup.Press(all, "Upload");
            Assert.Equal(new[] { "Upload Complete" }, _dialogs.Alerts);
            Assert.Equal(0, Count(all));
            // After the upload, the last server row for T25-0012 reads back with its track id.
            Assert.Equal("T25-0012", Repository.TransactionDB.DownloadTransactions("T25-0012").Last().Trackid);

            Loss("T25-0009", 1);
            TestSetup.Press(all, "Back");
            TestSetup.Press(TestSetup.Top(), "Transactions");
            all = Assert.IsType<B2_AllTransactionsListPage>(TestSetup.Top());
            // A loss saved after the upload only shows once the list is reopened.
            Assert.Equal(1, Count(all));
            TestSetup.Press(all, "Clear");
            Assert.Equal(0, Count(all));
            Assert.Empty(Repository.TransactionDB.GetAllTransactions());
        }

        [Fact]
        public void TheDebugPagesOpenAndListTheirTables()
        {
            Loss("T25-0001", 1);
            Page debug = Push(new DebugTransactionPage());
            Assert.Equal(1, Count(debug));
            // A transaction kept after the page was filled is deleted without harm.
            Repository.TransactionDB.DeleteTransaction(Loss("T25-0002", 1));
            Assert.Equal(1, Count(debug));
            // Each debug page must list exactly as many rows as its table holds.
            Assert.Equal(Repository.Prdtl2DB.GetAllPrdtl2s().Count, Count(Push(new DebugPrdtl2Page())));
            Assert.Equal(Repository.ProductDB.GetAllProducts().Count, Count(Push(new DebugProductsPage())));
            TestSetup.Press(TestSetup.Top(), "Back");
            // Back from the products page returns to the Prdtl2 page beneath it.
            Assert.IsType<DebugPrdtl2Page>(TestSetup.Top());
        }
    }
}
