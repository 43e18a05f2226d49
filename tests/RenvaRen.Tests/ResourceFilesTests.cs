/*
 * Checks that the data files copied at start-up read back the way the program reads them. String
 * keys and setting keys are found by scanning the program's .cs and .xaml source text with regular
 * expressions and are then looked up one by one. Other tests load the preset folders and album
 * templates, pin down album page folder naming with fixed inputs, and build a digital order zip in
 * a fresh work folder. Every test first goes through TestEnvironment, so the files live in a
 * temporary LocalApplicationData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Configuration;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using RenvaRen.Data;
using RenvaRen.Data.AbmLinkage;
using RenvaRen.Data.Folder;
using RenvaRen.Data.Photo;
using RenvaRen.Manager;
using RenvaRen.Util;
using RenvaRen.Util.Extension;
using Xunit;

namespace RenvaRen.Tests
{
    /// <summary>
    /// The data files StartUp copies to LocalApplicationData, read the way the program reads them.
    /// </summary>
    public class ResourceFilesTests
    {
        public ResourceFilesTests()
        {
            // Touching TestEnvironment here makes its static set-up run before any test reads a
            // data file.
            TestEnvironment.Prepare();
        }

        [Fact]
        public void EveryStringKeyTheCodeAsksForIsPresent()
        {
            // Whatever an unknown key returns is taken as the "missing" answer, so any real key
            // that returns the same text counts as absent.
            var fallback = AppWords.GetString("IDS_NO_SUCH_KEY");
            // The word boundaries keep IDS_ inside a longer identifier from matching; each key is
            // checked once however often it appears.
            var keys = TestEnvironment.SourceTexts.SelectMany(t => Regex.Matches(t, @"\bIDS_[A-Z0-9_]+\b").Cast<Match>()).Select(t => t.Value).Distinct().ToArray();

            Assert.Empty(keys.Where(t => AppWords.GetString(t) == fallback));
            // These strings are required to pass ContainsInvalidChar; the attach-file one is used
            // below as a folder name inside the order zip.
            foreach (var key in new[] { "IDS_IMAGE_COPY_SUFFIX", "IDS_ORDER_RECEIPT_ORDER_INFO", "IDS_ORDER_RECEIPT_ATTACH_FILE", "IDS_DIGITAL_RECEIPT_TEXT_FILE_NAME", "IDS_INDEXBOOK_RECEIPT_TEXT_FILE_NAME" })
            {
                Assert.False(AppWords.GetString(key).ContainsInvalidChar(), key);
            }
            Assert.True(Uri.IsWellFormedUriString(AppWords.GetString("IDS_HELP_HOWTO_URL"), UriKind.Absolute));
        }

        [Fact]
        public void EverySettingReadsAsItsCallersParseIt()
        {
            // The first pattern takes the call's argument list only when it holds no parentheses;
            // the second takes each quoted upper-case literal in it. For example,
            // ConfigManager.GetIntValue("THUMBNAIL_IMAGE_SIZE") gives ("Int",
            // "THUMBNAIL_IMAGE_SIZE"), while a key built at run time is not picked up.
            var uses = TestEnvironment.SourceTexts
                .SelectMany(t => Regex.Matches(t, @"ConfigManager\.Get(Int|String|Boolean)Value\(([^()]*)\)").Cast<Match>())
                .SelectMany(m => Regex.Matches(m.Groups[2].Value, "\"([A-Z0-9_]+)\"").Cast<Match>().Select(k => (type: m.Groups[1].Value, key: k.Groups[1].Value)))
                .Distinct().ToArray();

            foreach (var (type, key) in uses)
            {
                switch (type)
                {
                    // Int and Boolean reads pass as long as they throw nothing; only string reads
                    // are checked for null.
                    case "Int": ConfigManager.GetIntValue(key); break;
                    case "Boolean": ConfigManager.GetBooleanValue(key); break;
                    default: Assert.NotNull(ConfigManager.GetStringValue(key)); break;
                }
            }

            Assert.True(Enum.IsDefined(typeof(eThumbnailSize), ConfigManager.GetIntValue("THUMBNAIL_IMAGE_SIZE")));
            Assert.True(Enum.IsDefined(typeof(eThumbnailSize), ConfigManager.GetIntValue("SORTING_IMAGE_SIZE")));
            Assert.True(Enum.IsDefined(typeof(eThumbnailSortType), ConfigManager.GetIntValue("THUMBNAIL_SORT_TYPE")));
            Assert.True(Enum.IsDefined(typeof(eThumbnailSortOrder), ConfigManager.GetIntValue("THUMBNAIL_SORT_ORDER")));
            Assert.True(Enum.IsDefined(typeof(eColorTheme), ConfigManager.GetIntValue("APP_COLOR_THEME_TYPE")));

            // The colour settings' defaults are the colours the colour dialog resets to.
            foreach (var name in new[] { "PreviewPanel", "SelectPanel", "ThumbnailPanel", "PanelBorder", "SelectBorder" })
            {
                // "PreviewPanel" becomes "Preview_Panel", then "PREVIEW_PANEL_COLOR".
                var key = Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", "_").ToUpperInvariant() + "_COLOR";
                // Reads the DefaultSettingValue attribute of the property, e.g.
                // SettingPreviewPanelColor.
                var setting = typeof(Properties.Settings).GetProperty("Setting" + name + "Color").GetCustomAttribute<DefaultSettingValueAttribute>().Value;
                // Requires "#" followed by exactly eight upper-case hex digits.
                Assert.Matches("^#[0-9A-F]{8}$", setting);
                Assert.Equal(setting, ConfigManager.GetStringValue(key));
            }
        }

        [Fact]
        public void PresetsLoadWithOneIndexBookTemplate()
        {
            var manager = new FolderDataManager();
            var presets = manager.PresetFolderNames.Select(t => manager.GetFolderData(true, t)).ToArray();

            Assert.All(presets, t => Assert.True(t.IsPresetFolder));
            Assert.Equal(presets.Length, presets.Select(t => t.GUID).Distinct().Count());
            // Exactly one preset may be the index folder, and it must hold a single subfolder.
            Assert.Single(presets, t => t.IsIndexFolder && t.FolderList.Count == 1);
            Assert.Contains(presets, t => !t.IsIndexFolder && t.FolderList.Any());
        }

        [Fact]
        public void AlbumTemplatesLoadAndGiveFolderNames()
        {
            var templates = new AbmTemplateManager().TemplateList;

            Assert.NotEmpty(templates);
            foreach (var template in templates)
            {
                Assert.NotNull(template.PageCountList);
                // An empty PageCountList gives 0 here, and, as the next test shows, 0 pages yields
                // only the fixed names.
                Assert.DoesNotContain(template.GetFolderNames(template.PageCountList.FirstOrDefault()), t => t.ContainsInvalidChar());
            }
        }

        [Fact]
        public void AlbumFolderNamesFollowThePageRules()
        {
            var item = new AbmItemData { FolderNameList = new List<string> { "表紙" }, PageCountList = new List<int> { 4 } };
            // Four pages from 1 give two two-page folders after the fixed name; zero pages give
            // the fixed name alone.
            Assert.Equal(new[] { "表紙", "001-002", "003-004" }, item.GetFolderNames(4));
            Assert.Equal(new[] { "表紙" }, item.GetFolderNames(0));

            item.PageZeroStart = true;
            // Counting from 0, the last page 4 is paired with 000.
            Assert.Equal(new[] { "表紙", "000-001", "002-003", "004-000" }, item.GetFolderNames(4));
            Assert.Equal(new[] { "表紙", "000-001", "002-003" }, item.GetFolderNames(3));

            item.PageSuffix = "P";
            // With a suffix, each page gets its own folder, "1P" and "2P".
            Assert.Equal(new[] { "表紙", "1P", "2P" }, item.GetFolderNames(2));
        }

        [Fact]
        public async Task TheDigitalOrderZipHoldsSanitizedFoldersAndTheAttachedFiles()
        {
            var dir = TestEnvironment.NewWorkDir();
            // Each file's content is its own name, so every file is non-empty.
            string Write(string name) { var path = Path.Combine(dir, name); File.WriteAllText(path, name); return path; }
            var folder = FolderDataManagerTests.Template("旅行", "第1章.海", "空");
            folder.FolderList[0].PhotoList.Add(new PhotoData(Write("a.jpg")));
            folder.AttachFileList.Add(new AttachFile(Write("memo.txt")));
            var archiver = new OrderZipArchiver { ZipFilePath = Path.Combine(dir, "order.zip") };

            await archiver.CreateOrderZipForDigital(folder, (total, saved) => false);

            using (var zip = Ionic.Zip.ZipFile.Read(archiver.ZipFilePath))
            {
                var attachFolder = AppWords.GetString("IDS_ORDER_RECEIPT_ATTACH_FILE");
                // The zip may hold only the photo under the subfolder name, with the period turned
                // into "_", and the attached file under the attach folder; no other entries are
                // allowed.
                Assert.Equal(new[] { "第1章_海/a.jpg", attachFolder + "/memo.txt" }.OrderBy(t => t), zip.EntryFileNames.OrderBy(t => t));
            }
            Assert.True(archiver.DeleteOrderZip());
            Assert.False(File.Exists(archiver.ZipFilePath));

            // A callback returning true stops the build, which must surface as a
            // TaskCanceledException or a type derived from it.
            await Assert.ThrowsAnyAsync<TaskCanceledException>(() => archiver.CreateOrderZipForDigital(folder, (total, saved) => true));
        }
    }
}
