/*
 * Keeps a local SQLite copy of the transaction categories from the CP server and answers lookups
 * by local id or by server id. DownloadCategories_BG queries the server and checks the result and
 * its columns, then empties the table and refills it. LoadCategories saves a supplied list inside
 * one transaction instead. Lookups that miss return a shared placeholder with Id -2, while
 * GetCategoryId returns -1. Reads are serialised on the inherited locker object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using SQLite;
using CpNetApi;
using System.Data;

namespace GalleDor.InventoryLib
{
    //	Category table:
    //		Id				AUTOINC		int, primary key
    //		ServerCategoryId    text
    //		Description		text
    public class CategoryRepository : BaseDatabase
    {
        /// <summary>
        /// This is the placeholder that FindCategory and GetCategory return on a miss. Every miss
        /// gets the same instance, so callers should test Id against -2 rather than null, and a
        /// change to it shows up on every later miss. Each new repository replaces it.
        /// </summary>
        private static Category _nullcategory;

        public CategoryRepository() : base(Path.Combine(Repository.DBLocation, "Categories.db3"))
        {
            // Creates the Category table in Categories.db3 if it is not already there.
            CreateTable<Category>(CreateFlags.None);
            _nullcategory = new Category();
            _nullcategory.Id = -2;
        }

        public Category FindCategory(string servercategoryid)
        {
            Category cat = null;
            lock (locker)
            {
                // Matches the server id exactly; if several rows share it, FirstOrDefault returns
                // just one of them.
                cat = (from y in Table<Category>() where y.ServerCategoryId == servercategoryid select y).FirstOrDefault();
            }
            if (cat == null)
            {
                return _nullcategory;
            }
            return cat;
        }

        public Category GetCategory(int id)
        {
            Category cat = null;
            lock (locker)
            {
                cat = (from y in Table<Category>() where y.Id == id select y).FirstOrDefault();
            }
            if (cat == null)
            {
                return _nullcategory;
            }
            return cat;
        }

        public List<Category> GetAllCategories()
        {
            lock (locker)
            {
                return GetElements<Category>();
            }
        }

        public NameValueList GetCategoryList()
        {
            NameValueList li = new NameValueList();

            List<Category> cats=null;
            lock (locker)
            {
                cats = GetElements<Category>();
            }
            // Each row becomes a pair in table order, with ServerCategoryId as the code and
            // Description as the text shown.
            foreach (Category cat in cats)
            {
                CodeNamePair p = new CodeNamePair();
                p.Code = cat.ServerCategoryId;
                p.DisplayName = cat.Description;
                li.Add(p);
            }
            return li;
        }

        public void Clear()
        {
            DeleteAll<Category>();
            // Resetting the sqlite_sequence entry makes the next insert get Id 1 again, so ids
            // kept from before a reload may now point to different categories.
            Execute("update sqlite_sequence set seq = 0 where name = 'Category';");
        }

        public int GetCategoryId(string servercategoryid)
        {
            lock (locker)
            {
                Category cat = Table<Category>().FirstOrDefault(x => x.ServerCategoryId == servercategoryid);
                if (cat == null)
                {
                    // -1 means not found, unlike the -2 placeholder that FindCategory and
                    // GetCategory return.
                    return -1;
                }
                return cat.Id;
            }
        }

        public void LoadCategories(List<Category> cats)
        {
            // All saves are committed together rather than row by row, and nothing is cleared
            // first.
            BeginTransaction();
            foreach(Category cat in cats)
            {
                SaveElement<Category>(cat);
            }
            Commit();
        }


        /// <summary>
        /// Returns 0 on success and -1 on any failure, with the reason in _lasterror and in the
        /// log. The rows arrive ordered by description and the table is cleared first, so new local
        /// ids run from 1 in description order.
        /// </summary>
        public int DownloadCategories_BG()
        {
            _lasterror = "";

            string strsql = "SELECT `trxcategory`,`description` FROM `trxcategories` ORDER BY `description`";

            CP_RESULT _listobj = CPGlobals.CPServer.Query(strsql);
            if (_listobj == null)
            {
                _lasterror = "DownloadCategories: Error loading trxcategories table, result is null";
                if (CPGlobals.CPServer.LastError.Length > 0)
                {
                    _lasterror += "\nCPServer LastError: " + CPGlobals.CPServer.LastError;
                }
                cputilities.Log(_lasterror);
                return -1;
            }

            // An empty result counts as a failure, so the existing local categories are kept.
            if (_listobj.RowCount <= 0)
            {
                _lasterror = "DownloadCategories: No rows were returned from query: " + strsql;
                if (CPGlobals.CPServer.LastError.Length > 0)
                {
                    _lasterror += "\nCPServer LastError: " + CPGlobals.CPServer.LastError;
                }
                cputilities.Log(LastError);
                return -1;
            }

            DataColumn _idxserverId = _listobj.ColumnByFieldname("trxcategory");
            DataColumn _idxDescription = _listobj.ColumnByFieldname("description");

            // ColumnByFieldname yields null for a missing column, and each missing column is
            // reported separately.
            if (_idxserverId == null)
            {
                _lasterror = "DownloadCategories: trxcategory column not returned from trxcategories query.";
                cputilities.Log(LastError);
                return -1;
            }
            if(_idxDescription==null)
            {
                _lasterror = "DownloadCategories: description column not returned from trxcategories query.";
                cputilities.Log(LastError);
                return -1;
            }

            // Existing rows are removed only once the server's rows are in hand, so a failure
            // above keeps them.
            Clear();
            try
            {
                foreach (System.Data.DataRow _row in _listobj.FieldValues.Rows)
                {
                    // A database null in either column fails the string cast and ends up in the
                    // catch below.
                    string servercategoryid = (string)_row[_idxserverId];
                    // Rows with an empty server id are skipped and get no local id, so for example
                    // three rows with one empty id store Ids 1 and 2.
                    if (servercategoryid.Length > 0)
                    {
                        Category _cat = new Category();
                        _cat.ServerCategoryId = servercategoryid;
                        _cat.Description = (string)_row[_idxDescription];
                        SaveElement<Category>(_cat);
                    }
                }
            }
            catch (Exception _e)
            {
                // Clear has already run and these saves are not in a transaction, so after an
                // exception the table holds only the rows saved before it.
                _lasterror = "DownloadCategories: Exception thrown while processing rows: " + _e.Message;
                cputilities.Log(LastError);
                return -1;
            }

            return 0;
        }
    }

}
