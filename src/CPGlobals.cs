using CpNetApi;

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
