/*
 * Drives the app's pages as a user would, through TestSetup's press, tap and type helpers, against
 * the server replacement that CpServerFixture starts. Each test's constructor starts the app,
 * installs TestDialogs to collect the alerts, and puts the settings back to that server with the
 * right password, so a test begins from those settings whatever the one before changed.
 */
using System.Linq;
using GalleDor.Host;
using GalleDor.InventoryLib;
using Xamarin.Forms;
using Xunit;

namespace GalleDor.Tests
{
    public class AppTests
    {
        readonly TestDialogs _dialogs;

        public AppTests()
        {
            _dialogs = TestSetup.Globals();
            CpServerFixture.PointSettingsAtServer();
        }

        /// <summary>
        /// Keeps only the page texts that begin with two spaces, the rows of its list, and trims
        /// them so they compare with plain names.
        /// </summary>
        static string[] Rows(Page page)
        {
            return HostPlatform.Texts(page).Where(t => t.StartsWith("  ")).Select(t => t.Trim()).ToArray();
        }

        [Fact]
        public void DownloadListsTheLocationsAndATapOpensOne()
        {
            Page main = TestSetup.Top();
            Assert.IsType<B1_SourceListPage>(main);

            TestSetup.Press(main, "Download");

            // A good download gives exactly one alert, and the three locations then appear as rows
            // in this order.
            Assert.Equal(new[] { "Download Complete" }, _dialogs.Alerts);
            Assert.Equal(new[] { "Field North", "Greenhouse 1", "Greenhouse 2" }, Rows(main));

            TestSetup.TapRow(main, 1);
            var list = Assert.IsType<B2_TrackIdListPage>(TestSetup.Top());
            Assert.Equal("Greenhouse 1", list.FindByName<Label>("location").Text);
            Assert.Equal(4, list.FindByName<ListView>("itemList").ItemsSource.Cast<Prdtl2Bundle>().Count());
        }

        [Fact]
        public void DownloadWithoutServerAlertsWhy()
        {
            // The server refuses the wrong password, so the download ends in a single alert that
            // names the login failure.
            CpServerFixture.PointSettingsAtServer("wrong");
            TestSetup.Press(TestSetup.Top(), "Download");
            Assert.Contains("Login failed", Assert.Single(_dialogs.Alerts));
        }

        static SettingsPage OpenSettings()
        {
            TestSetup.Press(TestSetup.Top(), "Settings");
            return Assert.IsType<SettingsPage>(TestSetup.Top());
        }

        [Fact]
        public void AnotherServerClearsTheLocalTables()
        {
            TestSetup.Press(TestSetup.Top(), "Download");
            SettingsPage settings = OpenSettings();

            TestSetup.Type(settings, "Server Address", "127.0.0.2");
            TestSetup.Press(settings, "OK");

            Assert.IsType<B1_SourceListPage>(TestSetup.Top());
            Assert.Empty(Rows(TestSetup.Top()));
            Assert.Empty(Repository.Prdtl2DB.GetAllPrdtl2s());
            Assert.Equal("127.0.0.2", CPGlobals.Settings.ServerAddress);
        }

        [Fact]
        public void CancelRestoresTheStoredSettings()
        {
            SettingsPage settings = OpenSettings();
            // Typing writes straight into CPGlobals.Settings, as the next assert shows, so Cancel
            // must put back the values stored before the page opened: "worker" and the fixture's
            // port.
            TestSetup.Type(settings, "User Name", "somebody");
            TestSetup.Type(settings, "Server Port", "7000");
            Assert.Equal("somebody", CPGlobals.Settings.Username);

            TestSetup.Press(settings, "Cancel");

            Assert.Equal("worker", CPGlobals.Settings.Username);
            Assert.Equal(CpServerFixture.Port, CPGlobals.Settings.ServerPort);
        }

        [Fact]
        public void AnEmptyPasswordIsInvalid()
        {
            SettingsPage settings = OpenSettings();
            var viewmodel = (SettingsPageViewModel)settings.BindingContext;
            Assert.True(viewmodel.AllValid);

            TestSetup.Type(settings, "Password", "");

            Assert.False(viewmodel.AllValid);
            Assert.Equal(Color.FromHex("#E07976"), TestSetup.EntryFor(settings, "Password").BackgroundColor);
        }

        [Fact]
        public void PortsBelow6000AndShortAddressesAreInvalid()
        {
            var viewmodel = new SettingsPageViewModel { ServerPort = 5999 };
            Assert.False(viewmodel.AllValid);
            viewmodel.ServerPort = 6000;
            viewmodel.ServerAddress = "10.1";
            Assert.False(viewmodel.AllValid);
            viewmodel.ServerAddress = "10.0.0.1";
            Assert.True(viewmodel.AllValid);
            // Cancel puts the stored settings back, as CancelRestoresTheStoredSettings shows for
            // the page, so the values set here don't reach later tests.
            viewmodel.Cancel();
        }
    
        [Fact]
        public void SleepDropsTheConnectionAndWakeBringsItBack()
        {
            var told = new System.Collections.Concurrent.ConcurrentQueue<bool>();
            MessagingCenter.Subscribe<CpNetApi.ConnectionMessage, bool>(this, "ConnectionChange", (m, up) => told.Enqueue(up));
            Assert.Equal(0, CPGlobals.CPServer.CanConnect());

            Application.Current.SendSleep();
            Application.Current.SendResume();
            // CanConnect above returns 0 on success and should post the first true; this waits up
            // to 500 × 10 ms, five seconds, for all three: up on connect, down on sleep, up on
            // resume.
            for (int i = 0; i < 500 && told.Count < 3; i++)
                System.Threading.Thread.Sleep(10);

            // Unsubscribing before the assert keeps this handler out of later tests even when the
            // assert fails.
            MessagingCenter.Unsubscribe<CpNetApi.ConnectionMessage, bool>(this, "ConnectionChange");
            Assert.Equal(new[] { true, false, true }, told);
        }
    }
}
