/*
 * Keeps two lists of folder templates, preset and user-defined, each loaded once in the
 * constructor from its own JSON file under the user's local application data folder, in a
 * subfolder named after the running assembly. Both lists are private. Callers get name arrays, or
 * copies from GetCloneWithoutPhotos looked up by name or GUID. Only the user-defined list changes,
 * through add, update, delete and move, and each successful change rewrites the user JSON file;
 * the preset list is never written back. Add and update both go through CanSaveUserDefFolder,
 * whose checks decide what reaches the list and the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web.Script.Serialization;

namespace RenvaRen.Data.Folder
{
    internal class FolderDataManager
    {
        /// <summary>
        /// プリセットフォルダ一覧のJSONファイルパス
        /// </summary>
        private const string PRESET_JSON_FILE_PATH = @"Resources\Preset.json";

        /// <summary>
        /// ユーザー定義フォルダ一覧のJSONファイルパス
        /// </summary>
        private const string USER_DEF_JSON_FILE_PATH = @"Resources\UserDef.json";

        /// <summary>
        /// プリセットフォルダ一覧
        /// </summary>
        private List<FolderData> PresetFolders { get; }

        /// <summary>
        /// ユーザー定義フォルダ一覧
        /// </summary>
        private List<FolderData> UserDefFolders { get; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FolderDataManager()
        {
            // The same folder path is rebuilt in SaveUserDefFolder; the two must agree or saved
            // templates would not be found on the next start.
            string appDataFolderPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                Assembly.GetExecutingAssembly().GetName().Name);

            this.PresetFolders = new List<FolderData>();
            this.UserDefFolders = new List<FolderData>();

            // プリセットフォルダ、ユーザー定義フォルダを読み込む
            var presetData = this.ReadTemplateFoldersFromJson(Path.Combine(appDataFolderPath, PRESET_JSON_FILE_PATH));
            // A missing or unreadable file yields an empty array, so both lists exist and simply
            // start empty on first run.
            this.PresetFolders.AddRange(presetData);

            var userDefData = this.ReadTemplateFoldersFromJson(Path.Combine(appDataFolderPath, USER_DEF_JSON_FILE_PATH));
            this.UserDefFolders.AddRange(userDefData);
        }

        /// <summary>
        /// JSONファイルからフォルダ一覧を読み込む
        /// </summary>
        /// <param name="filePath">フォルダ一覧を記載したJSONファイルのパス</param>
        /// <returns>フォルダ一覧</returns>
        private FolderData[] ReadTemplateFoldersFromJson(string filePath)
        {
            var data = new List<FolderData>();
            try
            {
                // Any failure from here on, such as a missing file, malformed JSON or a template
                // with no folder list, is swallowed below; templates converted before the failure
                // stay in data and are returned.
                string jsonString = File.ReadAllText(filePath, Encoding.UTF8);

                JavaScriptSerializer jss = new JavaScriptSerializer();
                // Raised to the largest value so large files are not rejected by the serializer's
                // default length limit.
                jss.MaxJsonLength = int.MaxValue;
                var templates = jss.Deserialize<List<TemplateFolderData>>(jsonString);
                foreach (var template in templates)
                {
                    FolderData.Type type;
                    // A stored number with no matching enum member, for example 99 when no member
                    // has that value, falls back to the enum's default instead of failing the
                    // whole load.
                    if (Enum.IsDefined(typeof(FolderData.Type), template.TemplateType))
                    {
                        type = (FolderData.Type)Enum.ToObject(typeof(FolderData.Type), template.TemplateType);
                    }
                    else
                    {
                        type = default(FolderData.Type);   // 未定義の値の場合は既定値にする
                    }

                    var d = new FolderData(template.Name, template.PageCount, template.IsPresetFolder, template.IsIndexFolder ,type, template.GUID);
                    // Only folder names are stored in JSON, so each FolderItem is rebuilt with an
                    // empty photo list.
                    d.FolderList.AddRange(template.FolderList.Select(t => new FolderItem(t)));
                    data.Add(d);
                }
            }
            catch (Exception)
            {
                // 読込失敗時は空で返す
            }

            return data.ToArray();
        }

        /// <summary>
        /// フォルダ一覧をJSONファイルに保存する
        /// </summary>
        /// <param name="filePath">保存先のパス</param>
        /// <param name="folders">保存するフォルダ一覧</param>
        private void WriteTemplateFoldersToJson(string filePath, IEnumerable<FolderData> folders)
        {
            // A null sequence leaves the file untouched rather than writing an empty list.
            if (folders == null)
            {
                return;
            }

            var templates = new List<TemplateFolderData>();
            foreach (var folder in folders)
            {
                // Photos are dropped: only each FolderItem's name is kept, and the enum is stored
                // as its number, which ReadTemplateFoldersFromJson maps back.
                var template = new TemplateFolderData
                {
                    Name = folder.Name,
                    FolderList = folder.FolderList.Select(t => t.Name).ToArray(),
                    IsPresetFolder = folder.IsPresetFolder,
                    IsIndexFolder = folder.IsIndexFolder,
                    PageCount = folder.PageCount,
                    TemplateType = (int)folder.TemplateType,
                    GUID = folder.GUID
                };

                templates.Add(template);
            }

            try
            {
                JavaScriptSerializer jss = new JavaScriptSerializer();
                jss.MaxJsonLength = int.MaxValue;

                string jsonString = jss.Serialize(templates);
                // Write errors are swallowed, so the in-memory list can hold changes the file
                // lacks until a later save succeeds.
                File.WriteAllText(filePath, jsonString, Encoding.UTF8);
            }
            catch (Exception)
            {
                // 保存失敗時は何もしない
            }
        }

        /// <summary>
        /// プリセットフォルダ一覧の名前を取得する
        /// </summary>
        public string[] PresetFolderNames => this.PresetFolders.Select(t => t.Name).ToArray();

        /// <summary>
        /// ユーザー定義フォルダ一覧の名前を取得する
        /// </summary>
        public string[] UserDefFolderNames => this.UserDefFolders.Select(t => t.Name).ToArray();

        /// <summary>
        /// フォルダ情報を取得する
        /// </summary>
        /// <param name="isPreset">プリセットフォルダか（trueはプリセットフォルダ、falseはユーザー定義フォルダ）</param>
        /// <param name="folderName">フォルダ名</param>
        /// <returns>指定されたフォルダが見つかればその情報、無ければnull</returns>
        public FolderData GetFolderData(bool isPreset, string folderName)
        {
            // The name match is exact and case-sensitive and takes the first hit; callers get a
            // copy from GetCloneWithoutPhotos, not the stored instance.
            var folder = (isPreset ? this.PresetFolders : this.UserDefFolders).FirstOrDefault(t => t.Name == folderName);
            return folder?.GetCloneWithoutPhotos();
        }

        /// <summary>
        /// フォルダ情報を取得する
        /// </summary>
        /// <param name="guid">検索するフォルダGUID</param>
        /// <returns>指定されたフォルダが見つかればその情報、無ければnull</returns>
        public FolderData GetFolderData(Guid guid)
        {
            // Presets are searched before user-defined folders, so a GUID present in both returns
            // the preset.
            var folder = this.PresetFolders.Concat(this.UserDefFolders).FirstOrDefault(t => t.GUID == guid);
            return folder?.GetCloneWithoutPhotos();
        }

        /// <summary>
        /// 指定フォルダをユーザー定義フォルダとして保存できるか判定
        /// </summary>
        /// <param name="data">新規テンプレートデータ</param>
        /// <param name="isUpdate">既存テンプレートの更新か（trueの場合、テンプレート名の重複については許容する）</param>
        /// <returns>追加結果</returns>
        public AddUserDefFolderResult CanSaveUserDefFolder(FolderData data, bool isUpdate)
        {
            // Checks run in a fixed order and the first failure wins; for example, a blank name
            // with an empty folder list reports TemplateNameEmpty. A null data throws here.
            if (string.IsNullOrWhiteSpace(data.Name))
            {
                return AddUserDefFolderResult.TemplateNameEmpty;
            }
            else if (!isUpdate && this.UserDefFolders.Any(t => t.Name == data.Name))
            {
                // Reached only when isUpdate is false; with true, the name check is skipped
                // against every existing template, not just the one being edited.
                return AddUserDefFolderResult.TemplateNameDuplicate;
            }
            else if (data.Name.Length > 40) // テンプレートメニューの表示が崩れるため、40文字を超えるテンプレートは登録できないようにする
            {
                // The limit counts string length: a 40-character name passes, 41 is rejected.
                return AddUserDefFolderResult.TemplateNameTooLong;
            }
            else if (data.FolderList.Count == 0)
            {
                return AddUserDefFolderResult.NoFolderExists;
            }
            else if (data.FolderList.Any(t => string.IsNullOrWhiteSpace(t.Name)))
            {
                return AddUserDefFolderResult.NoNameFolderExists;
            }
            else if (data.FolderList.Count != data.FolderList.Select(t => t.Name).Distinct().Count())
            {
                // Reached when folder names repeat: A, B, A gives 3 items but 2 distinct names.
                // The comparison is case-sensitive and does not trim spaces.
                return AddUserDefFolderResult.FolderNameDuplicate;
            }

            return AddUserDefFolderResult.NoError;
        }

        /// <summary>
        /// ユーザー定義フォルダを追加する
        /// </summary>
        /// <param name="data">新規テンプレートデータ</param>
        /// <param name="index">登録箇所インデックス（範囲外の場合は末尾に登録する）</param>
        /// <returns>追加結果</returns>
        public AddUserDefFolderResult AddUserDefFolder(FolderData data, int index = -1)
        {
            // 保存可能かを判定
            var addResult = this.CanSaveUserDefFolder(data, false);
            // On failure nothing is added or saved.
            if (addResult != AddUserDefFolderResult.NoError)
            {
                return addResult;
            }

            // リストに追加
            if (index < 0 || index >= this.UserDefFolders.Count)
            {
                // Any negative index, including the default -1, and any index at or past Count
                // appends; the passed instance itself is stored, not a copy.
                this.UserDefFolders.Add(data);
            }
            else
            {
                this.UserDefFolders.Insert(index, data);
            }

            // The whole user list is rewritten on every successful add.
            this.SaveUserDefFolder();

            return addResult;
        }

        /// <summary>
        /// ユーザー定義フォルダを更新する
        /// </summary>
        /// <param name="data">編集後のテンプレートデータ</param>
        /// <param name="targetGuid">更新対象テンプレートのGUID</param>
        /// <returns>更新結果</returns>
        public AddUserDefFolderResult UpdateUserDefFolder(FolderData data, Guid targetGuid)
        {
            // Only user-defined templates can be updated; a preset GUID gives TargetNotFound.
            var target = this.UserDefFolders.FirstOrDefault(t => t.GUID == targetGuid);
            if (target == null)
            {
                return AddUserDefFolderResult.TargetNotFound;
            }

            // 元テンプレートを削除
            var index = this.UserDefFolders.IndexOf(target);
            // Removing first lets the edited template keep its own name, since AddUserDefFolder
            // checks duplicates against the remaining list.
            this.UserDefFolders.Remove(target);

            // 編集テンプレートを保存
            var addResult = this.AddUserDefFolder(data.GetCloneWithoutPhotos(), index);

            // Re-adding at the same index restores the original position: updating C in A, B, C
            // gives index 2, which equals the count after removal, so it is appended back at
            // position 2. The restore validates and saves again, and the caller still gets the
            // failed result.
            if (addResult != AddUserDefFolderResult.NoError)
            {
                // 保存できなかった場合、元テンプレートを戻す
                this.AddUserDefFolder(target, index);
            }

            return addResult;
        }

        /// <summary>
        /// ユーザー定義フォルダを削除する
        /// </summary>
        /// <param name="data">指定のフォルダ</param>
        public void DeleteUserDefFolder(FolderData data)
        {
            // Matched by GUID, so the caller may pass a copy such as one from GetFolderData.
            var target = this.UserDefFolders.FirstOrDefault(t => t.GUID == data.GUID);
            if (target != null)
            {
                this.UserDefFolders.Remove(target);
            }

            // The file is rewritten even when no template matched.
            this.SaveUserDefFolder();
        }

        /// <summary>
        /// 指定ユーザー定義フォルダ内の移動を行う
        /// </summary>
        /// <param name="fromIndex">移動元インデックス　　※はみ出した場合は何もしない</param>
        /// <param name="toIndex">移動先インデックス　　※移動後フォルダがこの位置に来る</param>
        public void MoveUserDefFloder(int fromIndex, int toIndex)
        {
            // Both indexes must be valid positions in the current list, so a move never appends
            // past the old end.
            if (fromIndex < 0 || fromIndex >= this.UserDefFolders.Count || toIndex < 0 || toIndex >= this.UserDefFolders.Count)
            {
                return;
            }
            var target = this.UserDefFolders[fromIndex];

            // 一旦削除して、移動先に挿入
            this.UserDefFolders.RemoveAt(fromIndex);
            // toIndex is the final position: moving 0 to 2 in A, B, C, D gives B, C, A, D. After
            // RemoveAt the count is one less, so toIndex equal to the old Count minus one inserts
            // at the end, which Insert allows.
            this.UserDefFolders.Insert(toIndex, target);

            this.SaveUserDefFolder();
        }

        /// <summary>
        /// ユーザー定義フォルダをファイルへ保存する
        /// </summary>
        private void SaveUserDefFolder()
        {
            string appDataFolderPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                Assembly.GetExecutingAssembly().GetName().Name);
            this.WriteTemplateFoldersToJson(Path.Combine(appDataFolderPath, USER_DEF_JSON_FILE_PATH), this.UserDefFolders);
        }

        /// <summary>
        /// フォルダ追加の結果
        /// </summary>
        public enum AddUserDefFolderResult
        {
            NoError,                    // エラーなし
            TemplateNameEmpty,          // テンプレート名が未入力
            TemplateNameDuplicate,      // テンプレート名が重複している
            TemplateNameTooLong,        // テンプレート名が長すぎる
            NoFolderExists,             // テンプレートにフォルダが一つも作成されていない
            NoNameFolderExists,         // テンプレートで名前未入力のフォルダが存在する
            FolderNameDuplicate,        // テンプレート内に同名フォルダが存在する
            TargetNotFound,             // 指定Guidのテンプレートが見つからない
        }
    }
}
