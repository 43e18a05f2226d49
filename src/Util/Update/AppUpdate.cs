/*
 * Reads a remote release list, picks the newest version whose release time has passed, and updates
 * the application assembly and its resource files to that version. Update downloads that version's
 * definition and compares the MD5 hashes of local files against it. It downloads only the files
 * that differ into a temporary folder, and installs them only when every download arrived with the
 * expected hash. Network and parse failures become null results or an UpdateResult value instead
 * of exceptions. Callers call GetLatestReleaseDefItem first and pass its result to Update.
 */
using System;
using System.IO;
using System.Reflection;
using System.Web.Script.Serialization;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RenvaRen.Util.Extension;
using System.Threading.Tasks;

// =============================================
// パッケージ名称：AppUpdate
// 作 成 日    ：2015/12/21
// 記 事       ：アプリケーション更新関連クラス
// =============================================
namespace RenvaRen.Util.Update
{
    /// <summary>
    /// アプリケーション更新関連クラス
    /// </summary>
    internal class AppUpdate
    {
        private const string UPDATE_FILE_BASE_URL = @"https://select.vendor.example/win/";
        private const string RELEASE_DEF_JSON_URL = @"https://select.vendor.example/win/release_def.json";
        private const string VERSION_DEF_JSON_NAME = @"version_def.json";

        /// <summary>
        /// 最新のリリース定義データを取得する。
        /// 現在日時でリリースされているリソースでバージョン番号が一番大きいものを返す。
        /// </summary>
        /// <returns>ReleaseItem</returns>
        internal static async Task<ReleaseItem> GetLatestReleaseDefItem()
        {
            ReleaseItem[] resultItems = await GetReleaseDefinitions();
            if (resultItems == null)
                return null;
            // Sorting by version and taking the last released item gives the highest version
            // already released: versions 5 (released) and 6 (release time in the future) yield 5.
            // The result is null if no version is released yet.
            var latestItem = resultItems.OrderBy(t => t.version).LastOrDefault(t => t.release <= DateTime.Now);
            if (latestItem == null)
                return null;

            return latestItem;
        }

        /// <summary>
        /// リリース定義ファイルを取得
        /// </summary>
        /// <returns></returns>
        private static async Task<ReleaseItem[]> GetReleaseDefinitions()
        {
            try
            {
                using (var client = new WebClientWithTimeout())
                {
                    // The timeout is set to 20000 before each request, here and in the other
                    // downloads.
                    client.Timeout = 20000;
                    var result = await client.DownloadStringTaskAsync(RELEASE_DEF_JSON_URL);
                    // MaxJsonLength is raised to int.MaxValue so a long list does not exceed the
                    // serializer's default limit; any download or parse error returns null.
                    return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<ReleaseItem[]>(result);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="releaseItem">ReleaseItem</param>
        /// <returns>更新取得結果</returns>
        internal static async Task<Tuple<UpdateResult, VersionDefinition>> Update(ReleaseItem releaseItem)
        {
            // A null definition means the version file could not be downloaded or parsed.
            var defItem = await GetVersionDefinitions(releaseItem.version);
            if (defItem == null)
            {
                return new Tuple<UpdateResult, VersionDefinition>(UpdateResult.VersionDefFileNotFound, null);
            }

            // The trailing slash makes later relative URIs resolve inside the version folder:
            // version 12 and file a.dll give the base URL plus 12/a.dll. Without the slash, the
            // last path segment would be replaced.
            var baseUrl = new Uri(new Uri(UPDATE_FILE_BASE_URL), releaseItem.version + @"/");
            var appDataFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                Assembly.GetExecutingAssembly().GetName().Name);
            // Resources are kept in LocalApplicationData, under a folder named after the assembly.
            var resDir = Path.Combine(appDataFolder, @"Resources");

            var updatedFile = new List<ResourceItem>();
            // The running assembly is queued only if its MD5 differs from the one in the
            // definition.
            if (defItem.app != null && !CheckMD5(Application.ResourceAssembly.Location, defItem.app.md5))
            {
                updatedFile.Add(defItem.app);
            }
            if (defItem.resources != null)
            {
                foreach (var item in defItem.resources)
                {
                    // Only the file-name part is used locally, so all resources are stored
                    // directly in the Resources folder.
                    var localFile = Path.Combine(resDir, Path.GetFileName(item.file));
                    // A missing local file or a hash mismatch queues the resource.
                    if (!File.Exists(localFile) || !CheckMD5(localFile, item.md5))
                    {
                        updatedFile.Add(item);
                    }
                }
            }
            if (!updatedFile.Any())
            {
                return new Tuple<UpdateResult, VersionDefinition>(UpdateResult.NoUpdate, defItem);
            }

            var tmpDir = Path.Combine(appDataFolder, "downloadTemp");
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(resDir);
            Directory.CreateDirectory(tmpDir);

            var downloadedFilePaths = new List<string>();
            foreach (var item in updatedFile)
            {
                var tmpPath = Path.Combine(
                    tmpDir, Path.GetFileName(item.file));
                // Downloading stops at the first file that fails or does not match its hash.
                if (!(await DownloadFile(new Uri(baseUrl, item.file), tmpPath, item.md5)))
                    break;
                downloadedFilePaths.Add(tmpPath);
            }
            // Any shortfall discards all temporary files, so nothing is installed unless every
            // queued file was downloaded and verified.
            if (updatedFile.Count != downloadedFilePaths.Count)
            {
                Directory.Delete(tmpDir, true);
                return new Tuple<UpdateResult, VersionDefinition>(UpdateResult.FileDownloadFailed, defItem);
            }

            var result = UpdateResult.FileUpdated;
            foreach (var f in downloadedFilePaths)
            {
                var fileName = Path.GetFileName(f);
                if (defItem.app != null && fileName == defItem.app.file)
                {

                    // File.Move does not overwrite, so an old backup is deleted, the current
                    // assembly is renamed to .bak, and then the new file takes its place.
                    File.Delete(Application.ResourceAssembly.Location + ".bak");
                    File.Move(Application.ResourceAssembly.Location, Application.ResourceAssembly.Location + ".bak");
                    File.Move(f, Application.ResourceAssembly.Location);
                    // AppUpdated is kept even if resource files are moved later in the loop.
                    result = UpdateResult.AppUpdated;
                }
                else
                {
                    var dst = Path.Combine(resDir, Path.GetFileName(f));

                    // The old resource is deleted first for the same reason; File.Delete does not
                    // throw when the file is absent.
                    File.Delete(dst);
                    File.Move(f, dst);
                }
            }
            Directory.Delete(tmpDir, true);

            return new Tuple<UpdateResult, VersionDefinition>(result, defItem);
        }

        private static bool CheckMD5(string filePath, string expectedMD5)
        {
            // Compares the hex strings without regard to case; a null expected hash throws.
            return GetFileMD5(filePath).ToLower() == expectedMD5.ToLower();
        }

        private static string GetFileMD5(string file)
        {
            using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                using (var md5 = MD5.Create())
                {
                    // BitConverter writes uppercase hex pairs separated by dashes; removing the
                    // dashes leaves 32 characters for the 16-byte MD5.
                    return BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "");
                }
            }
        }

        private static async Task<bool> DownloadFile(Uri url, string location, string md5)
        {

            try
            {
                using (var client = new WebClientWithTimeout())
                {
                    client.Timeout = 20000;
                    await client.DownloadFileTaskAsync(url, location);
                    // A file that downloads but fails the hash check also returns false; it stays
                    // in the temporary folder until Update deletes that folder.
                    return CheckMD5(location, md5);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static async Task<VersionDefinition> GetVersionDefinitions(int version)
        {
            try
            {
                using (var client = new WebClientWithTimeout())
                {
                    // The definition file sits in the version's folder under the base URL.
                    var uri = new Uri(new Uri(UPDATE_FILE_BASE_URL), version + "/" + VERSION_DEF_JSON_NAME);
                    client.Timeout = 20000;
                    var result = await client.DownloadStringTaskAsync(uri);
                    return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<VersionDefinition>(result);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Outcome of Update; VersionDefFileNotFound is the only result paired with a null
        /// definition.
        /// </summary>
        internal enum UpdateResult
        {
            VersionDefFileNotFound,
            NoUpdate,
            AppUpdated,
            FileUpdated,
            FileDownloadFailed,
        }
    }

    /// <summary>
    /// One entry of the release list: a version number and the time from which that version counts
    /// as released.
    /// </summary>
    internal class ReleaseItem
    {
        public int version { get; set; }
        public DateTime release { get; set; }

    }

    /// <summary>
    /// Contents of a version's definition file: the application assembly entry, the resource
    /// entries, and a flag returned to the caller along with the result.
    /// </summary>
    internal class VersionDefinition
    {
        public ResourceItem app { get; set; }
        public ResourceItem[] resources { get; set; }
        public bool showReleaseNote { get; set; }
    }

    /// <summary>
    /// A file name relative to the version folder, and its expected MD5 in hex, which is compared
    /// without regard to case.
    /// </summary>
    internal class ResourceItem
    {
        public string file { get; set; }
        public string md5 { get; set; }
    }
}
