using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenvaRen.Tests
{
    /// <summary>
    /// Points LocalApplicationData (XDG_DATA_HOME, which only Mono honours: the set-up stops
    /// elsewhere) at a temporary folder, so the program's files never touch the real profile,
    /// and fills it with the program's own start-up copy of its data files
    /// (StartUp.CopyResourceFiles; Main goes on to WPF).
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string DataHome = Path.Combine(Path.GetTempPath(), "RenvaRenTests-" + Guid.NewGuid().ToString("N"));

        static TestEnvironment()
        {
            if (Type.GetType("Mono.Runtime") == null)
            {
                throw new InvalidOperationException("The tests run under Mono only: only Mono takes LocalApplicationData from XDG_DATA_HOME, so elsewhere they would change the real profile's RenvaRen files.");
            }
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
            Directory.CreateDirectory(AppDir);
            typeof(StartUp).GetMethod("CopyResourceFiles", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        /// <summary>Makes sure the static set-up above has run.</summary>
        public static void Prepare()
        {
        }

        /// <summary>LocalApplicationData\RenvaRen, as the program builds it.</summary>
        public static string AppDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RenvaRen");

        /// <summary>The path the program uses for a file named like @"Resources\UserDef.json".</summary>
        public static string AppFile(string relativePath) => Path.Combine(AppDir, relativePath);

        /// <summary>The program's source folder, for the keys its code asks for.</summary>
        public static string SourceDir
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "src", "RenvaRen.csproj")))
                {
                    dir = dir.Parent;
                }
                return Path.Combine(dir.FullName, "src");
            }
        }

        /// <summary>Every .cs and .xaml file of the program.</summary>
        public static string[] SourceTexts => Directory.GetFiles(SourceDir, "*.*", SearchOption.AllDirectories)
            .Where(t => (t.EndsWith(".cs") || t.EndsWith(".xaml")) && !t.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar))
            .Select(File.ReadAllText).ToArray();

        /// <summary>A fresh empty folder for a test's own files.</summary>
        public static string NewWorkDir()
        {
            var dir = Path.Combine(DataHome, "work-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
