/*
 * Keeps a local SQLite copy of the server's locations table and answers lookups against it.
 * DownloadLocations_BG queries the server through CPGlobals.CPServer and checks the result. It
 * then clears the local table and saves each row as a Location, and the lookup and chooser-list
 * methods read that copy afterwards. The read methods and Clear take the locker inherited from
 * BaseDatabase and finish each query inside it. Locations are keyed locally by Id, by the server's
 * code in Source, and grouped into sections by Sourcem.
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
    /// <summary>
    /// Local store for Location rows, kept in its own Locations.db3 file under Repository.DBLocation.
    /// Every access takes the shared locker so calls from different threads do not interleave on
    /// the connection.
    /// </summary>
    public class LocationRepository : BaseDatabase
    {
        /// <summary>
        /// The Location table is ensured here, before any method queries the Locations.db3 file.
        /// </summary>
        public LocationRepository() : base(Path.Combine(Repository.DBLocation, "Locations.db3"))
        {
            CreateTable<Location>();
        }

        public void Clear()
        {
            lock (locker)
            {
                this.DeleteAll<Location>();
                // Resetting the sqlite_sequence counter for Location makes the next inserted row's
                // autoincrement Id start again at 1 instead of continuing past the deleted rows.
                this.Execute("update sqlite_sequence set seq = 0 where name = 'Location';");
            }
        }

        public Location GetLocation(int id)
        {
            lock (locker)
            {
                return Table<Location>().FirstOrDefault(y => y.Id == id);
            }
        }
        public Location FindLocation(string source)
        {
            lock (locker)
            {
                return Table<Location>().FirstOrDefault(y => y.Source == source);
            }
        }

        public string GetLocationName(int lid)
        {
            lock (locker)
            {
                var i = Table<Location>().FirstOrDefault(x => x.Id == lid);
                if (i == null)
                {
                    return "";
                }

                return i.Title;
            }
        }
        public string FindLocationName(string source)
        {
            lock (locker)
            {
                var i = Table<Location>().FirstOrDefault(x => x.Source == source);
                if (i == null)
                {
                    return "";
                }

                return i.Title;
            }
        }
        public List<Location> GetAllLocations()
        {
            lock (locker)
            {
                // ToList runs the query while the lock is held; returning the deferred table query
                // would run it later, outside the lock.
                return (from i in Table<Location>() select i).ToList();
            }
        }
        public IEnumerable<Location> GetLocationsForSection(string sourcem)
        {
            lock (locker)
            {
                // Sourcem is the same key SectionDatabase looks sections up by; rows are sorted by
                // Title and copied to a list inside the lock.
                return (from i in Table<Location>() where i.Sourcem == sourcem orderby i.Title select i).ToList();
            }
        }
        public IEnumerable<Location> GetFilteredLocationsForSection(string sourcem)
        {
            lock (locker)
            {
                // Same as GetLocationsForSection but keeps only rows whose FilterFlag is true.
                return (from i in Table<Location>() where ((i.Sourcem == sourcem) && (i.FilterFlag == true)) orderby i.Title select i).ToList();
            }
        }
        /// <summary>
        /// Matches on Source, not Title. It returns -1 when nothing matches.
        /// </summary>
        public int GetLocationId(string source)
        {
            lock (locker)
            {
                var i = Table<Location>().FirstOrDefault(x => x.Source == source);
                if (i == null)
                {
                    return -1;
                }
                return i.Id;
            }
        }
    
        /// <summary>
        /// Chooser list of the locations: Code is the source code, DisplayName the title.
        /// </summary>
        public NameValueList GetLocationList()
        {
            // Passing an empty code leaves out only a location whose Source is exactly the empty
            // string, so every other location is listed.
            return GetLocationListWithout("");
        }

        /// <summary>
        /// The same list without the location whose source is the given code.
        /// </summary>
        public NameValueList GetLocationListWithout(string source)
        {
            NameValueList li = new NameValueList();
            // Sorting by Title happens in memory after GetAllLocations has copied the rows under
            // the lock. Example: with A titled Shelf and B titled Bay, passing "A" yields one
            // pair, Code B and DisplayName Bay.
            foreach (Location loc in GetAllLocations().OrderBy(x => x.Title))
            {
                if (loc.Source != source)
                {
                    li.Add(new CodeNamePair() { Code = loc.Source, DisplayName = loc.Title });
                }
            }
            return li;
        }

        public int DownloadLocations_BG()
        {
            _lasterror = "";

            string strsql = "SELECT `source`,`sourced`,`sourcem`,`title` FROM `locations` ORDER BY `title`";

            CP_RESULT _listobj = CPGlobals.CPServer.Query(strsql);
            // A null result or zero rows counts as failure and returns -1 before Clear, so the
            // stored locations stay as they were; the server's LastError is appended when it has
            // one.
            if (_listobj == null || _listobj.RowCount <= 0)
            {
                _lasterror = "DownloadLocations: No rows were returned from query: " + strsql;
                if (CPGlobals.CPServer.LastError.Length > 0)
                {
                    _lasterror += "\nCPServer LastError: " + CPGlobals.CPServer.LastError;
                }
                cputilities.Log(_lasterror);
                return -1;
            }

            DataColumn _idxsource = _listobj.ColumnByFieldname("source");
            DataColumn _idxsourced = _listobj.ColumnByFieldname("sourced");
            DataColumn _idxsourcem = _listobj.ColumnByFieldname("sourcem");
            DataColumn _idxtitle = _listobj.ColumnByFieldname("title");
            // All four columns are checked before Clear, so a result missing a field also leaves
            // the local table intact.
            if (_idxsource == null || _idxsourced == null || _idxsourcem == null || _idxtitle == null)
            {
                _lasterror = "DownloadLocations: source, sourced, sourcem or title column not returned from locations query.";
                cputilities.Log(_lasterror);
                return -1;
            }

            // As with the other tables, the old rows go once the server's rows are in hand.
            Clear();
            try
            {
                foreach (DataRow _row in _listobj.FieldValues.Rows)
                {
                    Location loc = new Location();
                    // Casting a DBNull field to string throws InvalidCastException, which the
                    // catch below turns into a logged -1 return.
                    loc.Source = (string)_row[_idxsource];
                    loc.Sourced = (string)_row[_idxsourced];
                    loc.Sourcem = (string)_row[_idxsourcem];
                    loc.Title = (string)_row[_idxtitle];
                    SaveElement<Location>(loc);
                }
            }
            catch (Exception _e)
            {
                _lasterror = "DownloadLocations: Exception thrown while processing rows: " + _e.Message;
                cputilities.Log(_lasterror);
                return -1;
            }
            // Success returns 0 with _lasterror empty; every failure path returns -1 with
            // _lasterror set and logged.
            return 0;
        }
    }
}
