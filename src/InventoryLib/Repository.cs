/*
 * Holds one shared instance of each local repository and downloads the server tables into them in
 * a fixed order. Each property creates its repository on first read and returns the same object
 * after that. InitializeRepository builds all of them at once and replaces any that already exist.
 * DBLocation must be set before either path is used, because ProductRepository,
 * ProductionTypeRepository and ReasonRepository build their file paths from it.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace GalleDor.InventoryLib
{
   public static class Repository
   {
        /// <summary>
        /// Folder holding the .db3 files. Path.Combine in those constructors throws while it is
        /// still null.
        /// </summary>
        public static string DBLocation;
        private static CategoryRepository _categorydb;
        private static LocationRepository _locationdb;
        private static LocsegRepository _locsegdb;
        private static PlantRepository _plantdb;
        private static Prdtl2Repository _prdtl2db;
        private static ProductRepository _productdb;
        private static ProductionTypeRepository _productiontypedb;
        private static ReasonRepository _reasondb;
        private static TransactionRepository _transactiondb;
        private static NotesRepository _notesdb;
        /// <summary>
        /// Created on the first read and the same instance returned on every later read. The other
        /// properties below follow the same pattern.
        /// </summary>
        public static CategoryRepository CategoryDB
       {
            get
            {
                if (_categorydb == null) _categorydb = new CategoryRepository();
                return _categorydb;
            }
        }
        public static LocationRepository LocationDB
        {
            get
           {
                if (_locationdb == null) _locationdb = new LocationRepository();
                return _locationdb;
            }
        }
        public static LocsegRepository LocsegDB
        {
            get
            {
                if (_locsegdb == null) _locsegdb = new LocsegRepository();
                return _locsegdb;
            }
        }
        public static PlantRepository PlantDB
        {
            get
                {
                    if (_plantdb == null) _plantdb = new PlantRepository();
                    return _plantdb;
                }
            }
        public static Prdtl2Repository Prdtl2DB
        {
           get
                {
                    if (_prdtl2db == null) _prdtl2db = new Prdtl2Repository();
                    return _prdtl2db;
                }
            }
        public static ProductRepository ProductDB
        {
            get
            {
                if (_productdb == null) _productdb = new ProductRepository();
                return _productdb;
            }
        }
        public static ProductionTypeRepository ProductionTypeDB
        {
            get
                    {
                        if (_productiontypedb == null) _productiontypedb = new ProductionTypeRepository();
                        return _productiontypedb;
            }
        }
        public static ReasonRepository ReasonDB
        {
            get
            {
                if (_reasondb == null) _reasondb = new ReasonRepository();
                return _reasondb;
            }
        }
        public static TransactionRepository TransactionDB
        {
            get
                {
                    if (_transactiondb == null) _transactiondb = new TransactionRepository();
                    return _transactiondb;
                }
        }
        public static NotesRepository NotesDB
        {
            get
               {
                    if (_notesdb == null) _notesdb = new NotesRepository();
                    return _notesdb;
                }
        }

        /// <summary>
        /// Assigns a new instance to every field, so references taken earlier from the properties
        /// still point at the old objects.
        /// </summary>
        public static void InitializeRepository()
        {
            _categorydb = new CategoryRepository();
            _locationdb = new LocationRepository();
            _locsegdb = new LocsegRepository();
            _plantdb = new PlantRepository();
            _prdtl2db = new Prdtl2Repository();
            _transactiondb = new TransactionRepository();
            _productdb = new ProductRepository();
            _productiontypedb = new ProductionTypeRepository();
            _reasondb = new ReasonRepository();
            _notesdb = new NotesRepository();
        }
    
        /// <summary>
        /// Downloads every table in the order the later ones need, stopping at the first that
        /// fails: "" when all came, otherwise that repository's LastError.
        /// </summary>
        public static string DownloadAll_BG(CancellationTokenSource cancelTokenSrc)
        {
            // Reading each property while building the list creates any repository not made yet,
            // and the method groups bind to those instances. Each download is paired with its own
            // repository, so a failure's message is read from that same object's LastError. Only
            // the two lambdas pass the token on; the other downloads cannot see it and can only be
            // stopped between steps.
            var steps = new List<(BaseDatabase, Func<int>)>
            {
                (ReasonDB, ReasonDB.DownloadReasons_BG),
                (CategoryDB, CategoryDB.DownloadCategories_BG),
                (ProductionTypeDB, ProductionTypeDB.DownloadProductionTypes_BG),
                (PlantDB, () => PlantDB.DownloadPlants_BG(cancelTokenSrc)),
                (LocsegDB, LocsegDB.DownloadLocsegs_BG),
                (LocationDB, LocationDB.DownloadLocations_BG),
                (Prdtl2DB, () => Prdtl2DB.DownloadPrdtl2s_BG(cancelTokenSrc))
            };
            foreach (var (db, download) in steps)
            {
                // Cancellation is checked only before each step, so a step that is already running
                // is not stopped here.
                if (cancelTokenSrc.IsCancellationRequested)
                    return "Download cancelled by user.";
                // Any negative code stops the sequence. For example, if CategoryDB's download
                // returns -1, the production types, plants and later steps are not attempted, and
                // CategoryDB.LastError is returned.
                if (download() < 0)
                    return db.LastError;
            }
            return "";
        }
    }
}
