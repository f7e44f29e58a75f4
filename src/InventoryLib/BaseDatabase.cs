/*
 * Generic create, read, update and delete helpers over a SQLite connection, for any row type that
 * implements IHasId; every call runs inside one shared lock. SaveElement chooses the operation
 * from the item's Id: an Id of 0 or more is updated, and a negative Id is inserted. The model
 * constructors set Id to -1, so new objects are inserted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace GalleDor.InventoryLib
{
    public class BaseDatabase : SQLiteConnection
    {
        /// <summary>
        /// The lock object is static, so calls on every instance of this class and its subclasses
        /// serialize against each other.
        /// </summary>
        protected static object locker = new object();
        /// <summary>
        /// Static, so each construction overwrites it and it holds the path of the most recently
        /// constructed database.
        /// </summary>
        protected static string dbLocation;

        protected string _lasterror = "";
        public string LastError
        {
            get { return _lasterror; }
        }

        public BaseDatabase(string dbfile) : base(dbfile)
        {
            dbLocation = dbfile;
        }

        public List<T> GetElements<T>() where T : IHasId, new()
        {
            lock (locker)
            {
                return (from i in Table<T>() select i).ToList();
            }
        }

        public T GetElement<T>(int id) where T : IHasId, new()
        {
            lock (locker)
            {
                return Table<T>().FirstOrDefault(x => x.Id == id);
            }
        }

        public int SaveElement<T>(T item) where T : IHasId
        {
            lock (locker)
            {
                // For example, -1 from a fresh model goes to Insert, while 0 or a stored key goes
                // to Update and returns that same Id.
                if (item.Id >= 0)
                {
                    Update(item);
                    return item.Id;
                }
                else
                {
                    return Insert(item);
                }
            }
        }

        public int DeleteElement<T>(int id) where T : IHasId, new()
        {
            lock (locker)
            {
                return Delete<T>(id);
            }
        }

        public int Count<T>() where T : IHasId, new()
        {
            lock (locker)
            {
                return (from i in Table<T>() select i).Count();
            }
        }
    }
}
