/*
 * Keeps Prdtl2 rows in Prdtl2s.db3 under the given folder and serves queries by location, id,
 * track id and change state. Every query runs under the shared locker. It raises
 * CPGlobals.Prdtl2Repository.IsLoading just before the table read and lowers it right after,
 * before returning. The constructor creates the table, which every other method relies on.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GalleDor.InventoryLib;

public class Prdtl2Database : BaseDatabase
{

    public Prdtl2Database(string dbpath) : base(Path.Combine(dbpath, "Prdtl2s.db3"))
    {
        CreateTable<Prdtl2>();
    }

    public void Clear()
    {
        lock (locker)
        {
            DeleteAll<Prdtl2>();
            // Restarts the autoincrement counter so that new rows begin again at Id 1 after the
            // delete.
            Execute("update sqlite_sequence set seq = 0 where name = 'Prdtl2';");
        }
    }

    public IEnumerable<Prdtl2> GetPrdtl2sForLocation(int sid)
    {
        lock (locker)
        {
            // The flag stays true only while ToList pulls the rows from the table.
            CPGlobals.Prdtl2Repository.IsLoading = true;
            // Rows whose RecordType is "Backup" are left out, and the rest are ordered by
            // SortString.
            var prdtls = Table<Prdtl2>().Where(i => i.SourceId == sid && i.RecordType != "Backup").OrderBy(x => x.SortString).ToList();
            CPGlobals.Prdtl2Repository.IsLoading = false;
            return prdtls;
        }
    }

    public IEnumerable<Prdtl2> GetChangedPrdtl2s()
    {
        lock (locker)
        {
            CPGlobals.Prdtl2Repository.IsLoading = true;
            // Returns only rows that are both regular records and flagged Changed.
            var prdtls = Table<Prdtl2>().Where(i => i.IsRegularRecord == true && i.Changed == true).ToList();
            CPGlobals.Prdtl2Repository.IsLoading = false;
            return prdtls;
        }
    }

    public Prdtl2 FindPrdtl2(string trackid)
    {
        lock (locker)
        {
            CPGlobals.Prdtl2Repository.IsLoading = true;
            Prdtl2 prdata = Table<Prdtl2>().FirstOrDefault(y => y.TrackId == trackid);
            CPGlobals.Prdtl2Repository.IsLoading = false;
            if (prdata == null)
                return null;
            return prdata;
        }
    }

    public string GetTrackId(int id)
    {
        lock (locker)
        {
            CPGlobals.Prdtl2Repository.IsLoading = true;
            Prdtl2 i = Table<Prdtl2>().FirstOrDefault(x => x.Id == id);
            CPGlobals.Prdtl2Repository.IsLoading = false;
            // A missing id yields an empty string rather than null.
            if (i == null)
                return "";
            return i.TrackId;
        }
    }

    public Prdtl2 GetPrdtl2(int id)
    {
        lock (locker)
        {
            CPGlobals.Prdtl2Repository.IsLoading = true;
            Prdtl2 prdata = Table<Prdtl2>().FirstOrDefault(y => y.Id == id);
            CPGlobals.Prdtl2Repository.IsLoading = false;
            if (prdata == null)
                return null;
            return prdata;
        }
    }

    public int UpdatedCount()
    {
        lock (locker)
        {
            CPGlobals.Prdtl2Repository.IsLoading = true;
            // A row counts only when its OriginalValuesId is zero or above, so negative values are
            // excluded.
            int count = Table<Prdtl2>().Where(i => i.OriginalValuesId >= 0).Count();
            CPGlobals.Prdtl2Repository.IsLoading = false;
            return count;
        }
    }

}
