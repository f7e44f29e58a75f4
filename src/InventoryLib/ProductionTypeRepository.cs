/*
 * Keeps the list of production types in Ptypes.db3 and refreshes it from the server's
 * productiontypes table through a direct SQL query. Lookups by Id or by code take the shared lock
 * and return null or an empty string when nothing matches. GetProductionTypeList turns the stored
 * rows into code and display-name pairs. DownloadProductionTypes_BG validates the query result
 * before calling Clear, then saves one row for each distinct code.
 */
using GalleDor.InventoryLib;
using SQLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace GalleDor.InventoryLib
{
    public class ProductionTypeRepository : BaseDatabase
    {
        public ProductionTypeRepository() : base(Path.Combine(Repository.DBLocation, "Ptypes.db3"))            
        {
            CreateTable<ProductionType>();
        }

        public List<ProductionType> GetProductionTypes()
        {
            return GetElements<ProductionType>();
        }
        /// <summary>
        /// Maps Pnt to Code and Description to DisplayName, in the order GetElements returns the
        /// rows. No lock is taken here.
        /// </summary>
        public NameValueList GetProductionTypeList()
        {
            NameValueList nvlist = new NameValueList();
            List<ProductionType> reclist = GetElements<ProductionType>();
            foreach (ProductionType rec in reclist)
            {
                CodeNamePair code = new CodeNamePair();
                code.Code = rec.Pnt;
                code.DisplayName = rec.Description;
                nvlist.Add(code);
            }
            return nvlist;
        }

        public ProductionType GetProductionType(int id)
        {
            lock (locker)
            {
                return base.Table<ProductionType>().FirstOrDefault(y => y.Id == id);
            }
        }
        public ProductionType FindProductionType(string pnt)
        {
            lock (locker)
            {
                return base.Table<ProductionType>().FirstOrDefault(y => y.Pnt == pnt);
            }
        }
        /// <summary>
        /// Returns the Description for a local Id, or an empty string when the Id is not stored.
        /// </summary>
        public string GetProductionTypeName(int id)
        {
            lock (locker)
            {
                ProductionType rec = base.Table<ProductionType>().FirstOrDefault(x => x.Id == id);
                if (rec == null)
                    return "";
                return rec.Description;
            }
        }
        /// <summary>
        /// Same as the Id overload but matched on the code, so an unknown or null code gives an
        /// empty string.
        /// </summary>
        public string GetProductionTypeName(string pnt)
        {
            lock (locker)
            {
                ProductionType rec = base.Table<ProductionType>().FirstOrDefault(x => x.Pnt == pnt);
                if (rec == null)
                    return "";
                return rec.Description;
            }
        }

        /// <summary>
        /// Also resets the ProductionType row in sqlite_sequence, so the next saved type gets Id 1.
        /// </summary>
        public void Clear()
        {
            lock (locker)
            {
                base.DeleteAll<ProductionType>();
                this.Execute("update sqlite_sequence set seq = 0 where name = 'ProductionType';");
            }
        }
        /// <summary>
        /// All saves run between BeginTransaction and Commit, so they are written together in one
        /// transaction rather than one per row.
        /// </summary>
        public void LoadProductionTypes(List<ProductionType> pnts)
        {
            base.BeginTransaction();
            foreach (ProductionType pnt in pnts)
                SaveElement<ProductionType>(pnt);
            base.Commit();
        }

        /// <summary>
        /// Clears the table and reloads only the types with mobile_active=1. It returns 0 on
        /// success and -1 on any failure. An empty server result also counts as failure, and
        /// leaves the local table as it was.
        /// </summary>
        public int DownloadProductionTypes_BG()
        {
            // Cleared first, so a message left over from an earlier call is not reported as this
            // call's error.
            _lasterror = "";
            string qsql = "SELECT `productiontype`,`description` FROM `productiontypes` WHERE `mobile_active`=1 ORDER BY `description`";
            CpNetApi.CP_RESULT rtable = CPGlobals.CPServer.Query(qsql);
            if (rtable == null)
            {
                _lasterror = "DownloadProductionTypes: Error loading productiontypes table, result is null";
                if (CPGlobals.CPServer.LastError.Length > 0)
                    _lasterror += ("\nCPServer LastError: " + CPGlobals.CPServer.LastError);
                CpNetApi.cputilities.Log(LastError);
                return -1;
            }
            if (rtable.RowCount <= 0)
            {
                _lasterror = "DownloadProductionTypes: no rows returned from productiontypes table query: " + qsql;
                if (CPGlobals.CPServer.LastError.Length > 0)
                    _lasterror += ("\nCPServer LastError: " + CPGlobals.CPServer.LastError);
                CpNetApi.cputilities.Log(LastError);
                return -1;
            }
            DataColumn pntcol = rtable.ColumnByFieldname("productiontype");
            DataColumn descrcol = rtable.ColumnByFieldname("description");
            // A missing column also returns -1 before Clear, so the local table is kept in that
            // case as well.
            if (pntcol == null)
            {
                _lasterror = "DownloadProductionTypes: productiontype column not returned from table query.";
                CpNetApi.cputilities.Log(LastError);
                return -1;
            }
            if (descrcol == null)
            {
                _lasterror = "DownloadProductionTypes: description column not returned from table query.";
                CpNetApi.cputilities.Log(LastError);
                return -1;
            }
            Clear();
            try
            {
                foreach (DataRow aRow in rtable.FieldValues.Rows)
                {
                    string pnt = (string)aRow[pntcol];
                    // Blank codes are skipped. A code already saved in this run is not saved
                    // again, so the first row wins. Because the query sorts by description, rows
                    // ("A","Beta") and ("A","Alpha") arrive with Alpha first, and only "Alpha" is
                    // stored.
                    if (pnt.Length > 0)
                    {
                        ProductionType pntrec = FindProductionType(pnt);
                        if (pntrec == null)
                        {
                            GetProductionTypes();
                            pntrec = new ProductionType();
                            pntrec.Pnt = pnt;
                            pntrec.Description = (string)aRow[descrcol];
                            SaveElement<ProductionType>(pntrec);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception here comes after Clear, so the table keeps only the types saved
                // before the failing row.
                _lasterror = "DownloadProductionTypes: Exception thrown while processing rows: " + ex.Message;
                CpNetApi.cputilities.Log(LastError);
                return -1;
            }

            return 0;
        }
    }
}
