/*
 * Exercises the template store for user-defined folder sets. It covers the save checks, where add
 * puts an entry, in-place update, move, delete, and reading templates back from the saved file.
 */
using System;
using System.IO;
using System.Linq;
using RenvaRen.Data.Folder;
using Xunit;
using Result = RenvaRen.Data.Folder.FolderDataManager.AddUserDefFolderResult;

namespace RenvaRen.Tests
{
    public class FolderDataManagerTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with no saved templates.
        /// </summary>
        public FolderDataManagerTests()
        {
            File.Delete(TestEnvironment.AppFile(@"Resources\UserDef.json"));
        }

        /// <summary>
        /// Builds a template with a fresh GUID and one folder per name; other tests reuse it.
        /// </summary>
        internal static FolderData Template(string name, params string[] folders)
        {
            var data = new FolderData(name, "", false, false, FolderData.Type.EraviewTemplate, Guid.NewGuid());
            data.FolderList.AddRange(folders.Select(t => new FolderItem(t)));
            return data;
        }

        [Fact]
        public void SaveRulesGiveEachOutcome()
        {
            var manager = new FolderDataManager();
            Assert.Equal(Result.NoError, manager.AddUserDefFolder(Template("旅行", "A", "B")));

            // A name of only a space counts as empty.
            Assert.Equal(Result.TemplateNameEmpty, manager.CanSaveUserDefFolder(Template(" ", "A"), false));
            Assert.Equal(Result.TemplateNameDuplicate, manager.CanSaveUserDefFolder(Template("旅行", "A"), false));
            // With the second argument true, a duplicate name is allowed; the same template with
            // false is refused.
            Assert.Equal(Result.NoError, manager.CanSaveUserDefFolder(Template("旅行", "A"), true));
            Assert.Equal(Result.TemplateNameTooLong, manager.CanSaveUserDefFolder(Template(new string('x', 41), "A"), false));
            // Names may be at most 40 characters: 41 is refused and 40 passes.
            Assert.Equal(Result.NoError, manager.CanSaveUserDefFolder(Template(new string('x', 40), "A"), false));
            Assert.Equal(Result.NoFolderExists, manager.CanSaveUserDefFolder(Template("空"), false));
            Assert.Equal(Result.NoNameFolderExists, manager.CanSaveUserDefFolder(Template("名無し", "A", ""), false));
            Assert.Equal(Result.FolderNameDuplicate, manager.CanSaveUserDefFolder(Template("重複", "A", "A"), false));
            // Updating with a GUID that matches no stored template fails.
            Assert.Equal(Result.TargetNotFound, manager.UpdateUserDefFolder(Template("新", "A"), Guid.NewGuid()));

            // Add applies the same duplicate-name check and leaves the list unchanged.
            Assert.Equal(Result.TemplateNameDuplicate, manager.AddUserDefFolder(Template("旅行", "C")));
            Assert.Equal(new[] { "旅行" }, manager.UserDefFolderNames);
        }

        [Fact]
        public void AddAtIndexInsertsThereAndOutOfRangeAppends()
        {
            var manager = new FolderDataManager();
            manager.AddUserDefFolder(Template("A", "1"));
            manager.AddUserDefFolder(Template("B", "1"));
            // Trace: [A, B] with C at index 1 gives [A, C, B], and index 10 is past the end, so D
            // is appended.
            manager.AddUserDefFolder(Template("C", "1"), 1);
            manager.AddUserDefFolder(Template("D", "1"), 10);

            Assert.Equal(new[] { "A", "C", "B", "D" }, manager.UserDefFolderNames);
        }

        [Fact]
        public void UpdateReplacesInPlaceAndAFailedUpdatePutsTheOldTemplateBack()
        {
            var manager = new FolderDataManager();
            var a = Template("A", "1");
            manager.AddUserDefFolder(a);
            manager.AddUserDefFolder(Template("B", "1"));
            manager.AddUserDefFolder(Template("C", "1"));

            var renamed = Template("B2", "x", "y");
            Assert.Equal(Result.NoError, manager.UpdateUserDefFolder(renamed, manager.GetFolderData(false, "B").GUID));
            Assert.Equal(new[] { "A", "B2", "C" }, manager.UserDefFolderNames);
            // The replacement keeps the old template's place, and it is found by its own GUID with
            // its new folder list.
            Assert.Equal(new[] { "x", "y" }, manager.GetFolderData(renamed.GUID).FolderList.Select(t => t.Name));

            // The update is refused for a duplicate folder name, and template A keeps its old
            // name, place and folders.
            Assert.Equal(Result.FolderNameDuplicate, manager.UpdateUserDefFolder(Template("A", "z", "z"), a.GUID));
            Assert.Equal(new[] { "A", "B2", "C" }, manager.UserDefFolderNames);
            Assert.Equal(new[] { "1" }, manager.GetFolderData(a.GUID).FolderList.Select(t => t.Name));
        }

        [Fact]
        public void MoveAndDeleteChangeTheListAndAreSaved()
        {
            var manager = new FolderDataManager();
            manager.AddUserDefFolder(Template("A", "1"));
            manager.AddUserDefFolder(Template("B", "1"));
            manager.AddUserDefFolder(Template("C", "1"));

            // Moving index 0 to 2 gives [B, C, A]; the target 3 in the next call is out of range,
            // so nothing moves.
            manager.MoveUserDefFloder(0, 2);
            Assert.Equal(new[] { "B", "C", "A" }, manager.UserDefFolderNames);
            manager.MoveUserDefFloder(0, 3);
            Assert.Equal(new[] { "B", "C", "A" }, manager.UserDefFolderNames);

            manager.DeleteUserDefFolder(manager.GetFolderData(false, "C"));
            Assert.Equal(new[] { "B", "A" }, manager.UserDefFolderNames);
            // A new manager reads the saved file, which shows that the move and the delete were
            // written.
            Assert.Equal(new[] { "B", "A" }, new FolderDataManager().UserDefFolderNames);
        }

        [Fact]
        public void TemplatesSurviveAReloadFromDisk()
        {
            var abm = new FolderData("アルバム", "20", false, false, FolderData.Type.AbmTemplate, Guid.NewGuid());
            abm.FolderList.Add(new FolderItem("表紙"));
            // Each template is added through its own manager, so the second save must keep the
            // first.
            new FolderDataManager().AddUserDefFolder(abm);
            var index = new FolderData("索引", "10", false, true, FolderData.Type.EraviewTemplate, Guid.NewGuid());
            index.FolderList.Add(new FolderItem("1"));
            new FolderDataManager().AddUserDefFolder(index);

            var loaded = new FolderDataManager().GetFolderData(abm.GUID);

            Assert.Equal("アルバム", loaded.Name);
            Assert.Equal("20", loaded.PageCount);
            Assert.True(loaded.IsAbmTemplateFolder);
            Assert.False(loaded.IsPresetFolder);
            Assert.Equal(new[] { "表紙" }, loaded.FolderList.Select(t => t.Name));
            Assert.False(loaded.IsIndexFolder);
            // The index flag comes back true and false for the two templates, together with the
            // name, page count and type flags.
            Assert.True(new FolderDataManager().GetFolderData(index.GUID).IsIndexFolder);
        }
    }
}
