using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GalleDor.InventoryLib
{
    /// <summary>
    /// Wraps Reasons.db3 and holds the reason-code lookups; all access goes through the shared
    /// locker.
    /// </summary>
    public class dbReasons : BaseDatabase
    {
        /// <summary>
        /// Creates the database connection and makes sure tables
        /// Reasons exists.  Note that it will be created only
        /// The first time this method is called.
        /// </summary>
        public dbReasons(string dbpath) : base(Path.Combine(dbpath, "Reasons.db3"))
        {
            CreateTable<Reason>();
        }

        /// <summary>
        /// Deletes every reason and sets the sequence back so new reasons are numbered from 1.
        /// </summary>
        public void Clear()
        {
            lock (locker)
            {
                DeleteAll<Reason>();
                // Reset the auto-increment value to 1.
                Execute("update sqlite_sequence set seq = 0 where name = 'Reason';");
            }
        }

        /// <summary>
        /// Returns a list of all reasons in the database.
        /// Remember that the returned list is a copy, and changes made to the items
        /// in the list will NOT automatically update the corresponding items in the
        /// database.
        /// </summary>
        public IEnumerable<Reason> GetAllReasons()
        {
            lock (locker)
            {
                return (from i in Table<Reason>() select i).ToList();
            }
        }

        /// <summary>
        /// Returns the reason in the database with a specific ID.
        /// </summary>
        public Reason GetReason(int id)
        {
            lock (locker)
            {
                var result = Table<Reason>().FirstOrDefault(y => y.Id == id);
                if (result == null) return null;
                return result;
            }
        }

        /// <summary>
        /// Returns the ID of the reason with a specific reason code, or -1.
        /// </summary>
        public int GetReasonId(string rc)
        {
            lock (locker)
            {
                // Reason codes are compared exactly; if codes repeat, the first match wins, and -1
                // signals no match.
                var result = Table<Reason>().FirstOrDefault(x => x.ReasonCode == rc);
                if (result == null) return -1;
                return result.Id;
            }
        }


        /// <summary>
        /// Returns the reason with a specific reason code.
        /// </summary>
        public Reason FindReason(string reasoncode)
        {
            lock (locker)
            {
                // Returns null rather than throwing when the code is not present.
                var result = Table<Reason>().FirstOrDefault(y => y.ReasonCode == reasoncode);
                return result;
            }
        }

        public string GetReasonName(int id)
        {
            lock (locker)
            {
                // An unknown Id gives an empty string, so callers can show the result without a
                // null check.
                var result = Table<Reason>().FirstOrDefault(x => x.Id == id);
                if (result == null) return "";
                return result.Name;
            }
        }

    }
}
