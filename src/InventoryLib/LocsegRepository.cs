using System.Collections.Generic;
using System.Linq;
using System.IO;

using SQLite;
using Xamarin.Forms;
using Xamarin.Essentials;


namespace GalleDor.InventoryLib
{
    /// <summary>
    /// Local store for Locseg rows in Locsegs.db3, mapping server segment ids to local row ids.
    /// </summary>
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
                // Resets numbering so local ids start again at 1 after a clear.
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
                var i = Table<Locseg>().FirstOrDefault(y => y.Id == id);
                if (i == null)
                {
                    return null;
                }
                return i;
            }
        }
        /// <summary>
        /// Matches on ServerLocsegId and returns -1 when there is no match.
        /// </summary>
        public int GetLocsegId(string locseg)
        {
            lock (locker)
            {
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
                var i = Table<Locseg>().FirstOrDefault(y => y.ServerLocsegId == locsegid);
                if (i == null)
                {
                    return null;
                }
                return i;
            }
        }
        /// <summary>
        /// Returns the server id string as the display name, or an empty string for an unknown
        /// local id.
        /// </summary>
        public string GetLocsegName(int id)
        {
            lock (locker)
            {
                var i = Table<Locseg>().FirstOrDefault(x => x.Id == id);
                if (i == null)
                {
                    return "";
                }

                return i.ServerLocsegId;
            }
        }
    }
}
