/*
 * Keeps Category rows in a Categories.db3 file under the given folder and looks them up by local
 * Id or by server category id. Each method holds BaseDatabase.locker while it touches the table.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Plugin.Settings.Abstractions;


namespace GalleDor.InventoryLib
{ 
    public class dbCategories : BaseDatabase
    {
        public dbCategories(string dbpath) : base(System.IO.Path.Combine(dbpath, "Categories.db3"))
        {
            // Makes sure the Category table exists before any query runs.
            this.CreateTable<Category>();
        }

        public void Clear()
        {
            lock (BaseDatabase.locker)
            {
                this.DeleteAll<Category>();
                // Resets SQLite's autoincrement counter so new Category ids start again at 1 after
                // the wipe.
                base.Execute("update sqlite_sequence set seq = 0 where name = 'Category';");
            }
        }

        public IEnumerable<Category> GetAllCategories()
        {
            lock (BaseDatabase.locker)
            {
                // ToList runs the query while the lock is still held.
                return (from i in base.Table<Category>() select i).ToList();
            }
        }

        public Category GetCategory(int id)
        {
            lock (BaseDatabase.locker)
            {
                Category cat = base.Table<Category>().FirstOrDefault(y => y.Id == id);
                if (cat == null)
                    return null;
                else
                    return cat;
            }
        }


        /// <summary>
        /// Returns -1 when no row matches; if several rows match, returns the first one's Id.
        /// </summary>
        public int GetCategoryId(string locseg)
        {
            lock (BaseDatabase.locker)
            {
                Category cat = base.Table<Category>().FirstOrDefault(x => x.ServerCategoryId == locseg);
                if (cat == null)
                    return -1;
                else
                    return cat.Id;
            }
        }

        /// <summary>
        /// Same lookup as GetCategoryId, but returns the row, or null when none matches.
        /// </summary>
        public Category FindCategory(string locsegid)
        {
            lock (BaseDatabase.locker)
            {
                Category cat = base.Table<Category>().FirstOrDefault(y => y.ServerCategoryId == locsegid);
                if (cat == null)
                    return null;
                else
                    return cat;
            }
        }

    }
}
