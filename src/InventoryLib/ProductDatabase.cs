using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GalleDor.InventoryLib
{
    /// <summary>
    /// Wraps the Products.db3 file; every query runs under the shared locker so calls from several
    /// threads never interleave on the one connection.
    /// </summary>
    public class ProductDatabase : BaseDatabase
    {
        /// <summary>
        /// Creates the database connection and makes sure tables
        /// Products exists.  Note that it will be created only
        /// The first time this method is called.
        /// </summary>
        public ProductDatabase(string dbpath) : base(Path.Combine(dbpath, "Products.db3"))
        {
            CreateTable<Product>();
        }

        /// <summary>
        /// Empties the Product table and restarts its numbering, so the next inserted row gets Id 1
        /// again.
        /// </summary>
        public void Clear()
        {
            lock (locker)
            {
                // Rows must go before the sequence reset; resetting first would leave live rows
                // whose ids the next inserts could collide with.
                DeleteAll<Product>();
                // Reset the auto-increment value to 1.
                Execute("update sqlite_sequence set seq = 0 where name = 'Product';");
            }
        }

        /// <summary>
        /// Returns a list of all products in the database.
        /// Remember that the returned list is a copy, and changes made to the items
        /// in the list will NOT automatically update the corresponding items in the
        /// database.
        /// </summary>
        public IEnumerable<Product> GetAllProducts()
        {
            lock (locker)
            {
                return (from i in Table<Product>() select i).ToList();
            }
        }

        /// <summary>
        /// Returns the product in the database with a specific ID.
        /// </summary>
        public Product GetProduct(int id)
        {
            lock (locker)
            {
                // Returns null when no row has this Id; the following check does not change that
                // result.
                var result = Table<Product>().FirstOrDefault(y => y.Id == id);
                if (result == null) return null;
                return result;
            }
        }

        /// <summary>
        /// Returns the local ID of the product with a specific server product ID, or -1.
        /// </summary>
        public int GetProductId(string serverprodid)
        {
            lock (locker)
            {
                // When several rows share a server product id, only the first one found is used;
                // -1 means none matched.
                var result = Table<Product>().FirstOrDefault(x => x.ServerProductId == serverprodid);
                if (result == null) return -1;
                return result.Id;
            }
        }

        /// <summary>
        /// Returns the product with a specific server product ID.
        /// </summary>
        public Product FindProduct(string serverprodid)
        {
            lock (locker)
            {
                var result = Table<Product>().FirstOrDefault(y => y.ServerProductId == serverprodid);
                return result;
            }
        }

        /// <summary>
        /// Matches the plant number exactly, so a null or differently padded value finds nothing.
        /// </summary>
        public List<Product> GetProductsForPltno(string pltno)
        {
            lock (locker)
            {
                var result = Table<Product>().Where(i => i.Pltno == pltno).ToList();
                return result;
            }
        }

        public List<Product> GetFilteredProducts(string prod)
        {
            lock (locker)
            {
                // The prefix filter runs in the database, then ToList pulls the matches into
                // memory before sorting by Pltnme. An empty prefix matches every product.
                var result = Table<Product>().Where(i => i.ServerProductId.StartsWith(prod)).ToList().OrderBy(x => x.Pltnme).ToList();
                return result;
            }
        }

        /// <summary>
        /// Despite the name, this yields the server product id, or an empty string when the Id is
        /// unknown.
        /// </summary>
        public string GetProductName(int id)
        {
            lock (locker)
            {
                var result = Table<Product>().FirstOrDefault(x => x.Id == id);
                if (result == null) return "";
                return result.ServerProductId;
            }
        }

    }
}
