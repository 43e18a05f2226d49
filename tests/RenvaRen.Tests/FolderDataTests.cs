/*
 * Checks that cloning a folder set gives an independent deep copy and that the photo-free clone
 * keeps only the folder structure. It also checks which folders GetFolderListForOrder returns for
 * each argument.
 */
using System.IO;
using System.Linq;
using RenvaRen.Data.Folder;
using RenvaRen.Data.Photo;
using Xunit;

namespace RenvaRen.Tests
{
    public class FolderDataTests
    {
        [Fact]
        public void CloneKeepsPhotosAndAttachFilesApartFromTheOriginal()
        {
            var attach = Path.Combine(TestEnvironment.NewWorkDir(), "memo.txt");
            File.WriteAllText(attach, "memo");
            var folder = FolderDataManagerTests.Template("旅行", "A", "B");
            var photo = new PhotoData("/photos/1.jpg");
            folder.FolderList[0].PhotoList.Add(photo);
            // The same photo sits in two folders, and TotalCount still counts it once.
            folder.FolderList[1].PhotoList.Add(photo);
            folder.AttachFileList.Add(new AttachFile(attach));

            var clone = folder.Clone();
            folder.FolderList[0].PhotoList.Clear();
            folder.FolderList.RemoveAt(1);
            // The original's photos, second folder and attach file path are changed after cloning
            // to show the clone does not share them.
            folder.AttachFileList[0].ChangeFilePath("/elsewhere/memo.txt");

            Assert.Equal(folder.GUID, clone.GUID);
            Assert.Equal(new[] { "A", "B" }, clone.FolderList.Select(t => t.Name));
            Assert.Equal(1, clone.TotalCount);
            Assert.Equal(attach, clone.AttachFileList.Single().FilePath);
            // The attach file was written to disk, so the clone's copy still points at an existing
            // file.
            Assert.True(clone.AttachFileList.Single().FileExists);

            var template = clone.GetCloneWithoutPhotos();
            Assert.Equal(new[] { "A", "B" }, template.FolderList.Select(t => t.Name));
            Assert.Equal(0, template.TotalCount);
            // Folder names carry over, while photos and attach files do not.
            Assert.Empty(template.AttachFileList);
        }

        [Fact]
        public void AnOrderUploadsEveryFolderDigitallyAndOnlyTheFirstForAnIndexBook()
        {
            var folder = FolderDataManagerTests.Template("旅行", "A", "B", "C");

            Assert.Equal(new[] { "A", "B", "C" }, folder.GetFolderListForOrder(true).Select(t => t.Name));
            // With true every folder is returned; with false only the first.
            Assert.Equal(new[] { "A" }, folder.GetFolderListForOrder(false).Select(t => t.Name));
        }
    }
}
