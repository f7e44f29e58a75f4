using System;
using System.IO;
using System.Runtime.CompilerServices;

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
    }
}
