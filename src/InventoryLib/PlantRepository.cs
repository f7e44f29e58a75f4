using System;
using System.IO;
using SQLite;
using Xamarin.Essentials;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using GalleDor.InventoryLib;
using System.Collections.ObjectModel;
using CpNetApi;
using Acr.UserDialogs;
using Xamarin.Forms;
using System.Threading;

namespace GalleDor.InventoryLib
{
    public class PlantRepository : BaseDatabase
    {
        public PlantRepository() : base (Path.Combine(Repository.DBLocation, "Plants.db3"))
        {
            //let SQLite know about the classes that compose tables in this database
            CreateTable<Plant>();
        }

        public int Count()
        {
            return base.Count<Plant>();
        }

        public void Clear()
        {
            // Both steps run under the same lock, so no reader can see rows deleted while the
            // sequence is still old.
            lock (locker)
            {
                //first clear out the table...
                DeleteAll<Plant>();

                //...then reset the autoid sequence because we don't our rows
                //to increment forever
                Execute("update sqlite_sequence set seq = 0 where name = 'Plant';");
            }
        }

        public Plant FindPlant(string pltno)
        {
            lock (locker)
            {
                // FirstOrDefault returns null when no plant has this number. When numbers repeat,
                // it returns whichever match is read first.
                return Table<Plant>().Where(p => p.Pltno == pltno).FirstOrDefault();
            }
        }

        public Plant FindPlantByName(string pltnme)
        {
            lock (locker)
            {
                return Table<Plant>().Where(p => p.Pltnme == pltnme).FirstOrDefault();
            }
        }

        public Plant GetPlant(int id)
        {
            lock(locker)
            {
                return Table<Plant>().Where(x => x.Id == id).FirstOrDefault();
            }
        }

        public void SavePlant(Plant plt)
        {
            SaveElement<Plant>(plt);
            return;
        }

        public void LoadPlantList(List<Plant> pltlist)
        {
            RunInTransaction(() =>
            {
                // InsertAll's second argument asks for its own transaction, which here is nested
                // inside RunInTransaction.
                this.InsertAll(pltlist, true);
            });
        }

        public void GetAllPlants(ref ObservableCollection<Plant> pltlist)
        {
            // The caller's collection is emptied first, so it always ends up holding exactly the
            // table's rows, sorted.
            pltlist.Clear();
            List<Plant> plants = GetElements<Plant>();

            //sort the list by Plant name using a Comparison<T> that returns
            //the name of the Plant in the list
            plants.Sort(new Comparison<Plant>((x, y) => String.Compare(x.Pltnme, y.Pltnme, StringComparison.Ordinal)));

            foreach (Plant plant in plants)
                pltlist.Add(plant);

            return;
        }

        public List<Plant> GetAllPlants()
        {
            List<Plant> plants = GetElements<Plant>();

            //sort the list by Plant name using a Comparison<T> that returns
            //the name of the Plant in the list
            plants.Sort(new Comparison<Plant>((x, y) => String.Compare(x.Pltnme, y.Pltnme, StringComparison.Ordinal)));

            return plants;
        }

        public List<string> GetAllPlantNames()
        {
            lock (locker)
            {
                // OrderBy uses the current culture's comparer here, so this order can differ from
                // the ordinal order used in GetAllPlants.
                List<Plant> sorted = GetElements<Plant>().OrderBy<Plant, string>(x => x.Pltnme).ToList<Plant>();
                List<string> names = new List<string>();
                foreach (Plant plt in sorted)
                {
                    names.Add(plt.Pltnme);
                }
                return names;
            }
        }

        public List<Plant> GetFilteredPlants(string filterstring)
        {
            lock(locker)
            {
                List<Plant> plts = Repository.PlantDB.GetAllPlants();
                // A null or empty filter returns every plant in ordinal name order. Any other
                // filter returns matches re-sorted by the culture comparer.
                if(!String.IsNullOrEmpty(filterstring))
                {
                    List<Plant> filtered = new List<Plant>();
                    foreach (Plant plt in plts)
                    {
                        // The match is a case-insensitive substring, so "ros" matches "Rose" and
                        // "Primrose".
                        if (plt.Pltnme.Contains(filterstring, StringComparison.CurrentCultureIgnoreCase))
                        {
                            filtered.Add(plt);
                        }
                    }

                    plts = filtered.OrderBy<Plant, string>(x => x.Pltnme).ToList<Plant>();
                }
                return plts;
            }
        }

        public List<Plant> GetPlantsByGenus(string genus)
        {
            lock (locker)
            {
                List<Plant> plants = Repository.PlantDB.GetAllPlants();
                if (!String.IsNullOrEmpty(genus))
                {
                    List<Plant> filtered = new List<Plant>();
                    foreach (Plant plt in plants)
                    {
                        if (plt.Genus.Contains(genus, StringComparison.CurrentCultureIgnoreCase))
                        {
                            filtered.Add(plt);
                        }
                    }

                    // The filtered result is ordered by genus, not by name. The unfiltered result
                    // stays in name order.
                    plants = filtered.OrderBy<Plant, string>(x => x.Genus).ToList<Plant>();
                }
                return plants;
            }
        }

        //GetPlantStringsByGenus is similar to GetPlantsByGenus, but works
        //with a list of Strings instead of Plant objects. This is useful data
        //for the GenusNumPad, which uses a list of strings to populate its
        //ListView.
        public List<string> GetPlantStringsByGenus(string genus)
        {
            lock (locker)
            {
                List<string> names = null;
                // With no genus this returns the names of all plants, ordered by name and not by
                // genus.
                if (String.IsNullOrEmpty(genus))
                {
                    names = GetAllPlantNames();
                }
                else
                {
                    names = new List<string>();
                    //we need the names of all Plants whose genus matches the current genus
                    List<Plant> plants = Table<Plant>().Where(i => i.Genus.Contains(genus, StringComparison.CurrentCultureIgnoreCase)).ToList();
                    foreach (Plant plt in plants.OrderBy<Plant, string>(x => x.Genus).ToList<Plant>())
                    {
                        names.Add(plt.Pltnme);
                    }
                }
                return names;
            }
        }


        //Download takes a token that it will check after querying the CP Server and populating
        //the data table it received. If the token has been cancelled, the Download method will
        //return -9.
        public int DownloadPlants_BG(CancellationTokenSource cancelTokenSrc)
        {
            _lasterror = "";

            string qry = "SELECT `pltno`,`pltnme`,`genus` FROM `plants` WHERE `mobile_active`=1 ORDER BY `pltnme`";
            CP_RESULT rslt = CPGlobals.CPServer.Query(qry);
            // This is the first cancellation check, made after the server query returns. A cancel
            // during the query takes effect only here.
            if(cancelTokenSrc.IsCancellationRequested)
            {
                //Download has been cancelled by the user. Stop here.
                return -9;
            }
            // Result codes are 0 for success, -1 for a null result, no rows or an exception, -2
            // for a missing column, and -9 for a cancel. The reason goes in _lasterror and the
            // log.
            if (rslt == null) //This should never happen!
            {
                _lasterror = "DownloadPlants: Error loading plants table, result is null";
                if (CPGlobals.CPServer.LastError.Length > 0)
                {
                    _lasterror = _lasterror + "\nCPServer LastError: " + CPGlobals.CPServer.LastError;
                }
                cputilities.Log(_lasterror);
                return -1;
            }
            // An empty plants result is treated as an error, not as an empty catalogue.
            if (rslt.RowCount <= 0) //This should never happen either
            {
                _lasterror = "DownloadPlants: No rows returned from plants query: " + qry;
                if (CPGlobals.CPServer.LastError.Length > 0)
                {
                    _lasterror = _lasterror + "\nCPServer LastError: " + CPGlobals.CPServer.LastError;
                }
                cputilities.Log(_lasterror);
                return -1;
            }

            DataColumn pltnoCol = rslt.ColumnByFieldname("pltno");
            DataColumn pltnmeCol = rslt.ColumnByFieldname("pltnme");
            DataColumn genusCol = rslt.ColumnByFieldname("genus");
            if (pltnoCol == null) //This should never happen either!
            {
                _lasterror = "LoadPlants: pltno column not found in plants table.";
                cputilities.Log(LastError);
                return -2;
            }
            if (pltnmeCol == null)
            {
                _lasterror = "LoadPlants: pltnme column not found in plants table.";
                cputilities.Log(LastError);
                return -2;
            }
            if (genusCol == null)
            {
                _lasterror = "LoadPlants: genus column not found in plants table.";
                cputilities.Log(LastError);
                return -2;
            }

            // The table is emptied once the server's rows are in hand, so a failure or
            // cancellation above keeps the old rows.
            Clear(); //delete everything in the table now, so we can start fresh

            List<Plant> plantlist = new List<Plant>();
            // nrows counts every row visited, including those skipped for an empty pltno, and
            // starts at 1.
            int nrows = 1;
            Plant p = null;
            try
            {
                foreach (DataRow row in rslt.FieldValues.Rows)
                {
                    // A row whose pltno is empty is skipped. Its name and genus are never read.
                    string pltno = (string)row[pltnoCol];
                    if (pltno.Length > 0)
                    {
                        // When a row repeats a pltno already in the list, that Plant object is
                        // overwritten with this row's values rather than a new one being made or
                        // listed again.
                        p = plantlist.FirstOrDefault(y => y.Pltno == pltno);
                        if (p == null)
                        {
                            p = new Plant();
                        }

                        p.Pltno = (string)row[pltnoCol];
                        p.Pltnme = (string)row[pltnmeCol];
                        p.Genus = (string)row[genusCol];

                        if (!plantlist.Contains(p))
                            plantlist.Add(p);
                    }
                    nrows += 1;
                    //Download has been given a token that the User can cancel
                    if (cancelTokenSrc.IsCancellationRequested)
                    {
                        //Download has been cancelled. Return a nonzero value
                        _lasterror = "DownloadPlants: Operation cancelled by user.";
                        cputilities.Log(_lasterror);
                        return -9;
                    }

                }

                //Add the downloaded plant rows to the database
                if (plantlist.Count > 0)
                {
                    // One transaction for the whole batch means either every row is inserted or
                    // none is.
                    RunInTransaction(() =>
                    {
                        this.InsertAll(plantlist, true);
                    });

                }
            }
            catch (Exception ex)
            {
                _lasterror = ("DownloadPlants: Exception thrown while processing rows: " + ex.Message);
                cputilities.Log(LastError);
                return -1;
            }

            return 0;
        }

    }
}
