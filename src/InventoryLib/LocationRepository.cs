using System.Collections.Generic;
using System.Linq;
using System.IO;

using SQLite;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace GalleDor.InventoryLib
{
    /// <summary>
    /// Local store for Location rows, kept in its own Locations.db3 file under Repository.DBLocation.
    /// Every access takes the shared locker so calls from different threads do not interleave on
    /// the connection.
    /// </summary>
    public class LocationRepository : BaseDatabase
    {
        public LocationRepository() : base(Path.Combine(Repository.DBLocation, "Locations.db3"))
        {
            // Creates the table on first open and leaves existing rows in place, so constructing
            // the store again keeps earlier data.
            CreateTable<Location>();
        }

        public void Clear()
        {
            lock (locker)
            {
                this.DeleteAll<Location>();
                // Restarts autoincrement numbering so ids reloaded after a clear begin again at 1.
                // This only matters when the Id column is autoincrement, since sqlite_sequence is
                // kept only for such tables.
                this.Execute("update sqlite_sequence set seq = 0 where name = 'Location';");
            }
        }

        public Location GetLocation(int id)
        {
            lock (locker)
            {
                var i = Table<Location>().FirstOrDefault(y => y.Id == id);
                if (i == null)
                {
                    return null;
                }

                return i;
            }
        }
        /// <summary>
        /// Looks up by source code rather than local id. The first match is returned if the code
        /// occurs more than once.
        /// </summary>
        public Location FindLocation(string source)
        {
            lock (locker)
            {
                var i = Table<Location>().FirstOrDefault(y => y.Source == source);
                if (i == null)
                {
                    return null;
                }

                return i;
            }
        }

        /// <summary>
        /// Returns an empty string, not null, for an unknown id, so callers can show the result
        /// directly.
        /// </summary>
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
                // ToList runs the query inside the lock, so callers get a snapshot rather than a
                // deferred query.
                return (from i in Table<Location>() select i).ToList();
            }
        }
        public IEnumerable<Location> GetLocationsForSection(string sourcem)
        {
            lock (locker)
            {
                return (from i in Table<Location>() where i.Sourcem == sourcem orderby i.Title select i).ToList();
            }
        }
        public IEnumerable<Location> GetFilteredLocationsForSection(string sourcem)
        {
            lock (locker)
            {
                // Same as the section list, but only rows flagged for filtering are included.
                return (from i in Table<Location>() where ((i.Sourcem == sourcem) && (i.FilterFlag == true)) orderby i.Title select i).ToList();
            }
        }
        /// <summary>
        /// Despite the parameter name, this matches on Source, not Title. It returns -1 when
        /// nothing matches.
        /// </summary>
        public int GetLocationId(string locname)
        {
            lock (locker)
            {
                var i = Table<Location>().FirstOrDefault(x => x.Source == locname);
                if (i == null)
                {
                    return -1;
                }
                return i.Id;
            }
        }
    }
}
