/*
 * Main makes assemblies embedded as DLL resources loadable by hooking assembly resolution,
 * extracts embedded data files into a per-user folder, and then hands control to App.Main. The
 * resolve handler and the file copy both look up manifest resources by name suffix and use the
 * first match. Files already on disk are left as they are, so only missing ones are written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace RenvaRen
{
    public class StartUp
    {
        [STAThread]
        public static void Main()
        {
            // The handler is attached first so that any assembly the runtime cannot find during
            // the later calls can still be served from embedded resources.
            AppDomain.CurrentDomain.AssemblyResolve += OnResolveAssembly;
            // Runs before App.Main so the extracted files are already in place when it is called.
            CopyResourceFiles();
            App.Main();
        }

        /// <summary>
        /// Copies the embedded resource files, if not yet present, into:
        /// <ul>
        ///     <li>	<see cref="Environment.SpecialFolder.LocalApplicationData"/>	</li>
        ///     <li>	<see cref="Assembly.GetName"/> <see cref="AssemblyName.Name"/>	</li>
        /// </ul>
        /// </summary>
        private static void CopyResourceFiles()
        {
            WriteResourceFileToAppDir("RenvaRen.Resources.Misc.Preset.json", @"Resources\Preset.json");
            WriteResourceFileToAppDir("RenvaRen.Resources.Misc.App.config", @"Resources\App.config");
            WriteResourceFileToAppDir("RenvaRen.Resources.Misc.fileicon.ico", @"Resources\fileicon.ico");
            WriteResourceFileToAppDir("RenvaRen.Resources.Misc.Resources.xml", @"Resources\Resources.xml");
            WriteResourceFileToAppDir("RenvaRen.Resources.Misc.AbmTemplates.json", @"Resources\AbmTemplates.json");
        }

        private static void WriteResourceFileToAppDir(string resource, string targetFilePath)
        {
            // Example: with the assembly named RenvaRen, the target becomes
            // LocalApplicationData\RenvaRen\Resources\Preset.json.
            string filePath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Assembly.GetExecutingAssembly().GetName().Name), targetFilePath);
            // An existing file is never overwritten, so user edits survive restarts, while a
            // deleted file is restored from the embedded copy on the next start.
            if (File.Exists(filePath))
            {
                return;
            }

            Assembly assembly = Assembly.GetExecutingAssembly();
            // Matching is by suffix, so any resource whose name ends with this string qualifies,
            // and the first one returned is used.
            IEnumerable<string> resourcenames = assembly.GetManifestResourceNames().Where(s => s.EndsWith(resource));
            if (!resourcenames.Any())
            {
                return;
            }

            string resourceName = resourcenames.First();
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    return;
                }

                // Creates the whole missing directory chain, for example the RenvaRen and
                // Resources folders, and does nothing if it already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                using (FileStream targetFileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    stream.CopyTo(targetFileStream);
                }
            }
        }

        private static Assembly OnResolveAssembly(object sender, ResolveEventArgs e)
        {
            Assembly thisAssembly = Assembly.GetExecutingAssembly();
            AssemblyName assemblyName = new AssemblyName(e.Name);
            string dllName = assemblyName.Name + ".dll";

            IEnumerable<string> resourcenames = thisAssembly.GetManifestResourceNames().Where(s => s.EndsWith(dllName));
            if (resourcenames.Any())
            {
                string resourceName = resourcenames.First();
                using (Stream stream = thisAssembly.GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                    {
                        return null;
                    }
                    // The buffer is sized to the full resource so the bytes can be loaded as an
                    // assembly image from memory.
                    byte[] block = new byte[stream.Length];
                    try
                    {
                        stream.Read(block, 0, block.Length);
                        return Assembly.Load(block);
                    }
                    catch (IOException)
                    {
                        return null;
                    }
                    catch (BadImageFormatException)
                    {
                        return null;
                    }
                }
            }
            // Returning null tells the runtime this handler cannot supply the assembly, so the
            // normal load failure follows.
            return null;
        }
    }
}
