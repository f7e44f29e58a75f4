/*
 * Exercises the local repositories directly, without pages or server: saving and finding records,
 * the product lookup of a transaction, and the Ivtrxd insert text built from a transaction. The
 * constructor empties the Prdtl2 and transaction tables before each test; the other tables keep
 * what earlier tests saved, so records are looked up by their own codes.
 */
using System;
using GalleDor.InventoryLib;
using Xunit;

namespace GalleDor.Tests
{
    public class DataTests
    {
        public DataTests()
        {
            TestSetup.Globals();
            Repository.Prdtl2DB.Clear();
            Repository.TransactionDB.Clear();
        }

        [Fact]
        public void RecordsAreSavedFoundAndCleared()
        {
            // Saving sets each record's Id, which the later records use as their links.
            var cat = new Category { ServerCategoryId = "C1", Description = "First" };
            Repository.CategoryDB.SaveElement(cat);
            var plant = new Plant { Pltno = "Q100", Pltnme = "Petunia" };
            Repository.PlantDB.SavePlant(plant);
            var line = new Prdtl2 { TrackId = "T1", RecordType = "Download", PlantId = plant.Id, CategoryId = cat.Id, Qty = 40 };
            Repository.Prdtl2DB.SavePrdtl2(line);

            Assert.Equal("First", Repository.CategoryDB.FindCategory("C1").Description);
            Assert.Equal("Petunia", Repository.PlantDB.FindPlant("Q100").Pltnme);
            // FindDownloadPrdtl2 also fills in the plant name and the category description from
            // the linked records.
            Prdtl2 found = Repository.Prdtl2DB.FindDownloadPrdtl2("T1");
            Assert.Equal(40, found.Qty);
            Assert.Equal("Petunia", found.Pltnme);
            Assert.Equal("First", found.CategoryDescr);

            Repository.CategoryDB.Clear();
            Repository.PlantDB.Clear();
            Repository.Prdtl2DB.Clear();
            // A category that isn't found comes back as a record with Id -2, while the plant and
            // line lookups give null.
            Assert.Equal(-2, Repository.CategoryDB.FindCategory("C1").Id);
            Assert.Null(Repository.PlantDB.FindPlant("Q100"));
            Assert.Null(Repository.Prdtl2DB.FindDownloadPrdtl2("T1"));
        }

        [Fact]
        public void NewTransactionSavedTwiceGivesTwoRows()
        {
            Repository.TransactionDB.SaveElement(new Transaction { TransType = "Loss" });
            Repository.TransactionDB.SaveElement(new Transaction { TransType = "Loss" });
            // Two separate new objects insert two rows; the count is exact because the constructor
            // emptied the table.
            Assert.Equal(2, Repository.TransactionDB.Count());
        }

        /// <summary>
        /// Builds one downloaded line at location GH1 for plant P7 and product BEG4 of size 4IN,
        /// with quantity 30 and plant date 2024-03-01, saving each record first so the line can
        /// hold their Ids.
        /// </summary>
        static Prdtl2 DownloadedLine()
        {
            var loc = new Location { Source = "GH1", Sourcem = "M", Sourced = "D", Title = "Greenhouse 1" };
            Repository.LocationDB.SaveElement(loc);
            var plant = new Plant { Pltno = "P7", Pltnme = "Begonia" };
            Repository.PlantDB.SavePlant(plant);
            var prod = new Product { ServerProductId = "BEG4", Pltno = "P7", PlantId = plant.Id, Size = "4IN" };
            Repository.ProductDB.SaveProduct(prod);
            var line = new Prdtl2
            {
                TrackId = "T77", RecordType = "Download", SourceId = loc.Id, PlantId = plant.Id,
                ProductId = prod.Id, Qty = 30, CancelQty = 30, PlantDate = new DateTime(2024, 3, 1)
            };
            Repository.Prdtl2DB.SavePrdtl2(line);
            return line;
        }

        [Fact]
        public void ChoosingAProductMovesThePlant()
        {
            Prdtl2 line = DownloadedLine();
            var other = new Plant { Pltno = "P8", Pltnme = "Coleus" };
            Repository.PlantDB.SavePlant(other);
            var tx = new Transaction { ToPlantId = other.Id };

            // Setting ToProductId takes the plant from the product, so the name becomes Begonia
            // although ToPlantId pointed at Coleus.
            tx.ToProductId = line.ProductId;
            Assert.Equal("Begonia", tx.ToPltnme);
            // A product whose plant is not held leaves no plant.
            var stray = new Product { ServerProductId = "X1", Pltno = "P9" };
            Repository.ProductDB.SaveProduct(stray);
            tx.ToProductId = stray.Id;
            Assert.Equal("", tx.ToPltnme);
        }

        [Fact]
        public void IvtrxdFormatsTheInsertOfALoss()
        {
            // A loss of 5 with 1 unsalable: the insert carries code LO, the quantities
            // '5','0','1', the product code and size, location code GH1, and the plant date
            // 2024-03-01 as '24/03/01'.
            var loss = new Transaction(DownloadedLine(), "Loss") { Qty = 5, ToUnsalable = 1 };
            string sql = new Ivtrxd(loss, "T77").FormatInsertString("B9");

            Assert.StartsWith("INSERT INTO `ivtrxd` (`trackid`,`date`,", sql);
            Assert.Contains("'T77'", sql);
            Assert.Contains(",'LO',", sql);
            Assert.Contains("`quantity`,`rsvprd`,`unsprd`", sql);
            Assert.Contains(",'5','0','1'", sql);
            Assert.Contains("`product`,`size`", sql);
            Assert.Contains("'BEG4','4IN'", sql);
            Assert.Contains("'GH1'", sql);
            Assert.Contains("'24/03/01'", sql);
        }

        [Fact]
        public void IvtrxdRefusesAMoveWithoutLocation()
        {
            var move = new Transaction(DownloadedLine(), "Move") { Qty = 3 };
            // A move needs a target location; without one the method returns an error text instead
            // of SQL.
            Assert.StartsWith("Error: Location is required", new Ivtrxd(move, "T77").FormatInsertString("B9"));
        }
    }
}
