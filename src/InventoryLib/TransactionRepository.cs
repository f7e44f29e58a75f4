using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using CpNetApi;

namespace GalleDor.InventoryLib
{
    /// <summary>
    /// Wraps Transactions.db3; reads and deletes share the one locker with the other methods.
    /// A transaction changes no stored record: a record's stock is its Qty plus the net change of
    /// the transactions whose from record it is. A New transaction owns the New record it made.
    /// </summary>
    public class TransactionRepository : BaseDatabase
    {
        /// <summary>
        /// Creates the database connection and makes sure tables
        /// Transactions exists.  Note that it will be created only
        /// The first time this method is called.
        /// </summary>
        public TransactionRepository() : base(Path.Combine(Repository.DBLocation, "Transactions.db3"))
        {
            CreateTable<Transaction>();
        }

        public void Clear()
        {
            lock (locker)
            {
                DeleteAll<Transaction>();
                // Reset the auto-increment value to 1.
                Execute("update sqlite_sequence set seq = 0 where name = 'Transaction';");
            }
        }

        /// <summary>
        /// Deletes only the transactions whose FromPrdtl2Id equals id, one row at a time.
        /// </summary>
        public void Clear(int id)
        {
            lock (locker)
            {
                // Matches are copied to a list first so the table is not enumerated while rows are
                // being deleted.
                var items = Table<Transaction>().Where(i => i.FromPrdtl2Id == id).ToList();
                foreach (var i in items)
                {
                    DeleteElement<Transaction>(i.Id);
                }
                // Numbering is reset only when the table ends up empty; with rows left, a reset
                // could hand out ids already in use.
                if (Count<Transaction>() == 0)
                {
                    // Reset the auto-increment value to 1.
                    Execute("update sqlite_sequence set seq = 0 where name = 'Transaction';");
                }
            }
        }

        /// <summary>
        /// Counts without taking the locker, and any failure is reported as 0, so 0 can mean either
        /// empty or unreadable.
        /// </summary>
        public int Count()
        {
            int result = 0;
            try
            {
                result = Count<Transaction>();
            }
            catch (Exception)
            {

            }
            return result;
        }


        /// <summary>
        /// Returns a list of all transactions in the database.
        /// Remember that the returned list is a copy, and changes made to the items
        /// in the list will NOT automatically update the corresponding items in the
        /// database.
        /// </summary>
        public IEnumerable<Transaction> GetAllTransactions()
        {
            lock (locker)
            {
                return (from i in Table<Transaction>() select i).ToList();
            }
        }
        /// <summary>
        /// With txtype null or empty every transaction for the id is returned; otherwise the type
        /// must match exactly.
        /// </summary>
        public List<Transaction> GetTransactionsForPrdtl2(int id, string txtype = null)
        {
            lock (locker)
            {
                var result = default(List<Transaction>);
                if (string.IsNullOrEmpty(txtype))
                {
                    result = Table<Transaction>().Where(i => i.FromPrdtl2Id == id || i.ToPrdtl2Id == id).ToList();
                }
                else
                {
                    result = Table<Transaction>().Where(i => (i.FromPrdtl2Id == id || i.ToPrdtl2Id == id) && i.TransType == txtype).ToList();
                }
                return result;
            }
        }

        /// <summary>
        /// Returns the transaction in the database with a specific ID.
        /// </summary>
        public Transaction GetTransaction(int id)
        {
            lock (locker)
            {
                return Table<Transaction>().FirstOrDefault(y => y.Id == id);
            }
        }
    
        /// <summary>The transactions of the records of a trackid.</summary>
        public List<Transaction> GetTransactionsForPrdtl2(string trackid, string txtype = null)
        {
            return GetAllTransactions().Where(t => (t.FromTrackid == trackid || t.ToTrackid == trackid) &&
                (string.IsNullOrEmpty(txtype) || t.TransType == txtype)).ToList();
        }

        /// <summary>
        /// The transaction whose record of this type ("From" for its source, "Download", "To" or
        /// "New") has the trackid, or null.
        /// </summary>
        public Transaction FindMatchingTransaction(string recordType, string trackid)
        {
            foreach (Transaction t in GetAllTransactions())
            {
                Prdtl2 record = (recordType == "From" || recordType == "Download") ? t.FromPrdtl2 : t.ToPrdtl2;
                if (record != null && record.TrackId == trackid && (recordType == "From" || record.RecordType == recordType))
                {
                    return t;
                }
            }
            return null;
        }

        /// <summary>How the transaction changes its from record's stock.</summary>
        private static double NetChange(Transaction t)
        {
            return (t.TransType == "Loss" || t.TransType == "Move") ? -t.DeltaQty : t.DeltaQty;
        }

        /// <summary>The net change of a record's stock by its transactions, leaving one out.</summary>
        public double GetNetChange(int prdtl2id, int exceptid = -1)
        {
            lock (locker)
            {
                return Table<Transaction>().Where(i => i.FromPrdtl2Id == prdtl2id && i.Id != exceptid).ToList().Sum(NetChange);
            }
        }

        /// <summary>The net change of the other transactions on the same from record.</summary>
        public double GetOtherChanges(Transaction tx)
        {
            if (tx.FromPrdtl2Id < 0)
            {
                return 0;
            }
            return GetNetChange(tx.FromPrdtl2Id, tx.Id);
        }

        /// <summary>
        /// Stores a transaction; for New, its New record first. The track-id list of the record
        /// it changes is told.
        /// </summary>
        public void SaveTransaction(Transaction tx, Prdtl2 newrecord = null)
        {
            if (newrecord != null)
            {
                Repository.Prdtl2DB.SavePrdtl2(newrecord);
                tx.ToPrdtl2Id = newrecord.Id;
            }
            SaveElement(tx);
            TellList(tx.ToPrdtl2Id >= 0 ? tx.ToPrdtl2 : tx.FromPrdtl2, "SaveTransaction Id: " + tx.Id.ToString());
        }

        // Tells the track-id list that shows the record that its stock changed.
        private static void TellList(Prdtl2 changed, string sentby)
        {
            Prdtl2Message.SendMyMessage(new Prdtl2Message()
            {
                Operation = TxMessageType.Update,
                Trackid = changed.TrackId,
                LocationId = changed.SourceId,
                SentBy = sentby
            });
        }

        // Deletes one transaction with the New record it made, and tells its track-id list.
        private void Remove(Transaction tx)
        {
            Prdtl2 from = tx.FromPrdtl2;
            DeleteElement<Transaction>(tx.Id);
            if (tx.ToPrdtl2Id >= 0)
            {
                Repository.Prdtl2DB.DeletePrdtl2(tx.ToPrdtl2);
            }
            else
            {
                TellList(from, "DeleteTransaction Id: " + tx.Id.ToString());
            }
            TransactionMessage msg = new TransactionMessage() { Operation = TxMessageType.Delete, TransactionId = tx.Id };
            MessagingCenter.Send(msg, TxMessageType.Delete.Value);
            MessagingCenter.Send(msg, "P" + tx.FromPrdtl2Id.ToString());
        }

        public void DeleteTransaction(Transaction tx)
        {
            Remove(tx);
        }

        public void DeleteTransactionsForPrdtl2(Prdtl2 prdtl2)
        {
            foreach (Transaction t in GetTransactionsForPrdtl2(prdtl2.Id))
            {
                Remove(t);
            }
            MessagingCenter.Send(new TransactionMessage() { Operation = TxMessageType.Clear }, "P" + prdtl2.Id.ToString());
        }

        public void DeleteAllTransactions()
        {
            Clear();
            // The New records went with their transactions.
            Repository.Prdtl2DB.ClearCreatedPrdtl2s();
            MessagingCenter.Send(new TransactionMessage() { Operation = TxMessageType.ClearAll }, TxMessageType.ClearAll.Value);
        }

        public bool UploadAllTransactions()
        {
            return UploadAllTransactions(new CancellationTokenSource());
        }

        public bool UploadAllTransactions(CancellationTokenSource cancelTokenSrc)
        {
            return Upload(GetAllTransactions().ToList(), cancelTokenSrc);
        }

        public bool UploadTransactionList(List<Transaction> list)
        {
            return Upload(list, new CancellationTokenSource());
        }

        /// <summary>
        /// Sends each transaction to the server as one ivtrxd INSERT, inside one server
        /// transaction, and removes what was sent. The first that cannot be sent stops the upload:
        /// false, with LastError set.
        /// </summary>
        private bool Upload(List<Transaction> list, CancellationTokenSource cancelTokenSrc)
        {
            _lasterror = "";
            if (!CPGlobals.CPServer.StartTransaction("UploadTransactions"))
            {
                _lasterror = "Upload: " + CPGlobals.CPServer.LastError;
                return false;
            }
            string batchid = DateTime.Now.ToString("yyMMddHHmmss");
            try
            {
                foreach (Transaction t in list)
                {
                    if (cancelTokenSrc.IsCancellationRequested)
                    {
                        _lasterror = "Upload: Operation cancelled by user.";
                        return false;
                    }
                    string insert = new Ivtrxd(t, t.ToTrackid).FormatInsertString(batchid);
                    if (insert.StartsWith("Error:"))
                    {
                        _lasterror = insert;
                        return false;
                    }
                    if (CPGlobals.CPServer.Sql(insert) < 0)
                    {
                        _lasterror = "Upload: " + CPGlobals.CPServer.LastError;
                        return false;
                    }
                    NoteFields notes = Repository.NotesDB.FindNotes(t);
                    if (notes != null)
                    {
                        Repository.NotesDB.DeleteChanges(notes);
                    }
                    Remove(t);
                }
            }
            finally
            {
                CPGlobals.CPServer.StopTransaction();
            }
            return true;
        }
    
        /// <summary>
        /// The server's history of a trackid (report mob_gettransactions), each row with its from
        /// and to values looked up in the local tables; on failure null, with LastError set.
        /// </summary>
        public List<TransactionFromServer> DownloadTransactions(string trackid)
        {
            _lasterror = "";
            Dictionary<string, string> parms = new Dictionary<string, string>();
            parms["CPWRITER"] = "1";
            parms["HEADER"] = "yes";
            parms["TRACKID"] = trackid;
            ReportResult res = CPGlobals.CPServer.RunReport("cl", "mob_gettransactions", "", parms);
            if (res == null || res.ErrorMessage.Length > 0 || res.GetTable("trx") == null)
            {
                _lasterror = "DownloadTransactions: RunReport of mob_gettransactions failed for TrackId " + trackid + ":\n" +
                    (res == null ? CPGlobals.CPServer.LastError : res.ErrorMessage);
                cputilities.Log(_lasterror);
                return null;
            }

            List<TransactionFromServer> list = new List<TransactionFromServer>();
            try
            {
                foreach (DataRow row in res.GetTable("trx").FieldValues.Rows)
                {
                    string reason = (string)row["reason"];
                    TransactionFromServer t = new TransactionFromServer();
                    t.Id = (int)row["id"];
                    switch ((string)row["trxtype"])
                    {
                        case "LO": t.TransType = "Loss"; break;
                        case "MV": t.TransType = "Move"; break;
                        default: t.TransType = reason == "N" ? "New" : "Adj"; break;
                    }
                    t.Trackid = (string)row["trackid"];
                    t.TxDate = (DateTime)row["date"];
                    t.CountedBy = (string)row["countedby"];
                    t.Logname = (string)row["logname"];

                    t.FromTrackid = (string)row["frmorderno"];
                    t.FromPrdtl2 = Repository.Prdtl2DB.FindPrdtl2(t.FromTrackid);
                    t.FromProduct = Repository.ProductDB.FindProduct((string)row["frmproduct"]);
                    t.FromPlant = t.FromProduct == null ? null : Repository.PlantDB.FindPlant(t.FromProduct.Pltno);
                    t.FromLocation = Repository.LocationDB.FindLocation((string)row["frmsource"]);
                    t.FromQty = (double)row["fromqty"];
                    t.FromPlantDate = (DateTime)row["frmplantdate"];
                    t.FromSellDate = (DateTime)row["frmselldate"];

                    t.ToPltno = (string)row["pltno"];
                    t.ToPltnme = Repository.PlantDB.FindPlant(t.ToPltno)?.Pltnme ?? "";
                    t.ToProduct = Repository.ProductDB.FindProduct((string)row["product"]);
                    t.ToLocation = Repository.LocationDB.FindLocation((string)row["source"]);
                    t.ToProductionType = Repository.ProductionTypeDB.FindProductionType((string)row["productiontype"]);
                    t.ToLocseg = Repository.LocsegDB.FindLocseg((string)row["locseg"]);
                    Category cat = Repository.CategoryDB.FindCategory((string)row["category"]);
                    t.ToCategory = cat.Id < 0 ? null : cat;
                    t.Reason = Repository.ReasonDB.FindReason(reason);
                    t.Qty = (double)row["quantity"];
                    t.ToUnsaleable = (double)row["unsprd"];
                    t.ToReserved = (double)row["rsvprd"];
                    t.ToRowSeq = (int)row["rowseq"];
                    t.ToPickOrder = (int)row["relno"];
                    t.ToPlantDate = (DateTime)row["plant_date"];
                    t.ToSellDate = (DateTime)row["selldate"];
                    list.Add(t);
                }
            }
            catch (Exception ex)
            {
                _lasterror = "DownloadTransactions: Exception thrown while processing rows: " + ex.Message;
                cputilities.Log(_lasterror);
                return null;
            }
            return list;
        }
    }
}
