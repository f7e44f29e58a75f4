using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GalleDor.InventoryLib
{
    /// <summary>
    /// Wraps Transactions.db3; reads and deletes share the one locker with the other methods.
    /// </summary>
    public class TransactionRepository : BaseDatabase
    {
        /// <summary>
        /// Creates the database connection and makes sure tables
        /// Transactions exists.  Note that it will be created only
        /// The first time this method is called.
        /// </summary>
        public TransactionRepository() : base(Path.Combine(Repository.DBLocation, "Transactions.db3"))
        {
            CreateTable<Transaction>();
        }

        public void Clear()
        {
            lock (locker)
            {
                DeleteAll<Transaction>();
                // Reset the auto-increment value to 1.
                Execute("update sqlite_sequence set seq = 0 where name = 'Transaction';");
            }
        }

        /// <summary>
        /// Deletes only the transactions whose FromPrdtl2Id equals id, one row at a time.
        /// </summary>
        public void Clear(int id)
        {
            lock (locker)
            {
                // Matches are copied to a list first so the table is not enumerated while rows are
                // being deleted.
                var items = Table<Transaction>().Where(i => i.FromPrdtl2Id == id).ToList();
                foreach (var i in items)
                {
                    DeleteElement<Transaction>(i.Id);
                }
                // Numbering is reset only when the table ends up empty; with rows left, a reset
                // could hand out ids already in use.
                if (Count<Transaction>() == 0)
                {
                    // Reset the auto-increment value to 1.
                    Execute("update sqlite_sequence set seq = 0 where name = 'Transaction';");
                }
            }
        }

        /// <summary>
        /// Counts without taking the locker, and any failure is reported as 0, so 0 can mean either
        /// empty or unreadable.
        /// </summary>
        public int Count()
        {
            int result = 0;
            try
            {
                result = Count<Transaction>();
            }
            catch (Exception)
            {

            }
            return result;
        }


        /// <summary>
        /// Returns a list of all transactions in the database.
        /// Remember that the returned list is a copy, and changes made to the items
        /// in the list will NOT automatically update the corresponding items in the
        /// database.
        /// </summary>
        public IEnumerable<Transaction> GetAllTransactions()
        {
            lock (locker)
            {
                return (from i in Table<Transaction>() select i).ToList();
            }
        }
        /// <summary>
        /// With txtype null or empty every transaction for the id is returned; otherwise the type
        /// must match exactly.
        /// </summary>
        public List<Transaction> GetTransactionsForPrdtl2(int id, string txtype = null)
        {
            lock (locker)
            {
                var result = default(List<Transaction>);
                if (string.IsNullOrEmpty(txtype))
                {
                    result = Table<Transaction>().Where(i => i.FromPrdtl2Id == id).ToList();
                }
                else
                {
                    result = Table<Transaction>().Where(i => i.FromPrdtl2Id == id && i.TransType == txtype).ToList();
                }
                return result;
            }
        }

        /// <summary>
        /// Returns the transaction in the database with a specific ID.
        /// </summary>
        public Transaction GetTransaction(int id)
        {
            lock (locker)
            {
                var result = Table<Transaction>().FirstOrDefault(y => y.Id == id);
                if (result == null) return null;
                return result;
            }
        }
    }
}
