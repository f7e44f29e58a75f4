/*
 * Holds ProductionType rows in Ptypes.db3 under the given folder and looks them up by Id or by Pnt
 * code. Each call takes the shared locker around its table read. The constructor creates the table
 * before any lookup.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GalleDor.InventoryLib;

public class dbProductionTypes : BaseDatabase
{
	public dbProductionTypes(string dbpath) : base(Path.Combine(dbpath, "Ptypes.db3"))
	{
		CreateTable<ProductionType>();
	}

	public void Clear()
	{
		lock (locker)
		{
			DeleteAll<ProductionType>();
			Execute("update sqlite_sequence set seq = 0 where name = 'ProductionType';");
		}
	}

	public IEnumerable<ProductionType> GetAllProductionTypes()
	{
		lock (locker)
		{
			return Table<ProductionType>().Select(i => i).ToList();
		}
	}

	public ProductionType GetProductionType(int id)
	{
		lock (locker)
		{
			ProductionType? i = Table<ProductionType>().FirstOrDefault(y => y.Id == id);
			// Returns null when no row has this id, even though the return type is non-nullable,
			// so callers must check.
			if (i == null)
				return null!;
			return i;
		}
	}

	public ProductionType FindProductionType(string pntid)
	{
		lock (locker)
		{
			ProductionType? i = Table<ProductionType>().FirstOrDefault(y => y.Pnt == pntid);
			if (i == null)
				return null!;
			return i;
		}
	}

	public string GetProductionTypeName(int id)
	{
		lock (locker)
		{
			ProductionType? i = Table<ProductionType>().FirstOrDefault(x => x.Id == id);
			// Both name overloads return the Description, or an empty string when no row matches.
			if (i == null)
				return "";
			return i.Description;
		}
	}

	public string GetProductionTypeName(string pnt)
	{
		lock (locker)
		{
			ProductionType? i = Table<ProductionType>().FirstOrDefault(x => x.Pnt == pnt);
			if (i == null)
				return "";
			return i.Description;
		}
	}
}
