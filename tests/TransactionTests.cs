/*
 * Tests that save transactions locally, upload them to the test server and read them back through
 * the server history. The constructor points settings at the server, clears the local transaction
 * table and runs a full background download, which must return an empty error text before any
 * record is looked up. Uploaded picks the last server row of one transaction type for a track id,
 * so older rows for the same id do not interfere.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using GalleDor.InventoryLib;
using Xamarin.Forms;
using Xunit;

namespace GalleDor.Tests
{
    public class TransactionTests
    {
        public TransactionTests()
        {
            TestSetup.Globals();
            CpServerFixture.PointSettingsAtServer();
            Repository.TransactionDB.Clear();
            Assert.Equal("", Repository.DownloadAll_BG(new CancellationTokenSource()));
        }

        static TransactionFromServer Uploaded(string trackid, string type)
        {
            // Last rather than Single, because the server history may already hold earlier rows of
            // this type.
            return Repository.TransactionDB.DownloadTransactions(trackid).Last(t => t.TransType == type);
        }

        [Fact]
        public void LossAdjAndNewAreUploadedAndReadBack()
        {
            Prdtl2 lavender = Repository.Prdtl2DB.FindDownloadPrdtl2("T25-0005");
            // The reason is looked up by its code D, and the server row is later checked to carry
            // that same code.
            var loss = new Transaction(lavender, "Loss") { Qty = 5, ToReasonId = Repository.ReasonDB.FindReason("D").Id };
            Repository.TransactionDB.SaveTransaction(loss);
            var adj = new Transaction(lavender, "Adj") { AdjustedQty = -3 };
            Repository.TransactionDB.SaveTransaction(adj);
            // Each transaction reports the other pending changes to the same record: for the loss
            // that is the adjustment, -3.
            Assert.Equal(-3, Repository.TransactionDB.GetOtherChanges(loss));
            // For the adjustment it is the loss of 5, counted as a reduction, -5.
            Assert.Equal(-5, Repository.TransactionDB.GetOtherChanges(adj));

            var record = new Prdtl2
            {
                TrackId = "D-1", RecordType = "New", SourceId = lavender.SourceId, PlantId = lavender.PlantId,
                ProductId = lavender.ProductId, ProductionTypeId = lavender.ProductionTypeId, Qty = 12
            };
            // Passing the record along with the New transaction stores D-1 locally as a New
            // record.
            Repository.TransactionDB.SaveTransaction(new Transaction(record, "New") { Qty = 12 }, record);
            Assert.Equal("New", Repository.Prdtl2DB.FindPrdtl2("D-1").RecordType);

            Assert.True(Repository.TransactionDB.UploadAllTransactions(), Repository.TransactionDB.LastError);
            Assert.Equal(0, Repository.TransactionDB.Count());
            // A successful upload empties the transaction table and removes the local New record
            // it created.
            Assert.Null(Repository.Prdtl2DB.FindPrdtl2("D-1"));

            TransactionFromServer lost = Uploaded("T25-0005", "Loss");
            Assert.Equal(5, lost.Qty);
            Assert.Equal("D", lost.Reason.ReasonCode);
            Assert.Equal("Greenhouse 2", lost.FromSourceName);
            Assert.Equal(1440, lost.FromQty);
            Assert.Equal("worker", lost.CountedBy);
            Assert.Equal(-3, Uploaded("T25-0005", "Adj").Qty);
            TransactionFromServer added = Uploaded("D-1", "New");
            Assert.Equal(12, added.Qty);
            Assert.Equal("Greenhouse 2", added.ToSourceName);
            // The server stores the new record's product under the id shown in ProductStr.
            Assert.Equal(lavender.ProductStr, added.ToProduct.ServerProductId);
        }

        [Fact]
        public void AnErrorTextStopsTheUpload()
        {
            Prdtl2 boxwood = Repository.Prdtl2DB.FindDownloadPrdtl2("T25-0009");
            // A Move saved with only a quantity is rejected by the server.
            Repository.TransactionDB.SaveTransaction(new Transaction(boxwood, "Move") { Qty = 10 });

            Assert.False(Repository.TransactionDB.UploadAllTransactions());
            Assert.StartsWith("Error: Location is required. TrackId=T25-0009", Repository.TransactionDB.LastError);
            // The failed upload leaves the transaction pending, and LastError carries the server's
            // message with the track id.
            Assert.Equal(1, Repository.TransactionDB.Count());
        }

        [Fact]
        public void ChangedNotesTravelWithTheNextUpload()
        {
            Prdtl2 hosta = Repository.Prdtl2DB.FindPrdtl2("T25-0007");
            // The braces must reach the server unchanged.
            hosta.Notes = "Moved to bench {9}";
            // An empty return means the notes were saved, which also creates one notes-only
            // transaction for the record.
            Assert.Equal("", Repository.Prdtl2DB.SaveNotes(hosta));
            Transaction notes = Repository.TransactionDB.GetTransactionsForPrdtl2(hosta.Id).Single();
            Assert.True(notes.IsNotesOnly);

            Assert.True(Repository.TransactionDB.UploadAllTransactions(), Repository.TransactionDB.LastError);

            DataTable rows = CPGlobals.CPServer.Query("SELECT `trackid`,`notes`,`notes1` FROM `ivtrxd`").FieldValues;
            DataRow sent = rows.Rows.Cast<DataRow>().Last(r => (string)r["trackid"] == "T25-0007");
            Assert.Equal("Moved to bench {9}", sent["notes"]);
            Assert.Equal("", sent["notes1"]);
            // After the upload the notes no longer count as changed.
            Assert.False(Repository.NotesDB.FindNotes("T25-0007").NotesChanged);
        }

        [Fact]
        public void DeletingATransactionTellsItsId()
        {
            Prdtl2 heuchera = Repository.Prdtl2DB.FindDownloadPrdtl2("T25-0004");
            var loss = new Transaction(heuchera, "Loss") { Qty = 2 };
            Repository.TransactionDB.SaveTransaction(loss);
            var told = new List<int>();
            // The Delete message carries the id of the deleted transaction.
            MessagingCenter.Subscribe<TransactionMessage>(this, TxMessageType.Delete.Value, m => told.Add(m.TransactionId));

            Repository.TransactionDB.DeleteTransaction(loss);

            // Unsubscribing keeps later tests from adding to this list.
            MessagingCenter.Unsubscribe<TransactionMessage>(this, TxMessageType.Delete.Value);
            Assert.Equal(new[] { loss.Id }, told);
            Assert.Equal(0, Repository.TransactionDB.Count());
        }
    }
}
