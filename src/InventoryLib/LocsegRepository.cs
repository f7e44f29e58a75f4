/*
 * Mirrors the server's locsegs table into a local Locsegs.db3 store and maps between local Ids,
 * server locseg codes and display names. DownloadLocsegs_BG follows the same steps as the location
 * download: query, check for rows and columns, clear, then save each row. The read methods take
 * the inherited locker and copy results to lists inside it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;

using SQLite;
using Xamarin.Forms;
using Xamarin.Essentials;
using CpNetApi;


namespace GalleDor.InventoryLib
{
    public class LocsegRepository : BaseDatabase
    {
        public LocsegRepository() : base(Path.Combine(Repository.DBLocation, "Locsegs.db3"))
        {
            CreateTable<Locseg>();
        }
        public void Clear()
        {
            lock (locker)
            {
                this.DeleteAll<Locseg>();
                // Resets the Locseg autoincrement counter so the next saved row gets Id 1 again;
                // ServerLocsegId, not Id, is the value carried over from the server.
                this.Execute("update sqlite_sequence set seq = 0 where name = 'Locseg';");
            }
        }
        public IEnumerable<Locseg> GetAllLocsegs()
        {
            lock (locker)
            {
                return (from i in Table<Locseg>() select i).ToList();
            }
        }
        public Locseg GetLocseg(int id)
        {
            lock (locker)
            {
                return Table<Locseg>().FirstOrDefault(y => y.Id == id);
            }
        }
        public int GetLocsegId(string locseg)
        {
            lock (locker)
            {
                // Looks up by the server code and returns the local Id, or -1 when that code is
                // not stored.
                var i = Table<Locseg>().FirstOrDefault(x => x.ServerLocsegId == locseg);
                if (i == null)
                {
                    return -1;
                }
                return i.Id;
            }
        }
        public Locseg FindLocseg(string locsegid)
        {
            lock (locker)
            {
                return Table<Locseg>().FirstOrDefault(y => y.ServerLocsegId == locsegid);
            }
        }
        public string GetLocsegName(int id)
        {
            lock (locker)
            {
                var i = Table<Locseg>().FirstOrDefault(x => x.Id == id);
                if (i == null)
                {
                    return "";
                }

                // Returns the row's ServerLocsegId, not its Name; a missing Id yields an empty
                // string.
                return i.ServerLocsegId;
            }
        }

        /// <summary>
        /// Chooser list of the locsegs: Code is the ServerLocsegId, DisplayName the name.
        /// </summary>
        public NameValueList GetLocsegList()
        {
            NameValueList li = new NameValueList();
            // Sorted by Name in memory after GetAllLocsegs has copied the rows under the lock.
            foreach (Locseg ls in GetAllLocsegs().OrderBy(x => x.Name))
            {
                li.Add(new CodeNamePair() { Code = ls.ServerLocsegId, DisplayName = ls.Name });
            }
            return li;
        }
    
        public int DownloadLocsegs_BG()
        {
            _lasterror = "";

            string strsql = "SELECT `locseg`,`name` FROM `locsegs` ORDER BY `name`";

            CP_RESULT _listobj = CPGlobals.CPServer.Query(strsql);
            // A null result or no rows returns -1 before Clear, leaving the stored locsegs
            // untouched; the server's LastError is appended when it has one.
            if (_listobj == null || _listobj.RowCount <= 0)
            {
                _lasterror = "DownloadLocsegs: No rows were returned from query: " + strsql;
                if (CPGlobals.CPServer.LastError.Length > 0)
                {
                    _lasterror += "\nCPServer LastError: " + CPGlobals.CPServer.LastError;
                }
                cputilities.Log(_lasterror);
                return -1;
            }

            DataColumn _idxlocseg = _listobj.ColumnByFieldname("locseg");
            DataColumn _idxname = _listobj.ColumnByFieldname("name");
            if (_idxlocseg == null || _idxname == null)
            {
                _lasterror = "DownloadLocsegs: locseg or name column not returned from locsegs query.";
                cputilities.Log(_lasterror);
                return -1;
            }

            // Clear runs only after both columns were found, so a result lacking either field
            // never empties the table.
            Clear();
            try
            {
                foreach (DataRow _row in _listobj.FieldValues.Rows)
                {
                    Locseg ls = new Locseg();
                    // A DBNull in either column fails the string cast; the catch returns -1 and
                    // logs the message.
                    ls.ServerLocsegId = (string)_row[_idxlocseg];
                    ls.Name = (string)_row[_idxname];
                    SaveElement<Locseg>(ls);
                }
            }
            catch (Exception _e)
            {
                _lasterror = "DownloadLocsegs: Exception thrown while processing rows: " + _e.Message;
                cputilities.Log(_lasterror);
                return -1;
            }
            return 0;
        }
    }
}
