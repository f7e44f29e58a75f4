using CpNetApi;
using GalleDor.InventoryLib;

namespace GalleDor
{
    /// <summary>
    /// Process-wide state: the settings, the server service, the display class chosen at start,
    /// and counters of server calls.
    /// </summary>
    public static class CPGlobals
    {
        public static CPSettings Settings { get; set; }
        public static CpNetService CPServer { get; set; }

        /// <summary>"Large" or "Small", from the screen width at start.</summary>
        public static string DisplayType { get; set; }

        public static CategoryRepository CategoryRepository { get { return Repository.CategoryDB; } }
        public static LocationRepository LocationRepository { get { return Repository.LocationDB; } }
        public static LocsegRepository LocsegRepository { get { return Repository.LocsegDB; } }
        public static PlantRepository PlantRepository { get { return Repository.PlantDB; } }
        public static Prdtl2Repository Prdtl2Repository { get { return Repository.Prdtl2DB; } }
        public static ProductRepository ProductRepository { get { return Repository.ProductDB; } }
        public static ProductionTypeRepository ProductionTypeRepository { get { return Repository.ProductionTypeDB; } }
        public static ReasonRepository ReasonRepository { get { return Repository.ReasonDB; } }
        public static TransactionRepository TransactionRepository { get { return Repository.TransactionDB; } }

        public static int ServerCallCount { get; set; }
        public static int ConnectCount { get; set; }
        public static int DisconnectCount { get; set; }

        /// <summary>Feedback for a tap. This build has none to give; it must never throw.</summary>
        public static void Click()
        {
        }
    }

    /// <summary>Result of CPServer.CanConnect() when the server answers.</summary>
    public static class ConnectionError
    {
        public const int Connected = (int)ErrorCodes.Success;
    }
}
