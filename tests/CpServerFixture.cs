using System;
using System.Diagnostics;
using System.IO;

namespace GalleDor.Tests
{
    /// <summary>
    /// Starts the CP server replacement once for the test run, on a free port with a fresh
    /// database, and points the settings at it.
    /// </summary>
    static class CpServerFixture
    {
        static int _port;

        public static int Port
        {
            get
            {
                if (_port == 0)
                    Start();
                return _port;
            }
        }

        static void Start()
        {
            string dll = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "stubs", "CpServer", "bin",
                new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0", "CpServer.dll");
            string db = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "cp.db");
            File.Delete(db);
            var server = Process.Start(new ProcessStartInfo("dotnet") { ArgumentList = { dll, "0", db }, RedirectStandardOutput = true });
            AppDomain.CurrentDomain.ProcessExit += (s, e) => server.Kill();
            string line = server.StandardOutput.ReadLine();
            _port = int.Parse(line.Split(':')[1].Split(',')[0]);
        }

        /// <summary>The app's settings for the server replacement, as a user types them.</summary>
        public static void PointSettingsAtServer(string password = "secret")
        {
            CPGlobals.Settings.ServerAddress = "127.0.0.1";
            CPGlobals.Settings.ServerPort = Port;
            CPGlobals.Settings.DatabaseName = "cp";
            CPGlobals.Settings.Username = "worker";
            CPGlobals.Settings.Password = password;
            CPGlobals.CPServer.Reset();
        }
    }
}
