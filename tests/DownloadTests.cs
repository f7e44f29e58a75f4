/*
 * Runs the Repository downloads against the server replacement, then checks what lands in the
 * local tables, how a failed step is reported, and the error text the connection keeps. The
 * constructor points the settings at that server with the right password, so a test that switches
 * to the wrong one affects only itself. The expected counts are those the server replacement
 * holds.
 */
using System.Linq;
using System.Threading;
using GalleDor.InventoryLib;
using Xunit;

namespace GalleDor.Tests
{
    public class DownloadTests
    {
        public DownloadTests()
        {
            TestSetup.Globals();
            CpServerFixture.PointSettingsAtServer();
        }

        [Fact]
        public void DownloadFillsEveryTableFromTheServer()
        {
            // DownloadAll_BG returns an empty string when every step succeeds.
            Assert.Equal("", Repository.DownloadAll_BG(new CancellationTokenSource()));

            Assert.Equal(5, Repository.ReasonDB.GetReasons().Count);
            Assert.Equal("On hold", Repository.CategoryDB.FindCategory("HLD").Description);
            Assert.Equal(2, Repository.ProductionTypeDB.GetProductionTypes().Count);
            Assert.Equal(4, Repository.PlantDB.Count());
            Assert.Equal(3, Repository.LocsegDB.GetAllLocsegs().Count());
            Assert.Equal(new[] { "Field North", "Greenhouse 1", "Greenhouse 2" },
                Repository.LocationDB.GetLocationList().PairList.Select(p => p.DisplayName).ToArray());

            Location gh1 = Repository.LocationDB.FindLocation("GH1");
            var lines = Repository.Prdtl2DB.GetPrdtl2sForLocation(gh1.Id);
            Assert.Equal(4, lines.Count);
            // T25-0003 is held by an order: 60 of its 180 are reserved and its category is On
            // hold.
            Prdtl2 locked = lines.Single(l => l.TrackId == "T25-0003");
            Assert.Equal(180, locked.Qty);
            Assert.Equal(60, locked.Reserved);
            Assert.Equal("SO-10452", locked.LockOrderno);
            Assert.Equal("On hold", locked.CategoryDescr);
            Assert.Equal("Bench 3, north end", Repository.NotesDB.FindNotes("T25-0001").Notes);
        }

        [Fact]
        public void DownloadStopsAtTheFirstErrorWithItsMessage()
        {
            Assert.Equal("", Repository.DownloadAll_BG(new CancellationTokenSource()));
            CpServerFixture.PointSettingsAtServer("wrong");
            string error = Repository.DownloadAll_BG(new CancellationTokenSource());
            // The error begins with the name of the failing step; with a refused login that is
            // DownloadReasons, and what was downloaded before is kept.
            Assert.StartsWith("DownloadReasons", error);
            Assert.Contains("Login failed", error);

            // What the earlier download brought stays.
            Assert.Equal(5, Repository.ReasonDB.GetReasons().Count);
            // A single step returns -1 when it fails and keeps the categories it had.
            Assert.Equal(-1, Repository.CategoryDB.DownloadCategories_BG());
            Assert.Equal("On hold", Repository.CategoryDB.FindCategory("HLD").Description);
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            CpServerFixture.PointSettingsAtServer("wrong");
            // CanConnect gives nonzero on failure and leaves the server's message in LastError;
            // PointSettingsAtServer resets the connection, so the right password connects again.
            Assert.NotEqual(0, CPGlobals.CPServer.CanConnect());
            Assert.Contains("Login failed: invalid user name or password.", CPGlobals.CPServer.LastError);

            CpServerFixture.PointSettingsAtServer();
            Assert.Equal(0, CPGlobals.CPServer.CanConnect());
        }

        [Fact]
        public void ProductsOfOnePlantArrive()
        {
            // A row without a product code is passed over.
            CPGlobals.CPServer.Sql("INSERT INTO `products` (`product`,`pltno`) VALUES ('','P300')");
            // The finally removes the empty-code row from the server, so later downloads don't
            // meet it.
            try
            {
                // Plants come first so P300 is found locally, and the products table is then
                // emptied so only this plant's products are counted.
                Repository.PlantDB.DownloadPlants_BG(new CancellationTokenSource());
                Repository.ProductDB.Clear();
                Plant plant = Repository.PlantDB.FindPlant("P300");

                Assert.Equal(0, Repository.ProductDB.DownloadProductsForPlant_BG(plant, new CancellationTokenSource()));

                var products = Repository.ProductDB.GetAllProducts();
                // Two products arrive for P300, the empty-code row being skipped; the full
                // download then gives all eight.
                Assert.Equal(2, products.Count);
                Assert.All(products, p => Assert.Equal("P300", p.Pltno));

                Assert.Equal(0, Repository.ProductDB.DownloadProducts_BG(new CancellationTokenSource()));
                Assert.Equal(8, Repository.ProductDB.GetAllProducts().Count);
            }
            finally
            {
                CPGlobals.CPServer.Sql("DELETE FROM `products` WHERE `product` = ''");
            }
        }

        [Fact]
        public void RejectedQueryComesBackAsLastError()
        {
            // A rejected query returns an empty result instead of throwing, with the server's
            // message in LastError.
            var result = CPGlobals.CPServer.Query("SELECT `x` FROM `nosuch`");
            Assert.Equal(0, result.RowCount);
            Assert.Contains("no such table: nosuch", CPGlobals.CPServer.LastError);
        }
    }
}
