/*
 * Drives the track-id list of one location and the transaction pages opened from it, then checks
 * the pending transactions and the quantities the list shows. The constructor deletes all
 * transactions, downloads, opens the second location (Greenhouse 1) and clears the alerts, so each
 * test starts from the downloaded quantities. Open selects a row by its track id and presses a
 * button; Pending fetches the single transaction of a line.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GalleDor.Host;
using GalleDor.InventoryLib;
using Xamarin.Forms;
using Xunit;

namespace GalleDor.Tests
{
    // The track-id list of a location and the Loss, Adjustment, Move and New pages it opens.
    public class EntryTests
    {
        readonly TestDialogs _dialogs;
        readonly B2_TrackIdListPage _list;

        public EntryTests()
        {
            _dialogs = TestSetup.Globals();
            CpServerFixture.PointSettingsAtServer();
            Repository.TransactionDB.DeleteAllTransactions();
            TestSetup.Press(TestSetup.Top(), "Download");
            TestSetup.TapRow(TestSetup.Top(), 1);
            _list = (B2_TrackIdListPage)TestSetup.Top();
            // Clearing drops the download's own alert, so tests that count alerts see only their
            // own.
            _dialogs.Alerts.Clear();
        }

        Prdtl2Bundle[] Rows()
        {
            return _list.FindByName<ListView>("itemList").ItemsSource.Cast<Prdtl2Bundle>().ToArray();
        }

        Page Open(string trackid, string button)
        {
            TestSetup.TapRow(_list, Rows().ToList().FindIndex(b => b.TrackId == trackid));
            TestSetup.Press(_list, button);
            return TestSetup.Top();
        }

        static Transaction Pending(string trackid)
        {
            // Single fails the test unless exactly one transaction is pending for the line.
            return Repository.TransactionDB.GetTransactionsForPrdtl2(Repository.Prdtl2DB.FindPrdtl2(trackid).Id).Single();
        }

        [Fact]
        public void ALossShowsTheNetQuantityBold()
        {
            Page loss = Open("T25-0001", "Loss");
            Assert.IsType<B3_LossPage>(loss);
            TestSetup.Type(loss, "Quantity lost", "5");
            TestSetup.Press(loss, "Back");

            Assert.Same(_list, TestSetup.Top());
            Prdtl2Bundle row = Rows().Single(b => b.TrackId == "T25-0001");
            // The cell is built on the row alone to check its template: the net 235, that is 240
            // less the 5 lost, is bold, and the earlier 240 stays in PrevQtyStr.
            var cell = new B2_TrackIdCell { BindingContext = row };
            Label qty = cell.View.Descendants().OfType<Label>().Single(l => l.Text == "235");
            Assert.Equal(FontAttributes.Bold, qty.FontAttributes);
            Assert.Equal("240", row.PrevQtyStr);
        }

        [Fact]
        public void AnAdjustmentKeepsTheChosenValues()
        {
            Page adj = Open("T25-0002", "Adj");
            Assert.IsType<B3_AdjustmentPage>(adj);
            TestSetup.Type(adj, "Adjust by (+/-)", "-4");
            TestSetup.Choose(adj, "ReasonLabel", "D");
            Assert.Same(adj, TestSetup.Top());
            TestSetup.Press(adj, "Back");

            Transaction tx = Pending("T25-0002");
            Assert.Equal("Adj", tx.TransType);
            Assert.Equal(-4, tx.DeltaQty);
            Assert.Equal("D", tx.Reason);
            // The adjustment stays at the line's own location GH1, and the net 116 is four below
            // the line's quantity before.
            Assert.Equal("GH1", tx.ToSourceStr);
            Assert.Equal("116", Rows().Single(b => b.TrackId == "T25-0002").NetQtyStr);
        }

        [Fact]
        public void AMoveGoesToTheChosenLocation()
        {
            Page move = Open("T25-0004", "Move");
            Assert.IsType<B3_MovePage>(move);
            TestSetup.Type(move, "Quantity moved", "10");
            TestSetup.Choose(move, "LocationLabel", "GH2");
            TestSetup.Press(move, "Back");

            Transaction tx = Pending("T25-0004");
            Assert.Equal("Move", tx.TransType);
            Assert.Equal(10, tx.DeltaQty);
            // The moved 10 leave this line, shown as 290, and the target line is at Greenhouse 2.
            Assert.Equal("Greenhouse 2", tx.ToPrdtl2.SourceName);
            Assert.Equal("290", Rows().Single(b => b.TrackId == "T25-0004").NetQtyStr);
        }

        [Fact]
        public void AMoveWithoutLocationStaysWithTheError()
        {
            Page move = Open("T25-0004", "Move");
            TestSetup.Type(move, "Quantity moved", "3");
            TestSetup.Press(move, "Back");

            // Without a location Back is refused: the page stays on top, a single alert asks for
            // one, and nothing is saved.
            Assert.Same(move, TestSetup.Top());
            Assert.Equal(new[] { "Choose a location." }, _dialogs.Alerts);
            Assert.Empty(Repository.TransactionDB.GetAllTransactions());
        }

        [Fact]
        public void ALockedTrackIdOffersNoTransaction()
        {
            TestSetup.TapRow(_list, Rows().ToList().FindIndex(b => b.TrackId == "T25-0003"));
            // A line locked by an order hides the transaction buttons and names the order instead.
            Assert.False(_list.FindByName<Grid>("TransactionGrid").IsVisible);
            Assert.Equal("Trackid locked by order #SO-10452", _list.FindByName<Label>("LockedLabel").Text);
        }

        [Fact]
        public void ANewRecordIsListedAndOpensAgain()
        {
            TestSetup.TapRow(_list, 0);
            TestSetup.Press(_list, "New");
            var page = Assert.IsType<B3_NewPage>(TestSetup.Top());
            var viewmodel = (B3__NewInventoryViewModel)page.BindingContext;
            // The new page's view model already holds a track id before anything is chosen.
            string trackid = viewmodel.TrackId;
            TestSetup.Choose(page, "PlantLabel", "P300");
            // Once plant P300 is chosen the product chooser lists only its two products; they are
            // sorted because the chooser's order isn't asserted.
            var products = TestSetup.Choose(page, "ProductLabel").FilteredList.Select(p => p.Code).ToList();
            Assert.Equal(new[] { "P300-1G-A", "P300-72-A" }, products.OrderBy(p => p));
            TestSetup.Choose(page, "PntLabel", "CT");
            TestSetup.Type(page, "Quantity", "25");
            TestSetup.Press(page, "Back");

            Assert.Same(_list, TestSetup.Top());
            // The list was read again, and the row selected before is no longer selected.
            Assert.Null(((B2_TrackIdListPageViewModel)_list.BindingContext).SelectedItem);
            Prdtl2Bundle row = Rows().Single(b => b.TrackId == trackid);
            Assert.Equal("25", row.NetQtyStr);
            Assert.Equal("New", Pending(trackid).TransType);

            // Pressing Adj on a record made here opens the New page again for the same track id,
            // not an adjustment page.
            Page again = Open(trackid, "Adj");
            Assert.Equal(trackid, ((B3__NewInventoryViewModel)Assert.IsType<B3_NewPage>(again).BindingContext).TrackId);
            TestSetup.Press(again, "Back");

            // An upload in the background removes the uploaded record; the list changes on the
            // main thread only.
            var threads = new List<Thread>();
            ((B2_TrackIdListPageViewModel)_list.BindingContext).Prdtl2List.CollectionChanged += (s, e) => threads.Add(Thread.CurrentThread);
            bool uploaded = false;
            // The upload runs on its own thread; Join waits for it, and UploadAllTransactions
            // returns true on success.
            var upload = new Thread(() => uploaded = Repository.TransactionDB.UploadAllTransactions());
            upload.Start();
            upload.Join();
            Assert.True(uploaded);
            // The empty Run gives the main thread a turn, so the removal the upload left for it
            // happens before the row is looked for; every list change recorded must then have run
            // on this thread.
            HostPlatform.Run(() => { });
            Assert.DoesNotContain(Rows(), b => b.TrackId == trackid);
            Assert.All(threads, t => Assert.Same(Thread.CurrentThread, t));
        }
    }
}
