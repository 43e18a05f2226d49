/*
 * Reads product templates from a JSON resource and turns each template into a list of folder
 * names. AbmTemplateManager's constructor reads a JSON file into TemplateList. The file sits in a
 * subfolder of the user's local application data folder, named after the executing assembly. For a
 * given page count, GetFolderNames combines an item's fixed folder names with generated page
 * folder names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web.Script.Serialization;
using RenvaRen.Util;

namespace RenvaRen.Data.AbmLinkage
{
    public class AbmItemData
    {
        /// <summary> 商品名 </summary>
        public string Name
        {
            get; set;
        }

        /// <summary> フォルダ名リスト </summary>
        public List<string> FolderNameList
        {
            get; set;
        }

        /// <summary> ページ数 </summary>
        public List<int> PageCountList
        {
            get; set;
        }

        /// <summary> ページ番号0から連番か </summary>
        public bool PageZeroStart
        {
            get; set;
        }

        /// <summary> ページ数に付ける接尾辞 </summary>
        public string PageSuffix
        {
            get; set;
        }

        /// <summary>ページ数に応じてソート先のフォルダを作成する.</summary>
        /// <param name="pageCount">表示するページ数.</param>
        internal List<string> GetFolderNames(int pageCount)
        {
            // The fixed names come first, in list order, and the page folders follow. Each call
            // builds a new list and leaves the item's properties unchanged.
            List<string> folderList = new List<string>();

            if (this.FolderNameList != null)
            {
                foreach (string folder in this.FolderNameList)
                {
                    folderList.Add(folder);
                }
            }

            // PageCountList only acts as a switch here, since its contents are never read. A null
            // list or a page count of zero yields just the fixed folders.
            if (this.PageCountList != null && pageCount != 0)
            {
                if (this.PageSuffix == null)
                {
                    if (this.PageZeroStart)
                    {
                        // Pages are paired two to a folder. With pageCount 5 the names are
                        // 000-001, 002-003 and 004-005, and because 5 is odd no extra folder is
                        // added.
                        for (int i = 0; i < pageCount; i += 2)
                        {
                            folderList.Add(string.Format("{0:000}-{1:000}", i, i + 1));
                        }
                        // With an even count such as 4, the loop gives 000-001 and 002-003, and
                        // this step then adds 004-000.
                        if (pageCount % 2 == 0)
                        {
                            folderList.Add(string.Format("{0:000}-000", pageCount));
                        }
                    }
                    else
                    {
                        // These are one-based pairs, so pageCount 3 gives 001-002 and 003-004.
                        for (int i = 0; i < pageCount; i += 2)
                        {
                            folderList.Add(string.Format("{0:000}-{1:000}", i + 1, i + 2));
                        }
                    }
                }
                else
                {
                    // Each page gets its own folder, named by the number and then the suffix. With
                    // pageCount 3 and suffix "p" the names are 1p, 2p and 3p, with no zero
                    // padding.
                    for (int i = 0; i < pageCount; i++)
                    {
                        folderList.Add((i + 1) + this.PageSuffix);
                    }
                }
            }
            return folderList;
        }
    }

    class AbmTemplateManager
    {
        /// <summary>
        /// プリセットテンプレートフォルダのデータ
        /// </summary>
        internal List<AbmItemData> TemplateList { get; set; }

        /// <summary>
        /// This is a relative path, joined below to the folder under local application data.
        /// </summary>
        private const string PRESET_JSON_FILE_PATH = @"Resources\AbmTemplates.json";
        public AbmTemplateManager()
        {
            var installDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Assembly.GetExecutingAssembly().GetName().Name);

            this.ReadTemplateFoldersFromJson(Path.Combine(installDir, PRESET_JSON_FILE_PATH));
        }

        private void ReadTemplateFoldersFromJson(string filePath)
        {
            // The list is reset before reading. A missing or unreadable file or bad JSON then
            // leaves an empty list, because the exception is swallowed below.
            this.TemplateList = new List<AbmItemData>();

            try
            {
                var jsonString = File.ReadAllText(filePath, Encoding.UTF8);
                var jsonSerializer = new JavaScriptSerializer();
                // The limit is raised so a large template file is not rejected by the serializer's
                // default maximum length.
                jsonSerializer.MaxJsonLength = int.MaxValue;
                this.TemplateList = jsonSerializer.Deserialize<List<AbmItemData>>(jsonString);
            }
            catch (Exception)
            {
            }
        }
    }
}
