/*
 * Checks ProjectData's upgrade of version 0 Windows projects and the Mac-format test on a file's
 * opening bytes. It also checks Unicode composition of stored paths and the invalid-character
 * check for names.
 */
using System.Collections.Generic;
using System.IO;
using RenvaRen.Data;
using RenvaRen.Data.Project;
using RenvaRen.Util.Extension;
using Xunit;

namespace RenvaRen.Tests
{
    public class ProjectDataTests
    {
        [Fact]
        public void VersionZeroMovesEveryFlagAndEnumUpByOne()
        {
            var project = new ProjectData
            {
                Version = 0,
                FilterOption = eFilterOption.None | eFilterOption.Rating4 | eFilterOption.Unsorted,
                ImageFiles = new List<ProjectImageData> { new ProjectImageData { Path = "a.jpg", Angle = (eRotationAngle)0, Label = (eColorLabel)2 } },
            };

            // The conversion reports true when it changed the project. The filter flags are
            // checked after conversion, as are one image's angle and label.
            Assert.True(project.ConvertVersionIfNeeds(false));
            Assert.Equal(eFilterOption.None | eFilterOption.Rating5 | eFilterOption.Rating1 | eFilterOption.Folder, project.FilterOption);
            Assert.Equal(eRotationAngle.Degree0, project.ImageFiles[0].Angle);
            Assert.Equal(eColorLabel.Green, project.ImageFiles[0].Label);
        }

        [Fact]
        public void CurrentOtherAndMacProjectsAreLeftAlone()
        {
            // The current version, version 1 and a Mac project at version 0 are all returned
            // untouched, with false.
            foreach (var (version, isMac) in new[] { (ProjectData.CURRENT_VERSION, false), (1, false), (0, true) })
            {
                var project = new ProjectData { Version = version, FilterOption = eFilterOption.Rating4, ImageFiles = new List<ProjectImageData>() };
                Assert.False(project.ConvertVersionIfNeeds(isMac));
                Assert.Equal(eFilterOption.Rating4, project.FilterOption);
            }
        }

        [Fact]
        public void MacDataStartsWithABraceAndABareNewline()
        {
            var dir = TestEnvironment.NewWorkDir();
            File.WriteAllText(Path.Combine(dir, "mac.evi"), "{\n}");
            File.WriteAllText(Path.Combine(dir, "win.evi"), "{\r\n}");

            // A file opening with a brace and a bare LF counts as Mac data, one with CRLF does
            // not, and a missing file yields false.
            Assert.True(ProjectData.IsMacData(Path.Combine(dir, "mac.evi")));
            Assert.False(ProjectData.IsMacData(Path.Combine(dir, "win.evi")));
            Assert.False(ProjectData.IsMacData(Path.Combine(dir, "missing.evi")));
        }

        [Fact]
        public void NormalizeFileNameComposesEveryStoredPath()
        {
            // The first string is か followed by the combining voiced mark U+3099, and the second
            // is the single composed character が.
            string decomposed = "/写真/か\u3099.jpg", composed = "/写真/が.jpg";
            var project = new ProjectData
            {
                ImageFiles = new List<ProjectImageData> { new ProjectImageData { Path = decomposed } },
                Folder = new ProjectFolderData
                {
                    FolderList = new List<ProjectFolderItem> { new ProjectFolderItem { Name = "A", PhotoList = new List<string> { decomposed } } },
                    AttachFileList = new List<string> { decomposed },
                },
            };

            project.NormalizeFileName();

            Assert.Equal(composed, project.ImageFiles[0].Path);
            Assert.Equal(composed, project.Folder.FolderList[0].PhotoList[0]);
            // Image paths, folder photo lists and attach files are all composed.
            Assert.Equal(composed, project.Folder.AttachFileList[0]);
        }

        [Fact]
        public void NamesWithPathOrListCharactersAreRefused()
        {
            Assert.False("第1章 旅行".ContainsInvalidChar());
            // Spaces and digits pass, while a slash is refused.
            Assert.True("a/b".ContainsInvalidChar());
        }
    }
}
