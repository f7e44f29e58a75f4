using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The repositories are shared by the whole program, as in the app.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalleDor.Tests
{
    static class TestSetup
    {
        // The settings file and the local tables live in the personal folder: give the tests
        // their own.
        [ModuleInitializer]
        internal static void UseOwnHome()
        {
            string home = Path.Combine(Path.GetTempPath(), "galledor-tests-" + Environment.ProcessId);
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
        }

        // What App.InitializeGlobals sets up, without the pages.
        internal static void Globals()
        {
            CPGlobals.Settings = new CPSettings();
            CPGlobals.CPServer = CpNetApi.CpNetService.InitializeService(CPGlobals.Settings);
            InventoryLib.Repository.DBLocation = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            InventoryLib.Repository.InitializeRepository();
        }
    }
}
