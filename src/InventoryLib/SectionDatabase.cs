/*
 * Holds Section rows in a Sections.db3 file under a directory the caller supplies, and answers
 * lookups by Sourcem, the section key, or by local Id. Each method takes the inherited locker and
 * finishes its query inside it.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;

using SQLite;

namespace GalleDor.InventoryLib
{
    public class SectionDatabase : BaseDatabase
    {

        public SectionDatabase(string dbpath) : base(Path.Combine(dbpath, "Sections.db3"))
        {
            CreateTable<Section>();
        }

        public void Clear()
        {
            lock (locker)
            {
                this.DeleteAll<Section>();
                // Resets the autoincrement counter so Ids restart at 1 after the table is emptied.
                this.Execute("update sqlite_sequence set seq = 0 where name = 'Section';");
            }
        }
        public bool Contains(string sourcem)
        {
            lock (locker)
            {
                var s = Table<Section>().FirstOrDefault(x => x.Sourcem == sourcem);
                if (s == null)
                {
                    return false;
                }

                return true;
            }
        }
        public IEnumerable<Section> GetFilteredSections()
        {
            lock (locker)
            {
                // Keeps only sections whose FilterFlag is true; GetFilteredSectionIndex returns
                // just their Sourcem keys, the value the location section queries filter on.
                return (from i in Table<Section>() where i.FilterFlag == true select i).ToList();
            }
        }
        public IEnumerable<string> GetFilteredSectionIndex()
        {
            lock (locker)
            {

                return (from i in Table<Section>() where i.FilterFlag == true select i.Sourcem).ToList();
            }
        }
        public int GetSectionId(string sourcem)
        {
            lock (locker)
            {
                var i = Table<Section>().FirstOrDefault(x => x.Sourcem == sourcem);
                if (i == null)
                {
                    // -1 means no section has this Sourcem, whereas GetSectionName returns an
                    // empty string when nothing matches.
                    return -1;
                }
                return i.Id;
            }
        }
        public string GetSectionName(int index)
        {
            lock (locker)
            {
                var i = Table<Section>().FirstOrDefault(x => x.Id == index);
                if (i == null)
                {
                    return "";
                }

                return i.Name;
            }
        }
        public string GetSectionName(string sourcem)
        {
            lock (locker)
            {
                var i = Table<Section>().FirstOrDefault(x => x.Sourcem == sourcem);
                if (i == null)
                {
                    return "";
                }

                return i.Name;
            }
        }
    }
}
