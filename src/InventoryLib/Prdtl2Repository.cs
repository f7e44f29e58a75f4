/*
 * Keeps a local SQLite table of Prdtl2 inventory records, each tied to a location by SourceId and
 * to a server item by TrackId, with RecordType telling downloaded rows ("Download") from rows made
 * on the device ("New", "To", "From"). Most lookups and bulk deletes take the shared locker
 * object. Saves and clears announce changes with Prdtl2Message, and the IsLoading counter silences
 * those announcements during bulk work. The download path runs the mob_getinventory3 server report
 * for each location and deletes that location's downloaded rows only after the report table
 * arrives. It then parses every row into memory and writes the records in one database
 * transaction, saving notes to the notes store. Callers read error text from _lasterror.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using CpNetApi;
using static GalleDor.CPGlobals;
using SQLite;

namespace GalleDor.InventoryLib
{
    public class Prdtl2Repository : BaseDatabase
    {
        #region Construction

        /// <summary>
        /// Nesting depth behind IsLoading. Each "IsLoading = true" adds one and each "= false"
        /// removes one, so true, true, false leaves 1 and the property still reads true.
        /// </summary>
        private int _loadingcount = 0;
        /// <summary>Load status flag. Can be true during nested operations.</summary>
        public bool IsLoading
        {
            get
            {
                if (_loadingcount > 0)
                    return true;
                return false;
            }
            set
            {
                // Only the value itself is tested. Setting true twice counts twice, even if the
                // property already reads true.
                if (value == true)
                    _loadingcount++;
                else
                {
                    // An unmatched false is absorbed at zero, so it cannot cancel a later true.
                    // For example, false then true gives 1, not 0.
                    _loadingcount--;
                    if (_loadingcount < 0)
                        _loadingcount = 0;
                }
            }
        }

        /// <summary>C'tor</summary>
        public Prdtl2Repository() : base(System.IO.Path.Combine(Repository.DBLocation, "Prdtl2.db3"))
        {
            // Makes sure the Prdtl2 table exists before any method here queries it.
            CreateTable<Prdtl2>();
        }
        #endregion
        #region Prdtl2 Table functions

        /// <summary>Returns one Prdtl2 record from the database, where the primary key is the Id</summary>
        /// <param name="id">Id (primary key) of the Prdtl2 record</param>
        /// <returns>Prdtl2 record, or null if no DB record exists.</returns>
        public Prdtl2 GetPrdtl2(int id)
        {
            // Serialises the lookup with every other method that locks the same locker object.
            lock (locker)
            {
                // Inside an outer loading block the count goes 1, 2, 1, so this call does not end
                // the caller's loading state.
                IsLoading = true;
                Prdtl2 i = Table<Prdtl2>().FirstOrDefault(y => y.Id == id);
                IsLoading = false;

                return i;
            }
        }

        /// <summary>Get all Prdtl2 records.</summary>
        /// <returns>list of Prdtl2 records</returns>
        public List<Prdtl2> GetAllPrdtl2s()
        {
            IsLoading = true;
            // Reads the whole table with no filter or ordering and without taking the lock.
            List <Prdtl2> lst = GetElements<Prdtl2>();
            IsLoading = false;
            return lst;
        }

        /// <summary>Get all Prdtl2 records for a SourceId (LocationId)</summary>
        /// <returns>list of Prdtl2's, sorted by SortString</returns>
        public List<Prdtl2> GetPrdtl2sForLocation(int id)
        {
            List < Prdtl2 > list = null;

            lock (locker)
            {
                // Reads every record, and the result is never used. Only the filtered query below
                // forms the result.
                GetElements<Prdtl2>();
                IsLoading = true;

                // The filter runs as SQL. The sort by SortString runs in memory after the first
                // ToList. Both downloaded and device-created "New" records of the location are
                // returned.
                list = Table<Prdtl2>().Where(i => i.SourceId == id && 
                    (i.RecordType == "Download" || i.RecordType == "New" ))
                        .ToList().OrderBy(x => x.SortString).ToList();

                IsLoading = false;
                return list;
            }
        }

        /// <summary>Get all Prdtl2 records, excluding downloaded records from the location.</summary>
        /// <param name="trackid">The trackid of the Prdtl2's to find</param>
        /// <returns>list of location Prdtl2's</returns>
        public List<Prdtl2> GetPrdtl2sForTrackId(string trackid)
        {
            List<Prdtl2> list = null;

            lock (locker)
            {
                IsLoading = true;
                // This is the complement of the location list for one trackid: only records that
                // are neither "Download" nor "New", such as "To" and "From", sorted in SQL by
                // SortString.
                list = Table<Prdtl2>().Where(i => i.TrackId == trackid && 
                    i.RecordType != "Download" && i.RecordType != "New")
                        .OrderBy(x => x.SortString).ToList();
                IsLoading = false;
                return list;
            }
        }

        public string GetTrackId(int id)
        {
            lock (locker)
            {
                IsLoading = true;
                Prdtl2 itm = Table<Prdtl2>().FirstOrDefault(x => x.Id == id);
                IsLoading = false;

                // A missing record yields an empty string, not null, so callers can compare
                // without a null check.
                if (itm == null)
                    return "";
                return itm.TrackId;
            }
        }

        /// <summary>Find a Prdtl2 (download record only!) by trackid</summary>
        /// <param name="trackid">trackid to find</param>
        /// <returns>Prdtl2 object if found, else null</returns>
        public Prdtl2 FindDownloadPrdtl2(string trackid)
        {
            lock (locker)
            {
                IsLoading = true;
                // No ordering is applied. If more than one downloaded record shares the trackid,
                // the row SQLite returns first wins.
                Prdtl2 itm = Table<Prdtl2>().FirstOrDefault(y => y.TrackId == trackid &&
                    y.RecordType == "Download");
                IsLoading = false;

                return itm;
            }
        }

        /// <summary>Find a Prdtl2 (record type "From") for the specified trackid.</summary>
        /// <param name="trackid">trackid to find</param>
        /// <returns>Prdtl2 object if found, else null</returns>
        public Prdtl2 FindFromPrdtl2(string trackid)
        {
            lock (locker)
            {
                IsLoading = true;
                Prdtl2 itm = Table<Prdtl2>().FirstOrDefault(y => y.TrackId == trackid &&
                    y.RecordType == "From");
                IsLoading = false;

                return itm;
            }
        }

        /// <summary>Find a Prdtl2 (record type "New" or "To") for the specified trackid.</summary>
        /// <param name="trackid">trackid to find</param>
        /// <returns>Prdtl2 object if found, else null</returns>
        public Prdtl2 FindToPrdtl2(string trackid)
        {
            lock (locker)
            {
                IsLoading = true;
                // A device-created "New" record counts as a destination record just as a "To"
                // record does.
                Prdtl2 itm = Table<Prdtl2>().FirstOrDefault(y => y.TrackId == trackid &&
                    (y.RecordType == "To" || y.RecordType == "New"));
                IsLoading = false;

                return itm;
            }
        }

        /// <summary>The record of a trackid (the downloaded one, else the New one), or null.</summary>
        public Prdtl2 FindPrdtl2(string trackid)
        {
            // The downloaded record wins when both exist. Each lookup takes and releases the lock
            // separately.
            return FindDownloadPrdtl2(trackid) ?? FindToPrdtl2(trackid);
        }

        /// <summary>
        /// Keeps the notes of the record, marking the fields that changed so that the next upload
        /// sends them; a record with no pending transaction gets a notes-only one to carry them.
        /// Returns "" or the error.
        /// </summary>
        public string SaveNotes(Prdtl2 prdtl2)
        {
            try
            {
                // A trackid with no stored notes gets a fresh NoteFields, which is inserted by the
                // save below.
                NoteFields nf = Repository.NotesDB.FindNotes(prdtl2.TrackId) ?? new NoteFields() { TrackId = prdtl2.TrackId };
                // The flags use |= so a mark already set stays set. If Notes is stored as "a" and
                // "b" arrives, NotesChanged becomes true, and saving "b" again leaves it true
                // because only a difference can set it.
                nf.NotesChanged |= nf.Notes != prdtl2.Notes;
                nf.Notes = prdtl2.Notes;
                nf.Notes1Changed |= nf.Notes1 != prdtl2.Notes1;
                nf.Notes1 = prdtl2.Notes1;
                nf.Notes2Changed |= nf.Notes2 != prdtl2.Notes2;
                nf.Notes2 = prdtl2.Notes2;
                nf.Notes3Changed |= nf.Notes3 != prdtl2.Notes3;
                nf.Notes3 = prdtl2.Notes3;
                nf.Spec01Changed |= nf.Spec01 != prdtl2.Spec01;
                nf.Spec01 = prdtl2.Spec01;
                // Notes are written before the transaction check, so they stay saved even if the
                // check or the transaction save throws.
                Repository.NotesDB.SaveElement(nf);

                // A notes-only transaction is created only when the record has no transactions at
                // all. An existing transaction for the record is left to carry the notes.
                if (Repository.TransactionDB.GetTransactionsForPrdtl2(prdtl2.Id, null).Count == 0)
                {
                    // The constructor receives "Adj", and TransType is then overwritten with
                    // "Notes".
                    Transaction tx = new Transaction(prdtl2, "Adj");
                    tx.TransType = "Notes";
                    Repository.TransactionDB.SaveTransaction(tx);
                }
            }
            catch (Exception ex)
            {
                // The error is kept in _lasterror, logged and returned. The notes may already be
                // saved at this point.
                _lasterror = "SaveNotes: " + ex.Message;
                cputilities.Log(_lasterror);
                return _lasterror;
            }
            return "";
        }

        public void SavePrdtl2(Prdtl2 itm)
        {
            // A null record is ignored silently.
            if (itm == null)
                return;

            // Empty placeholder records are refused with an exception rather than written to the
            // table.
            if (itm.IsEmptyRecord)
                throw new Exception("Attempt to save an empty (dummy) record.");

            cputilities.Log("Save: " + itm.TrackId + ", Qty=" + Convert.ToString(itm.Qty));
            // SaveElement writes the record. Nothing is announced until the IsLoading check below.
            SaveElement<Prdtl2>(itm);

            GetPrdtl2(itm.Id);

            // The GetPrdtl2 call above returns the counter to its earlier value, so this test sees
            // only the caller's loading state. Bulk loads therefore save without a message per
            // record.
            if (! IsLoading)
            {
                Prdtl2Message msg = new Prdtl2Message();
                msg.Trackid = itm.TrackId;
                // Device-created records are announced as New. Every other record type is
                // announced as Update.
                if (itm.RecordType == "New")
                    msg.Operation = TxMessageType.New;
                else
                    msg.Operation = TxMessageType.Update;
                msg.Trackid = itm.TrackId;
                msg.LocationId = itm.SourceId;
                msg.SentBy = "SavePrdtl2 Id: " + itm.Id.ToString() + "  TrackId: " + itm.TrackId +
                    "  RecType: " + itm.RecordType;
                Prdtl2Message.SendMyMessage(msg);
            }
        }   //SavePrdtl2

        public void DeletePrdtl2(Prdtl2 itm)
        {
            // Null records and records with a negative Id are skipped, with no delete and no
            // message.
            if (itm == null || itm.Id < 0)
                return;

            // The message is built from the record before it is deleted. It is sent afterwards
            // whatever IsLoading is, so bulk deletes still announce each record.
            Prdtl2Message msg = new Prdtl2Message()
            {
                Operation = TxMessageType.Delete,
                Trackid = itm.TrackId,
                LocationId = itm.SourceId
            };
            msg.SentBy = "DeleteElement Id: " + itm.Id.ToString() + "  TrackId: " + itm.TrackId;
            DeleteElement<Prdtl2>(itm.Id);
            Prdtl2Message.SendMyMessage(msg);
        }

        /// <summary>Reset a Prdtl2 record, usually to undo changes.</summary>
        /// <remarks>
        /// Cannot delete downloaded records, just recreated records!</remarks>
        public void ResetPrdtl2(Prdtl2 prdtl2)
        {
            if (prdtl2 == null)
                return;

            // A record created on the device as new inventory is removed outright instead of being
            // reset.
            if (prdtl2.IsNewInventoryRecord)
            {
                DeletePrdtl2(prdtl2);
                return;
            }

            string trackid = prdtl2.TrackId;
            // The lock is held across all the deletes. C# locks are re-entrant on the same thread,
            // so any nested lock on the same object inside DeletePrdtl2 does not block.
            lock (locker)
            {
                IsLoading = true;
                // This selects every record of the trackid except the downloaded one, which is the
                // record the reset returns to.
                List<Prdtl2> list = Table<Prdtl2>().Where(i => i.TrackId == trackid && 
                    i.RecordType != "Download")
                        .ToList();
                foreach (Prdtl2 lp in list)
                {
                    // DeletePrdtl2 ignores IsLoading, so each removed record still sends its own
                    // Delete message.
                    DeletePrdtl2(lp);
                }
                IsLoading = false;
            }

        }   //ResetPrdtl2

        public void ClearCreatedPrdtl2s()
        {
            // The counter is raised before the lock is taken and lowered after it is released,
            // which suppresses save messages from other code during the bulk delete.
            IsLoading = true;
            lock (locker)
            {
                // Every record not downloaded from the server is removed, across all locations.
                List<Prdtl2> list = Table<Prdtl2>().Where(i => i.RecordType != "Download").ToList();
                foreach (Prdtl2 lp in list)
                {
                    // DeleteElement is called directly, so no per-record Delete messages are sent;
                    // one message follows at the end.
                    DeleteElement<Prdtl2>(lp.Id);
                }

                // The AUTOINCREMENT counter in SQLite's sqlite_sequence table is reset only when
                // the table is empty, so the next inserted record starts again at Id 1.
                if (Count<Prdtl2>() == 0)
                {
                    //reset the Prdtl2 Id column on the next new transfer record
                    Execute("update sqlite_sequence set seq = 0 where name = 'Prdtl2';");
                }
            }
            IsLoading = false;
            // One Download message with an empty Trackid and LocationId -1 tells listeners the
            // table changed in bulk, the same shape the download path sends.
            Prdtl2Message.SendMyMessage(new Prdtl2Message()
            {
                Operation = TxMessageType.Download,
                Trackid = "",
                LocationId = -1,
                SentBy = "ClearCreatedPrdtl2s"
            });
        }   //ClearCreatedPrdtl2s

        public void Clear()
        {
            lock (locker)
            {
                // Unlike ClearCreatedPrdtl2s, this removes downloaded records as well, so the
                // sequence reset below is always applied.
                DeleteAll<Prdtl2>();

                Execute("update sqlite_sequence set seq = 0 where name = 'Prdtl2';");
            }
            // The trackid counter in Settings restarts along with the table.
            Settings.NextTrackid = 1;

            // The Clear message is skipped while a loading block is open.
            if (!IsLoading)
                Prdtl2Message.SendMyMessage(new Prdtl2Message()
                {
                    Operation = TxMessageType.Clear,
                    Trackid = "",
                    LocationId = -1,
                    SentBy = "Clear"
                });
        }   //clear
        #endregion  //Prdtl2 Table functions

        #region Download Prdtl2s

        /// <summary>Download transactions for all locations</summary>
        /// <returns>0 if successful, <0 if an error occurred. See _lasterror for the error message.</returns>
        public int DownloadPrdtl2s_BG(CancellationTokenSource cancelTokenSrc)
        {
            // Stays -1 only if the loop never runs. The empty check below returns before the loop
            // in that case.
            int retval = -1;
            _lasterror = "";
            // A null or empty location list fails with -1 before any report runs.
            List<Location> locations = Repository.LocationDB.GetAllLocations();
            if (locations == null || locations.Count == 0)
            {
                _lasterror = "GetAllLocations: No locations found.";
                return -1;
            }

            foreach (Location loc in locations)
            {
                // Locations are downloaded in list order and the loop stops at the first failure.
                // With three locations where the second returns -2, the third is never downloaded,
                // -2 is returned, and the first keeps its new data.
                retval = DownloadPrdtl2sForLocation_BG(loc, cancelTokenSrc);
                if (retval < 0)
                    break;
            }
            // Returns 0 only when every location returned 0. Otherwise it returns the first
            // negative code.
            return retval;
        }   //DownloadPrdtl2s

        /// <summary>Download all inventory for a location.</summary>
        /// <param name="loc">Location to download.</param>
        /// <returns>0 if successful, <0 if an error occurred. See _lasterror for the error message.</returns>
        /// <remarks>Will delete any existing downloaded Prdtl2 records for the location.</remarks>
        public int DownloadPrdtl2sForLocation_BG(Location loc, CancellationTokenSource cancelTokenSrc)
        {
            // Starts at 0 and is lowered only by a parse failure, to -1.
            int retval = 0;
            string retmsg = "";

            if (loc == null)
            {
                _lasterror = "DownloadPrdtl2s: No location specified.";
                cputilities.Log(_lasterror);
                return -1;
            }

            string source = loc.Source;

            //run the cl::mob_getinventory3 report
            Dictionary<string, string> parms = new Dictionary<string, string>();
            // Report parameters. SOURCE carries loc.Source so the report returns that location's
            // inventory.
            parms["CPWRITER"] = "1";
            parms["HEADER"] = "yes";
            parms["SOURCE"] = source;

            ReportResult res = null;

            string scriptname = "";
            {
                scriptname = "mob_getinventory3";
                // The report call blocks and is not given the cancellation token, so a cancel
                // takes effect only after it returns.
                res = CPGlobals.CPServer.RunReport("cl", "mob_getinventory3", "", parms);
            }

            //check for user pressing Cancel button on wait dialog
            if (cancelTokenSrc.IsCancellationRequested)
            {
                // A cancel here discards the report before anything in the table has changed, and
                // returns -9.
                _lasterror = "DownloadPrdtl2s: Operation cancelled by user.";
                cputilities.Log(_lasterror);
                return -9;
            }

            // A null result and a result carrying an error message both return -2, with any
            // CPServer error appended to _lasterror.
            if (res == null)
            {
                _lasterror = "DownloadPrdtl2s: Error running " + scriptname + ", result is null. Source parameter was: " + source;
                if (CPGlobals.CPServer.LastError.Length > 0)
                {
                    _lasterror += "\nCPServer LastError: " + CPGlobals.CPServer.LastError;
                }
                cputilities.Log(_lasterror);
                return -2;
            }
            else if (res.ErrorMessage.Length > 0)
            {
                _lasterror = "DownloadPrdtl2s: RunReport of " + scriptname + " failed for Location: " + loc.Title + ", Source: " + source + ":\n";
                _lasterror += res.ErrorMessage;
                if (CPGlobals.CPServer.LastError.Length > 0)
                {
                    _lasterror += "\nCPServer LastError: " + CPGlobals.CPServer.LastError;
                }
                cputilities.Log(_lasterror);
                return -2;
            }


            // The rows come from the report table named "list". A missing table also returns -2
            // before any delete.
            CP_RESULT result = res.GetTable("list");
            if (result == null)
            {
                _lasterror = "DownloadPrdtl2s: Error loading list dataset from " + scriptname + ", result is null";
                cputilities.Log(_lasterror);
                return -2;
            }

            //Once the report is in hand, reset this location in the database.
            //Will remove all downloaded records for the location.
            List<Prdtl2> records = GetPrdtl2sForLocation(loc.Id);
            // The location query returns both "Download" and "New" records. IsDownloadRecord
            // limits the purge to downloaded ones, so device-created records survive a reload.
            // Each purged record sends a Delete message.
            foreach (Prdtl2 lp in records)
            {
                if (lp.IsDownloadRecord)
                    DeletePrdtl2(lp);
            }

            // The counter stays raised for the whole parse, which covers save messages from other
            // code while the rows are written.
            IsLoading = true;
            if (parseitems_BG(result, loc, scriptname, cancelTokenSrc) < 0)
            {
                if (retmsg.Length > 0)
                    retmsg += "\n";
                retmsg += _lasterror;
                // Any parse failure, including a cancel (-9), leaves retval at 0 - 1 = -1, and the
                // parse's _lasterror is carried into retmsg.
                retval -= 1;
            }

            IsLoading = false;
            // The Download message is sent whether or not the parse succeeded, since the purge
            // above changed the table either way.
            Prdtl2Message.SendMyMessage(new Prdtl2Message()
            {
                Operation = TxMessageType.Download,
                Trackid = "",
                LocationId = -1,
                SentBy = "Download"
            });

            // _lasterror ends as an empty string on success or as the parse error on failure.
            _lasterror = retmsg;
            return retval;
        }

        private int parseitems_BG(CP_RESULT result, Location location, string scriptname, 
            CancellationTokenSource cancelTokenSrc)
        {
            // Columns are found by field name, so the order of columns in the report does not
            // matter.
            DataColumn colTrackid = result.ColumnByFieldname("trackid");
            DataColumn colPltno = result.ColumnByFieldname("pltno");
            DataColumn colProduct = result.ColumnByFieldname("product");
            DataColumn colSize = result.ColumnByFieldname("size");
            DataColumn colType = result.ColumnByFieldname("type");
            DataColumn colGrade = result.ColumnByFieldname("grade");
            DataColumn colProdType = result.ColumnByFieldname("productiontype");
            DataColumn colProdTypeDescr = result.ColumnByFieldname("pntypedesc");
            DataColumn colPlantDate = result.ColumnByFieldname("plant_date");
            DataColumn colSellDate = result.ColumnByFieldname("selldate");
            DataColumn colAvail = result.ColumnByFieldname("act_end");
            DataColumn colUnsaleable = result.ColumnByFieldname("unsprd");
            DataColumn colReserved = result.ColumnByFieldname("rsvprd");
            DataColumn colRowSeq = result.ColumnByFieldname("rowseq");
            DataColumn colLocseg = result.ColumnByFieldname("locseg");
            DataColumn colSortString = result.ColumnByFieldname("sortstring");
            DataColumn colDescr = result.ColumnByFieldname("description");
            DataColumn colCategory = result.ColumnByFieldname("category");
            DataColumn colPickOrder = result.ColumnByFieldname("relno");
            DataColumn colNotes = result.ColumnByFieldname("notes");
            DataColumn colNotes1 = result.ColumnByFieldname("notes1");
            DataColumn colNotes2 = result.ColumnByFieldname("notes2");
            DataColumn colNotes3 = result.ColumnByFieldname("notes3");
            DataColumn colSpec01 = result.ColumnByFieldname("spec01");
            DataColumn colLockOrderno = result.ColumnByFieldname("lockorderno");
            


            //validate the expected columns exist
            if (colTrackid == null)
            {
                _lasterror = "DownloadPrdtl2s: trackid column not found in the list dataset in " + scriptname + ".";
                cputilities.Log(_lasterror);
                return -1;
            }
            if (colPltno == null)
            {
                _lasterror = "DownloadPrdtl2s: pltno column not found in the list dataset in " + scriptname + ".";
                cputilities.Log(_lasterror);
                return -1;
            }
            if (colProduct == null)
            {
                _lasterror = "DownloadPrdtl2s: product column not found in the list dataset in " + scriptname + ".";
                cputilities.Log(_lasterror);
                return -1;
            }
            if (colSize == null)
            {
                _lasterror = "DownloadPrdtl2s: size column not found in prods dataset in " + scriptname + ".";
                return -1;
            }
            if (colType == null)
            {
                _lasterror = "DownloadPrdtl2s: type column not found in prods dataset in " + scriptname + ".";
                return -1;
            }
            if (colGrade == null)
            {
                _lasterror = "DownloadPrdtl2s: grade column not found in prods dataset in " + scriptname + ".";
                return -1;
            }
            if (colProdType == null)
            {
                _lasterror = "DownloadPrdtl2s: productiontype column not found in the list dataset in " + scriptname + ".";
                cputilities.Log(_lasterror);
                return -1;
            }
            if (colProdTypeDescr == null)
            {
                _lasterror = "DownloadPrdtl2s: pntypedesc column not found in the list dataset in " + scriptname + ".";
                cputilities.Log(_lasterror);
                return -1;
            }
            if (colPlantDate == null)
            {
                _lasterror = "DownloadPrdtl2s: plant_date column not found in the list dataset in " + scriptname + ".";
                cputilities.Log(_lasterror);
                return -1;
            }
            if (colSellDate == null)
            {
                _lasterror = "DownloadPrdtl2s: selldate column not found in the list dataset in " + scriptname + ".";
                cputilities.Log(_lasterror);
                return -1;
            }
            if (colAvail == null)
            {
                _lasterror = "DownloadPrdtl2s: act_end column not found in the list dataset in " + scriptname + ".";
                cputilities.Log(_lasterror);
                return -1;
            }
            if (colUnsaleable == null)
            {
                _lasterror = "DownloadPrdtl2s: unsprd column not found in the list dataset in " + scriptname + ".";
                cputilities.Log(_lasterror);
                return -1;
            }
            if (colReserved == null)
            {
                _lasterror = "DownloadPrdtl2s: rsvprd column not found in the list dataset in " + scriptname + ".";
                cputilities.Log(_lasterror);
                return -1;
            }
            if (colRowSeq == null)
            {
                _lasterror = "DownloadPrdtl2s: rowseq column not found in the list dataset in " + scriptname + ".";
                cputilities.Log(_lasterror);
                return -1;
            }
            if (colLocseg == null)
            {
                _lasterror = "DownloadPrdtl2s: locseg column not found in the list dataset in " + scriptname + ".";
                cputilities.Log(_lasterror);
                return -1;
            }
            if (colSortString == null)
            {
                _lasterror = "DownloadPrdtl2s: sortstring column not found in the list dataset in " + scriptname + ".";
                cputilities.Log(_lasterror);
                return -1;
            }
            if (colDescr == null)
            {
                _lasterror = "DownloadPrdtl2s: description column not found in the list dataset in " + scriptname + ".";
                cputilities.Log(_lasterror);
                return -1;
            }
            if (colCategory == null)
            {
                _lasterror = "DownloadPrdtl2s: category column not found in the list dataset in " + scriptname + ".";
                cputilities.Log(_lasterror);
                return -1;
            }
            if (colPickOrder == null)
            {
                _lasterror = "DownloadPrdtl2s: relno column not found in the list dataset in " + scriptname + ".";
                cputilities.Log(_lasterror);
                return -1;
            }
            if (colNotes == null)
            {
                _lasterror = "DownloadPrdtl2s: notes column not found in the list dataset in " + scriptname + ".";
                cputilities.Log(_lasterror);
                return -1;
            }
            if (colNotes1 == null)
            {
                _lasterror = "DownloadPrdtl2s: notes1 column not found in the list dataset in " + scriptname + ".";
                cputilities.Log(_lasterror);
                return -1;
            }
            if (colNotes2 == null)
            {
                _lasterror = "DownloadPrdtl2s: notes2 column not found in the list dataset in " + scriptname + ".";
                cputilities.Log(_lasterror);
                return -1;
            }
            if (colNotes3 == null)
            {
                _lasterror = "DownloadPrdtl2s: notes3 column not found in the list dataset in " + scriptname + ".";
                cputilities.Log(_lasterror);
                return -1;
            }
            if (colSpec01 == null)
            {
                _lasterror = "DownloadPrdtl2s: spec01 column not found in the list dataset in " + scriptname + ".";
                cputilities.Log(_lasterror);
                return -1;
            }
            if (colLockOrderno == null)
            {
                _lasterror = "DownloadPrdtl2s: lockorderno column not found in the list dataset in " + scriptname + ".";
                cputilities.Log(_lasterror);
                return -1;
            }




            Prdtl2 prdtl2 = null;
            // Parsed records collect here and are written only after every row has been read.
            List<Prdtl2> prdtl2list = new List<Prdtl2>();
            List<NoteFields> notelist = new List<NoteFields>();
            try
            {
                foreach (DataRow row in result.FieldValues.Rows)
                {
                    // Values are read with direct casts. A DBNull or a differently typed value
                    // throws, and the outer catch turns that into -1.
                    string trackid = (string)row[colTrackid];
                    // Rows with an empty trackid are skipped but still reach the cancel check at
                    // the end of the row.
                    if (trackid.Length > 0)
                    {
                        // A trackid repeated in the report reuses the record built from its
                        // earlier row, so later values overwrite earlier ones and the change
                        // warnings below can fire.
                        prdtl2 = prdtl2list.FirstOrDefault(y => y.TrackId == trackid);
                        if (prdtl2 == null)
                            prdtl2 = new Prdtl2();

                        // Every parsed record belongs to the location being downloaded and is
                        // typed as a downloaded record.
                        prdtl2.SourceId = location.Id;
                        prdtl2.TrackId = trackid;
                        prdtl2.RecordType = "Download";

                        string s = (string)row[colPltno];
                        Plant plant = null;
                        if (! string.IsNullOrEmpty(s))
                        {
                            plant = Repository.PlantDB.FindPlant(s);
                            if (plant != null)
                            {
                                // The warning fires only when the record already holds a PlantId
                                // of zero or more that differs from the plant just found.
                                if (prdtl2.PlantId >= 0 && prdtl2.PlantId != plant.Id)
                                    prdtl2.ErrorsWarnings += "Warning! On reload, Trackid " + trackid +
                                        " pltno changed from " + prdtl2.PlantId + " to " + plant.Id + "\n";

                                 prdtl2.PlantId = plant.Id;
                            }
                            else
                                prdtl2.ErrorsWarnings += "Warning! Pltno " + s + " found on Trackid " + trackid +
                                    " was not found in the plants table!\n";
                        }
                        else
                            prdtl2.ErrorsWarnings += "Warning! Empty pltno on TrackId " + trackid + "\n";


                        s = (string)row[colProduct];
                        if (! string.IsNullOrEmpty(s))
                        {
                            Product prod = Repository.ProductDB.FindProduct(s);
                            if (prod == null)
                            {
                                //create a Product record
                                prod = new Product();
                                prod.ServerProductId = (string)row[colProduct];
                                prod.ProdDescr = (string)row[colDescr];
                                prod.Size = (string)row[colSize];
                                prod.Type = (string)row[colType];
                                prod.Grade = (string)row[colGrade];

                                if (plant != null)
                                {
                                    prod.Pltno = plant.Pltno;
                                    prod.Pltnme = plant.Pltnme;
                                    prod.Genus = plant.Genus;
                                    prod.PlantId = plant.Id;
                                }

                                Repository.ProductDB.SaveProduct(prod);
                            }

                            if (prod != null)
                                prdtl2.ProductId = prod.Id;
                        }

                        s = (string)row[colProdType];
                        if (! string.IsNullOrEmpty(s))
                        {
                            // An unknown production type or category is passed over without a
                            // warning, leaving the record's existing Id in place.
                            ProductionType pt = Repository.ProductionTypeDB.FindProductionType(s);
                            if (pt != null)
                            {
                                if (prdtl2.ProductionTypeId >= 0 && prdtl2.ProductionTypeId != pt.Id)
                                    prdtl2.ErrorsWarnings += "Warning! On reload, Trackid " + trackid +
                                        " ProductionType changed from " + prdtl2.ProductionTypeStr + " to " 
                                        + pt.Description + "\n";

                                prdtl2.ProductionTypeId = pt.Id;
                            }
                        }


                        s = (string)row[colCategory];
                        if (! string.IsNullOrEmpty(s))
                        {
                            Category cat = Repository.CategoryDB.FindCategory(s);
                            if (cat != null)
                            {
                                if (prdtl2.CategoryId >= 0 && prdtl2.CategoryId != cat.Id)
                                    prdtl2.ErrorsWarnings += "Warning! On reload, Trackid " + trackid +
                                        " Category changed from " + prdtl2.CategoryDescr + " to "
                                        + cat.Description + "\n";

                                prdtl2.CategoryId = cat.Id;
                            }
                        }

                        prdtl2.PlantDate = (DateTime)row[colPlantDate];

                        prdtl2.SellDate = (DateTime)row[colSellDate];

                        prdtl2.Qty = (Double)row[colAvail];
                        // CancelQty starts equal to the downloaded available quantity.
                        prdtl2.CancelQty = prdtl2.Qty;

                        prdtl2.RowSeq = (int)row[colRowSeq];
                        prdtl2.Unsaleable = (Double)row[colUnsaleable];
                        prdtl2.Reserved = (Double)row[colReserved];
                        prdtl2.Locseg = (string)row[colLocseg];
                        prdtl2.SortString = (string)row[colSortString];
                        prdtl2.Description = (string)row[colDescr];
                        prdtl2.LockOrderno = (string)row[colLockOrderno];
                        prdtl2.PickOrder = (int)row[colPickOrder];

                        string notes = (string)row[colNotes];
                        string notes1 = (string)row[colNotes1];
                        string notes2 = (string)row[colNotes2];
                        string notes3 = (string)row[colNotes3];
                        string spec01 = (string)row[colSpec01];

                        // Existing notes for the trackid are reused, so saving them updates the
                        // stored row rather than adding a second one.
                        NoteFields nf = Repository.NotesDB.FindNotes(trackid);
                        // Notes are written only when at least one field is non-empty, so a row
                        // with all-empty notes leaves stored notes untouched. The change flags are
                        // not set here, unlike in SaveNotes.
                        if (spec01.Length > 0 || notes.Length > 0 || notes1.Length > 0 || notes2.Length > 0 || notes3.Length > 0)
                        {
                            if (nf == null)
                                nf = new NoteFields();
                            nf.TrackId = trackid;
                            nf.Notes = notes;
                            nf.Notes1 = notes1;
                            nf.Notes2 = notes2;
                            nf.Notes3 = notes3;
                            nf.Spec01 = spec01;
                            notelist.Add(nf);
                        }

                        // A repeated trackid adds the same object to prdtl2list again, so it may be
                        // saved more than once; the notes list can likewise hold one entry per
                        // row.
                        prdtl2list.Add(prdtl2);
                    }

                    //check for user pressing Cancel button on wait dialog
                    if (cancelTokenSrc.IsCancellationRequested)
                    {
                        // Cancelling mid-parse returns -9 before any record or note has been
                        // written.
                        _lasterror = "DownloadPrdtl2s: Operation cancelled by user.";
                        cputilities.Log(_lasterror);
                        return -9;
                    }
                }   //foreach Row

                // Rows are parsed into memory first and written here in one transaction, so a
                // cancel or a bad cast during parsing leaves the location's table with no new rows
                // instead of a partial set. The downloaded records for the location were already
                // deleted once the report arrived, so a failure there leaves the location empty
                // until the next download; a failed save is rolled back.
                BeginTransaction();

                foreach (Prdtl2 record in prdtl2list)
                {
                    // SaveElement is called directly, not SavePrdtl2, so no per-record messages
                    // are sent.
                    SaveElement<Prdtl2>(record);
                }
                Commit();

                //save notes
                foreach (NoteFields nf in notelist)
                {
                    // Notes are saved after the records' transaction has been committed.
                    Repository.NotesDB.SaveElement(nf);
                }
                Commit();
            }
            catch (Exception ex)
            {
                // A save that failed inside the transaction leaves it open: it is undone.
                Rollback();
                _lasterror = "DownloadPrdtl2s: Exception thrown while processing rows: " + ex.Message;
                cputilities.Log(_lasterror);
                return -1;
            }

            // 0 means every row was parsed and every record and note was saved.
            return 0;
        }
        #endregion  //Download Prdtl2s
    }
}
