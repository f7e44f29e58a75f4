/*
 * Stores Plant rows in a Plants.db3 SQLite file under the given folder and answers lookups by id,
 * code, name and genus. Each method takes the shared locker around its table access, so calls from
 * different threads run one at a time. The constructor creates the table, which every other method
 * relies on. When a filter is null or empty, the call is handed to
 * CPGlobals.PlantRepository.GetAllPlants instead of being queried here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GalleDor.InventoryLib;

public class PlantDatabase : BaseDatabase
{
    public PlantDatabase(string dbpath) : base(Path.Combine(dbpath, "Plants.db3"))
    {
        CreateTable<Plant>();
    }

    public void Clear()
    {
        lock (locker)
        {
            DeleteAll<Plant>();
            // Resets SQLite's autoincrement counter for Plant so that, after the delete, the next
            // inserted row gets Id 1 again.
            Execute("update sqlite_sequence set seq = 0 where name = 'Plant';");
        }
    }

    public Plant GetPlant(int id)
    {
        lock (locker)
        {
            return Table<Plant>().FirstOrDefault(x => x.Id == id);
        }
    }

    public int FindPltid(string pltno)
    {
        lock (locker)
        {
            Plant? i = Table<Plant>().FirstOrDefault(x => x.Pltno == pltno);
            // An unknown Pltno gives -1, and if several rows share a Pltno only the first one
            // found counts.
            if (i == null)
                return -1;
            return i.Id;
        }
    }

    public Plant FindPlant(string pltno)
    {
        lock (locker)
        {
            return Table<Plant>().FirstOrDefault(x => x.Pltno == pltno);
        }
    }

    public Plant FindPlantByName(string pltnme)
    {
        lock (locker)
        {
            return Table<Plant>().FirstOrDefault(x => x.Pltnme == pltnme);
        }
    }

    public List<string> GetAllPlantNames()
    {
        lock (locker)
        {
            List<Plant> plants = (List<Plant>)GetElements<Plant>();
            // Names come back sorted by Pltnme, and duplicate names repeat.
            var plts = plants.OrderBy(x => x.Pltnme).ToList();
            List<string> names = new();
            foreach (Plant plant in plts)
            {
                names.Add(plant.Pltnme);
            }
            return names;
        }
    }

    public List<Plant> GetFilteredPlants(string filterstring)
    {
        lock (locker)
        {
            if (string.IsNullOrEmpty(filterstring))
            {
                return CPGlobals.PlantRepository.GetAllPlants();
            }
            else
            {
                // Case-insensitive prefix match on the name: the filter "ros" keeps "Rosemary" and
                // drops "Primrose".
                var plants = Table<Plant>().Where(i => i.Pltnme.StartsWith(filterstring, StringComparison.OrdinalIgnoreCase)).OrderBy(x => x.Pltnme).ToList();
                return plants;
            }
        }
    }

    public List<Plant> GetPlantsByGenus(string genus)
    {
        lock (locker)
        {
            if (string.IsNullOrEmpty(genus))
            {
                return CPGlobals.PlantRepository.GetAllPlants();
            }
            else
            {
                // Same prefix rule applied to Genus, but the result is still ordered by plant
                // name.
                var plants = Table<Plant>().Where(i => i.Genus.StartsWith(genus, StringComparison.OrdinalIgnoreCase)).OrderBy(x => x.Pltnme).ToList();
                return plants;
            }
        }
    }
}
