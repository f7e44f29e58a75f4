/*
 * Stores inventory reason codes and names in Reasons.db3 and reloads them from the server's
 * ireasons table. Lookups by Id or by code take the shared lock. The name helpers turn a missing
 * record into an empty string and return at once for negative Ids and blank codes, without
 * querying. DownloadReasons_BG validates the query result, clears and refills the table, and then
 * makes sure a reason with code "N" exists.
 */
using GalleDor.InventoryLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace GalleDor.InventoryLib
{
    public class ReasonRepository : BaseDatabase
    {
        public ReasonRepository() : base(Path.Combine(Repository.DBLocation, "Reasons.db3"))
        {
            CreateTable<Reason>();
        }

        public List<Reason> GetReasons()
        {
            return GetElements<Reason>();
        }

        public Reason GetReason(int id)
        {
            lock (locker)
            {
                return base.Table<Reason>().FirstOrDefault(y => y.Id == id);
            }
        }

        public string GetReasonName(int id)
        {
            // A negative Id returns "" without a query, so -1 gives an empty name at once.
            if (id < 0)
                return "";
            lock (locker)
            {
                Reason rec = base.Table<Reason>().FirstOrDefault(x => x.Id == id);
                if (rec == null)
                    return "";
                return rec.Name;
            }
        }

        public NameValueList GetReasonList()
        {
            NameValueList nvlist = new NameValueList();
            List<Reason> reclist = GetElements<Reason>();
            foreach (Reason rec in reclist)
            {
                CodeNamePair code = new CodeNamePair();
                code.Code = rec.ReasonCode;
                code.DisplayName = rec.Name;
                nvlist.Add(code);
            }
            return nvlist;
        }

        public Reason FindReason(string reasoncode)
        {
            // A null or empty code returns null without touching the database. Otherwise the first
            // exact match is returned, or null.
            if (string.IsNullOrEmpty(reasoncode))
                return null;
            lock (locker)
            {
                return base.Table<Reason>().FirstOrDefault(y => y.ReasonCode == reasoncode);
            }
        }

        /// <summary>
        /// Builds on FindReason, so a blank or unknown code both give an empty string.
        /// </summary>
        public string FindReasonName(string reasoncode)
        {
            if (string.IsNullOrEmpty(reasoncode))
                return "";
            Reason rec = FindReason(reasoncode);
            if (rec == null)
                return "";
            return rec.Name;
        }

        /// <summary>
        /// Also resets the Reason row in sqlite_sequence, so reloaded reasons are numbered from 1
        /// again.
        /// </summary>
        public void Clear()
        {
            lock (locker)
            {
                base.DeleteAll<Reason>();
                this.Execute("update sqlite_sequence set seq = 0 where name = 'Reason';");
            }
        }
        /// <summary>
        /// All saves run between BeginTransaction and Commit, so they are written as one
        /// transaction.
        /// </summary>
        public void LoadReasons(List<Reason> reasons)
        {
            base.BeginTransaction();
            foreach (Reason reason in reasons)
                SaveElement<Reason>(reason);
            base.Commit();
        }

        public int DownloadReasons_BG()
        {
            _lasterror = "";
            string qsql = "SELECT `reason`,`name` FROM `ireasons` ORDER BY `name`";
            CpNetApi.CP_RESULT rtable = CPGlobals.CPServer.Query(qsql);
            if (rtable == null)
            {
                _lasterror = "DownloadReasons: Error loading plants table, result is null";
                if (CPGlobals.CPServer.LastError.Length > 0)
                    _lasterror += ("\nCPServer LastError: " + CPGlobals.CPServer.LastError);
                CpNetApi.cputilities.Log(LastError);
                return -1;
            }
            if (rtable.RowCount <= 0)
            {
                _lasterror = "DownloadReasons: No rows returned from ireasons query: " + qsql;
                if (CPGlobals.CPServer.LastError.Length > 0)
                    _lasterror += ("\nCPServer LastError: " + CPGlobals.CPServer.LastError);
                CpNetApi.cputilities.Log(LastError);
                return -1;
            }
            DataColumn reasoncol = rtable.ColumnByFieldname("reason");
            DataColumn namecol = rtable.ColumnByFieldname("name");
            if (reasoncol == null)
            {
                _lasterror = "DownloadReasons: reason column not returned from ireasons table query.";
                CpNetApi.cputilities.Log(LastError);
                return -1;
            }
            if (namecol == null)
            {
                _lasterror = "DownloadReasons: name column not returned from ireasons table query.";
                CpNetApi.cputilities.Log(LastError);
                return -1;
            }
            // The table is cleared only once the query has returned its rows. If the query fails
            // or returns no rows, the device keeps its reasons.
            Clear();
            try
            {
                foreach (DataRow aRow in rtable.FieldValues.Rows)
                {
                    string reason = (string)aRow[reasoncol];
                    // Every row with a non-blank code is saved with no check for repeats, so a
                    // code listed twice on the server gives two local rows.
                    if (reason.Length > 0)
                    {
                        Reason reasonrec = new Reason();
                        reasonrec.ReasonCode = reason;
                        reasonrec.Name = (string)aRow[namecol];
                        SaveElement<Reason>(reasonrec);
                    }
                }
                // Runs after the server rows, so a server-supplied "N" keeps its own name. Only
                // when none came is "New Inventory" added, taking the next Id after the downloaded
                // rows.
                Reason newreason = FindReason("N");
                if (newreason == null)
                {
                    newreason = new Reason();
                    newreason.ReasonCode = "N";
                    newreason.Name = "New Inventory";
                    SaveElement(newreason);
                }
            }
            catch (Exception ex)
            {
                // An exception here comes after Clear, so the table keeps only the reasons saved
                // before the failing row.
                _lasterror = "DownloadReasons: Exception thrown while processing rows: " + ex.Message;
                CpNetApi.cputilities.Log(LastError);
                return -1;
            }

            return 0;
        }
    }
}
