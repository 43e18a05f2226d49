using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenvaRen.Tests
{
    /// <summary>
    /// Points LocalApplicationData (XDG_DATA_HOME under Mono) at a temporary folder, so the
    /// program's files never touch the real profile.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string DataHome = Path.Combine(Path.GetTempPath(), "RenvaRenTests-" + Guid.NewGuid().ToString("N"));

        static TestEnvironment()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
            Directory.CreateDirectory(AppDir);
        }

        /// <summary>LocalApplicationData\RenvaRen, as the program builds it.</summary>
        public static string AppDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RenvaRen");

        /// <summary>The path the program uses for a file named like @"Resources\UserDef.json".</summary>
        public static string AppFile(string relativePath) => Path.Combine(AppDir, relativePath);

        /// <summary>A fresh empty folder for a test's own files.</summary>
        public static string NewWorkDir()
        {
            var dir = Path.Combine(DataHome, "work-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
