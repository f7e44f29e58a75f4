/*
 * Keeps a local SQLite store of products in Products.db3 under Repository.DBLocation and fills it
 * from the server report mob_getproducts3. The read methods take the shared locker from
 * BaseDatabase and query the Product table through sqlite-net. Both download methods run the
 * report and check that every expected column is present. They then build Product objects row by
 * row, adding any unknown plant through Repository.PlantDB so each product can carry a PlantId,
 * and insert the products in one transaction. DownloadProducts_BG replaces both stores, while
 * DownloadProductsForPlant_BG only adds products that are not stored yet and marks the plant as
 * done.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using SQLite;
using System.Threading;

namespace GalleDor.InventoryLib
   {
       /// <summary>
       /// Repository.ProductDB creates one instance on first use and returns that same instance on
       /// later reads, so all callers share its connection and its locker.
       /// </summary>
       public class ProductRepository : BaseDatabase
       {
            /// <summary>
            /// Path.Combine throws if Repository.DBLocation is still null, so that folder must be
            /// set before the first instance is made. CreateTable&lt;Product&gt; leaves an existing
            /// table and its rows in place.
            /// </summary>
            public ProductRepository() : base(Path.Combine(Repository.DBLocation, "Products.db3"))
            {
                CreateTable<Product>();
            }
            public int Count()
            {
                // Reading Repository.PlantDB here creates the plant repository if it does not
                // exist yet. The count itself comes from BaseDatabase.Count<Product> while the
                // lock is held.
                lock (locker)
                {
                    if (Repository.PlantDB == null)
                        return 0;
                    return base.Count<Product>();
                }
            }

            /// <summary>
            /// GetElements loads all rows first and the sort by Pltnme runs in memory afterwards.
            /// An empty table gives an empty list, never null.
            /// </summary>
            public List<Product> GetAllProducts()
            {
                lock (locker)
                {
                    return GetElements<Product>().OrderBy(x => x.Pltnme).ToList();
                }
            }
            /// <summary>
            /// Uses exact string equality on Pltno through the sqlite-net Table query, then sorts
            /// by Pltnme. An unknown plant number gives an empty list.
            /// </summary>
            public List<Product> GetProductsForPltno(string pltno)
            {
                lock (locker)
                {
                    return base.Table<Product>().Where(i => i.Pltno == pltno).OrderBy(x => x.Pltnme).ToList();
                }
            }
            public List<Product> GetFilteredProducts(string filterstring)
            {
                lock (locker)
                {
                    // GetAllProducts takes the same locker again on the same thread, which Monitor
                    // allows, so this nested call does not block.
                    List<Product> products = GetAllProducts();
                    // A null or empty filter returns the full list unchanged, still sorted by
                    // Pltnme.
                    if (!string.IsNullOrEmpty(filterstring))
                    {
                        List<Product> filteredlist = new List<Product>();
                        foreach (Product prod in products)
                        {
                            // Matching is a substring test on ServerProductId that ignores case
                            // under the current culture. For example, the filter "ab" keeps both
                            // "XAB12" and "ab7".
                            if (prod.ServerProductId.Contains(filterstring, System.StringComparison.CurrentCultureIgnoreCase))
                                filteredlist.Add(prod);
                        }
                        // A filtered result is re-sorted by ServerProductId rather than Pltnme, so
                        // the two matches above come back as "ab7" and then "XAB12".
                        products = filteredlist.OrderBy(x => x.ServerProductId).ToList();
                    }
                    return products;
                }
            }

            /// <summary>
            /// Looks up a product by its local Id and returns null when no row has that Id.
            /// </summary>
            public Product GetProduct(int id)
            {
                lock (locker)
                {
                    return base.Table<Product>().FirstOrDefault(y => y.Id == id);
                }
            }

            /// <summary>
            /// Exact match on the server product code, returning the first row or null.
            /// DownloadProductsForPlant_BG uses it to skip codes that are already stored.
            /// </summary>
            public Product FindProduct(string serverprodid)
            {
                lock (locker)
                {
                    return base.Table<Product>().FirstOrDefault(y => y.ServerProductId == serverprodid);
                }
            }

            /// <summary>
            /// Returns the product's ServerProductId, not Pltnme or ProdDescr. An unknown Id gives
            /// an empty string.
            /// </summary>
            public string GetProductName(int id)
            {
                lock (locker)
                {
                    Product prod = base.Table<Product>().FirstOrDefault(x => x.Id == id);
                    if (prod == null)
                        return "";
                    return prod.ServerProductId;
                }
            }

            /// <summary>
            /// The reverse of GetProductName: it returns the local Id for a server code, or -1 when
            /// the code is not stored, so callers test for a negative value rather than null.
            /// </summary>
            public int GetProductId(string serverprodid)
            {
                lock (locker)
                {
                    Product prod = base.Table<Product>().FirstOrDefault(x => x.ServerProductId == serverprodid);
                    if (prod == null)
                        return -1;
                    return prod.Id;
                }
            }

            /// <summary>
            /// Passes the product straight to BaseDatabase.SaveElement and returns its result
            /// unchanged. No lock is taken at this level.
            /// </summary>
            public int SaveProduct(Product prod)
            {
                return SaveElement(prod);
            }

            /// <summary>
            /// Deletes every product, then resets the table's row in SQLite's sqlite_sequence so
            /// AUTOINCREMENT Ids start over. After Clear, the next inserted product gets Id 1
            /// instead of continuing from the old highest Id. Both steps run under one lock, so no
            /// read sees the table between them.
            /// </summary>
            public void Clear()
            {
                lock (locker)
                {
                    base.DeleteAll<Product>();
                    this.Execute("update sqlite_sequence set seq = 0 where name = 'Product';");
                }
            }

            /// <summary>
            /// Replaces the whole product list. Returns 0 on success and -1 when the report fails,
            /// has no prods table, or a row throws. Returns -2 when one of the eight required
            /// columns is missing, and -9 when the token is cancelled. Every failure sets
            /// _lasterror and logs it. Nothing local is touched until all eight columns have been
            /// found.
            /// </summary>
            public int DownloadProducts_BG(CancellationTokenSource cancelTokenSrc)
            {
                // Load all products at one time
                CpNetApi.ReportResult res = null;
                string rptid = "";
                Dictionary<string, string> rptparams = new Dictionary<string, string>();
                // Unlike the per-plant download, no PLTNO parameter is sent, so the report is not
                // limited to one plant.
                rptparams["CPWRITER"] = "1";
                rptparams["HEADER"] = "yes";
                rptid = "mob_getproducts3";
                res = CPGlobals.CPServer.RunReport("cl", "mob_getproducts3", "", rptparams);
                // Cancellation is checked only after RunReport returns, so a slow report is not
                // interrupted. A cancel during it still returns -9 before any local data changes.
                if (cancelTokenSrc.IsCancellationRequested)
                {
                    _lasterror = "DownloadProducts: Operation cancelled by user.";
                    CpNetApi.cputilities.Log(_lasterror);
                    return -9;
                }

                if (res == null)
                {
                    _lasterror = "DownloadProducts: Error running " + rptid + ", result is null";
                    CpNetApi.cputilities.Log(LastError);
                    return -1;
                }
                // Only a non-empty ErrorMessage counts as a report failure. Any text there returns
                // -1 with the message appended.
                if (res.ErrorMessage.Length > 0)
                {
                    _lasterror = "DownloadProducts: RunReport of " + rptid + " failed for mob_getproducts3:\n" +
                                  res.ErrorMessage;
                    CpNetApi.cputilities.Log(LastError);
                    return -1;
                }

                // Only the table named prods is read from the result.
                CpNetApi.CP_RESULT rtable = res.GetTable("prods");
                if (rtable == null)
                {
                    _lasterror = "DownloadProducts: Error loading list table from " + rptid + ", result is null";
                    CpNetApi.cputilities.Log(LastError);
                    return -1;
                }
                // Verify the correct columns are in the results
                DataColumn prodcol = rtable.ColumnByFieldname("product");
                DataColumn pltnocol = rtable.ColumnByFieldname("pltno");
                DataColumn pltnmecol = rtable.ColumnByFieldname("pltnme");
                DataColumn genuscol = rtable.ColumnByFieldname("genus");
                DataColumn proddescrcol = rtable.ColumnByFieldname("proddesc");
                DataColumn sizecol = rtable.ColumnByFieldname("size");
                DataColumn typecol = rtable.ColumnByFieldname("type");
                DataColumn gradecol = rtable.ColumnByFieldname("grade");

                // The checks run in the order product, pltno, pltnme, genus, proddesc, size, type,
                // grade, and the first missing column returns -2.
                if (prodcol == null)
                {
                    _lasterror = "DownloadProducts: product column not found in list dataset in mob_getinventory3.";
                    CpNetApi.cputilities.Log(LastError);
                    return -2;
                }
                if (pltnocol == null)
                {
                    _lasterror = "DownloadProducts: pltno column not found in list dataset in mob_getinventory3.";
                    CpNetApi.cputilities.Log(LastError);
                    return -2;
                }
                if (pltnmecol == null)
                {
                    _lasterror = "DownloadProducts: pltnme column not found in list dataset in mob_getinventory3.";
                    CpNetApi.cputilities.Log(LastError);
                    return -2;
                }
                if (genuscol == null)
                {
                    _lasterror = "DownloadProducts: genus column not found in list dataset in mob_getinventory3.";
                    CpNetApi.cputilities.Log(LastError);
                    return -2;
                }
                if (proddescrcol == null)
                {
                    _lasterror = "DownloadProducts: proddesc column not found in list dataset in mob_getinventory3.";
                    CpNetApi.cputilities.Log(LastError);
                    return -2;
                }
                if (sizecol == null)
                {
                    _lasterror = "DownloadProducts: size column not found in list dataset in mob_getinventory3.";
                    CpNetApi.cputilities.Log(LastError);
                    return -2;
                }
                if (typecol == null)
                {
                    _lasterror = "DownloadProducts: type column not found in list dataset in mob_getinventory3.";
                    CpNetApi.cputilities.Log(LastError);
                    return -2;
                }
                if (gradecol == null)
                {
                    _lasterror = "DownloadProducts: grade column not found in list dataset in mob_getinventory3.";
                    CpNetApi.cputilities.Log(LastError);
                    return -2;
                }

                // Both the plant and product stores are emptied once the report is in hand. A
                // failed download before this point leaves them as they were.
                Repository.PlantDB.Clear();
                Clear();

                Product prod = null;
                List<Product> prodlist = new List<Product>();
                // Read after PlantDB.Clear, so it holds whatever plants remain after that call.
                // Plants added in the loop are appended here, so each plant number is looked up in
                // memory and saved only once.
                List<Plant> plantlist = Repository.PlantDB.GetAllPlants();
                if (plantlist == null)
                    plantlist = new List<Plant>();
                try
                {
                    foreach (DataRow aRow in rtable.FieldValues.Rows)
                    {
                        // A row with a blank product code is skipped.
                        string prodval = (string)aRow[prodcol];
                        // Each cell is cast straight to string, so a DBNull value throws
                        // InvalidCastException and the catch below ends the whole download with
                        // -1.
                        if (prodval.Length > 0)
                        {
                            // When a code has already been seen in this download, the earlier
                            // object is reused and its fields overwritten, so the last row for a
                            // code wins. For example, two rows for code P1 with sizes 4 and 6
                            // leave one product with size 6.
                            prod = prodlist.FirstOrDefault(y => y.ServerProductId == prodval);
                            if (prod == null)
                                prod = new Product();
                            prod.ServerProductId = (string)aRow[prodcol];
                            prod.Pltno = (string)aRow[pltnocol];
                            prod.Pltnme = (string)aRow[pltnmecol];
                            prod.Genus = (string)aRow[genuscol];
                            prod.ProdDescr = (string)aRow[proddescrcol];
                            prod.Size = (string)aRow[sizecol];
                            prod.Type = (string)aRow[typecol];
                            prod.Grade = (string)aRow[gradecol];
                        }
                        else
                            continue;

                        // Add a plant (if not already in the plant database)
                        Plant plant = plantlist.Find(x => x.Pltno == prod.Pltno);
                        // The first product seen for a plant number supplies that plant's name and
                        // genus. Later rows with the same plant number do not change them.
                        if (plant == null)    // Add new plant
                        {
                            plant = new Plant();
                            plant.Pltno = prod.Pltno;
                            plant.Pltnme = prod.Pltnme;
                            plant.Genus = prod.Genus;
                            Repository.PlantDB.SavePlant(plant);
                            plantlist.Add(plant);
                        }

                        // Takes the Id the plant holds after SavePlant. For a plant added earlier
                        // in this loop, that is the same object kept in plantlist.
                        prod.PlantId = plant.Id;
                        // A product code repeated by the server is listed once.
                        if (!prodlist.Contains(prod))
                            prodlist.Add(prod);

                        // A cancel here returns before InsertAll, so no products from this run are
                        // written. Both stores were already cleared, and the plants saved so far
                        // remain.
                        if (cancelTokenSrc.IsCancellationRequested)
                        {
                            _lasterror = "DownloadProducts: Operation cancelled by user.";
                            CpNetApi.cputilities.Log(LastError);
                            return -9;
                        }
                    }
                    // An empty list skips the insert, so a report whose rows all have blank codes
                    // still returns 0 with an empty product table.
                    if (prodlist.Count > 0)
                    {
                        // The whole list is inserted by one call inside RunInTransaction. If it
                        // throws, the catch below returns -1.
                        base.RunInTransaction(() =>
                        {
                            base.InsertAll(prodlist, true);
                        });
                    }
                }
                catch (Exception ex)
                {
                    _lasterror = "DownloadProducts: Exception thrown while processsing rows: " + ex.Message;
                    CpNetApi.cputilities.Log(LastError);
                    return -1;
                }

                return 0;
            }

            /// <summary>
            /// Adds one plant's products without clearing anything. Returns 0 at once when
            /// plant.ProductsDownloaded is already set; otherwise it uses the same -1, -2 and -9
            /// codes as DownloadProducts_BG. Only success sets the flag and saves the plant, so a
            /// failed or cancelled call leaves the flag unset and the next call runs the report
            /// again.
            /// </summary>
            public int DownloadProductsForPlant_BG(Plant plant, CancellationTokenSource cancelTokenSrc)
            {
                if (plant.ProductsDownloaded)
                    return 0;

                // Load all products at one time
                CpNetApi.ReportResult res = null;
                string rptid = "";
                Dictionary<string, string> rptparams = new Dictionary<string, string>();
                rptparams["CPWRITER"] = "1";
                rptparams["HEADER"] = "yes";
                // PLTNO limits the report to this plant's number.
                rptparams["PLTNO"] = plant.Pltno;
                rptid = "mob_getproducts3";
                // The report's wall-clock time is logged as minutes, seconds and hundredths. A
                // 65.25 s run logs "RunReport: 01:05.25", and hours are not shown.
                DateTime startTime = DateTime.Now;
                res = CPGlobals.CPServer.RunReport("cl", "mob_getproducts3", "", rptparams);
                DateTime endTime = DateTime.Now;
                TimeSpan runtime = endTime.Subtract(startTime);
                CpNetApi.cputilities.Log("RunReport: " + runtime.ToString(@"mm\:ss\.ff"));

                if (cancelTokenSrc.IsCancellationRequested)
                {
                    _lasterror = "DownloadProducts: Operation cancelled by user.";
                    CpNetApi.cputilities.Log(LastError);
                    return -9;
                }


                if (res == null)
                {
                    _lasterror = "DownloadProducts: Error running " + rptid + ", result is null";
                    // The server's own LastError is appended only when it is non-empty, to record
                    // the underlying cause alongside the report message.
                    if (CPGlobals.CPServer.LastError.Length > 0)
                        _lasterror += ("\nCPServer LastError: " + CPGlobals.CPServer.LastError);
                    CpNetApi.cputilities.Log(LastError);
                    return -1;
                }
                if (res.ErrorMessage.Length > 0)
                {
                    _lasterror = "DownloadProducts: RunReport of " + rptid + " failed for mob_getproducts3:\n" + res.ErrorMessage;
                    if (CPGlobals.CPServer.LastError.Length > 0)
                        _lasterror += ("\nCPServer LastError: " + CPGlobals.CPServer.LastError);
                    CpNetApi.cputilities.Log(LastError);
                    return -1;
                }

                CpNetApi.CP_RESULT rtable = res.GetTable("prods");
                if (rtable == null)
                {
                    _lasterror = "DownloadProducts: Error loading prods table from " + rptid + ", result is null";
                    CpNetApi.cputilities.Log(LastError);
                    return -1;
                }
                // Verify the correct columns are in the results
                DataColumn prodcol = rtable.ColumnByFieldname("product");
                DataColumn pltnocol = rtable.ColumnByFieldname("pltno");
                DataColumn pltnmecol = rtable.ColumnByFieldname("pltnme");
                DataColumn genuscol = rtable.ColumnByFieldname("genus");
                DataColumn proddescrcol = rtable.ColumnByFieldname("proddesc");
                DataColumn sizecol = rtable.ColumnByFieldname("size");
                DataColumn typecol = rtable.ColumnByFieldname("type");
                DataColumn gradecol = rtable.ColumnByFieldname("grade");
                // This download requires twelve columns in all: the eight of the full download
                // plus sizename, typename, gradename and upc. A report lacking any of them returns
                // -2.
                DataColumn sizenamecol = rtable.ColumnByFieldname("sizename");
                DataColumn typenamecol = rtable.ColumnByFieldname("typename");
                DataColumn gradenamecol = rtable.ColumnByFieldname("gradename");
                DataColumn upccol = rtable.ColumnByFieldname("upc");

                if (prodcol == null)
                {
                    _lasterror = "DownloadProducts: product column not found in prods dataset in mob_getproducts3.";
                    CpNetApi.cputilities.Log(LastError);
                    return -2;
                }
                if (pltnocol == null)
                {
                    _lasterror = "DownloadProducts: pltno column not found in prods dataset in mob_getproducts3.";
                    CpNetApi.cputilities.Log(LastError);
                    return -2;
                }
                if (pltnmecol == null)
                {
                    _lasterror = "DownloadProducts: pltnme column not found in prods dataset in mob_getproducts3.";
                    CpNetApi.cputilities.Log(LastError);
                    return -2;
                }
                if (genuscol == null)
                {
                    _lasterror = "DownloadProducts: genus column not found in prods dataset in mob_getproducts3.";
                    CpNetApi.cputilities.Log(LastError);
                    return -2;
                }
                if (proddescrcol == null)
                {
                    _lasterror = "DownloadProducts: proddesc column not found in prods dataset in mob_getproducts3.";
                    CpNetApi.cputilities.Log(LastError);
                    return -2;
                }
                if (sizecol == null)
                {
                    _lasterror = "DownloadProducts: size column not found in prods dataset in mob_getproducts3.";
                    CpNetApi.cputilities.Log(LastError);
                    return -2;
                }
                if (typecol == null)
                {
                    _lasterror = "DownloadProducts: type column not found in prods dataset in mob_getproducts3.";
                    CpNetApi.cputilities.Log(LastError);
                    return -2;
                }
                if (gradecol == null)
                {
                    _lasterror = "DownloadProducts: grade column not found in prods dataset in mob_getproducts3.";
                    CpNetApi.cputilities.Log(LastError);
                    return -2;
                }
                if (sizenamecol == null)
                {
                    _lasterror = "DownloadProducts: sizename column not found in prods dataset in mob_getproducts3.";
                    CpNetApi.cputilities.Log(LastError);
                    return -2;
                }
                if (typenamecol == null)
                {
                    _lasterror = "DownloadProducts: typename column not found in prods dataset in mob_getproducts3.";
                    CpNetApi.cputilities.Log(LastError);
                    return -2;
                }
                if (gradenamecol == null)
                {
                    _lasterror = "DownloadProducts: gradename column not found in prods dataset in mob_getproducts3.";
                    CpNetApi.cputilities.Log(LastError);
                    return -2;
                }
                if (upccol == null)
                {
                    _lasterror = "DownloadProducts: upc column not found in prods dataset in mob_getproducts3.";
                    CpNetApi.cputilities.Log(LastError);
                    return -2;
                }

                Product prod = null;
                List<Product> prodlist = new List<Product>();
                // Plants are not cleared first, so this list starts with every stored plant, and a
                // plant number already known is reused rather than saved again.
                List<Plant> plantlist = Repository.PlantDB.GetAllPlants();
                if (plantlist == null)
                    plantlist = new List<Plant>();
                startTime = DateTime.Now;
                // cnt starts at 1 and rises once for each row with a product code, so the logged
                // count is one more than those rows. For example, 250 such rows log "251
                // iterations".
                int cnt = 1;
                try
                {
                    foreach (DataRow aRow in rtable.FieldValues.Rows)
                    {
                        string prodval = (string)aRow[prodcol];
                        if (prodval.Length > 0)
                        {
                            // As in the full download, a code seen again in this run updates the
                            // object already in prodlist, so its last row wins.
                            prod = prodlist.FirstOrDefault(y => y.ServerProductId == prodval);
                            if (prod == null)
                                prod = new Product();
                            prod.ServerProductId = (string)aRow[prodcol];
                            prod.Pltno = (string)aRow[pltnocol];
                            prod.Pltnme = (string)aRow[pltnmecol];
                            prod.Genus = (string)aRow[genuscol];
                            prod.ProdDescr = (string)aRow[proddescrcol];
                            prod.Size = (string)aRow[sizecol];
                            prod.Type = (string)aRow[typecol];
                            prod.Grade = (string)aRow[gradecol];
                        }
                        else
                            continue;

                        // Add a plant (if not already in the plant database)
                        Plant plt = plantlist.Find(x => x.Pltno == prod.Pltno);
                        if (plt == null)    // Add new plant
                        {
                            plt = new Plant();
                            plt.Pltno = prod.Pltno;
                            plt.Pltnme = prod.Pltnme;
                            plt.Genus = prod.Genus;
                            Repository.PlantDB.SavePlant(plt);
                            plantlist.Add(plt);
                        }

                        prod.PlantId = plt.Id;
                        // A code already in the local store is skipped, so the existing product
                        // keeps its stored fields and Id. FindProduct takes the lock once per row.
                        if (FindProduct(prod.ServerProductId) == null && !prodlist.Contains(prod))
                            prodlist.Add(prod);
                        cnt++;

                        // Cancelling here returns before the insert and before the flag is set,
                        // though plants saved during the loop stay.
                        if (cancelTokenSrc.IsCancellationRequested)
                        {
                            _lasterror = "DownloadProducts: Operation cancelled by user.";
                            CpNetApi.cputilities.Log(LastError);
                            return -9;
                        }
                    }
                    if (prodlist.Count > 0)
                    {
                        base.RunInTransaction(() =>
                        {
                            base.InsertAll(prodlist, true);
                        });
                    }
                }
                catch (Exception ex)
                {
                    _lasterror = "DownloadProducts: Exception thrown while processing rows: " + ex.Message;
                    CpNetApi.cputilities.Log(LastError);
                    return -1;
                }
                // startTime was reset before the loop, so this measures only the row loop and the
                // insert, not the report.
                endTime = DateTime.Now;
                runtime = endTime.Subtract(startTime);
                CpNetApi.cputilities.Log("\n\n\nLoop time: " + runtime.ToString(@"mm\:ss\.ff") + " for " + cnt.ToString() + " iterations.\n\n\n");

                // Also reached when every code was already stored and nothing was inserted, so
                // such a plant is still marked as done.
                plant.ProductsDownloaded = true;
                Repository.PlantDB.SavePlant(plant);

                return 0;
            }


       }
   }
