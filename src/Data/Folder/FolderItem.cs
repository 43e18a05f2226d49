using RenvaRen.Data.Photo;
using System.Collections.Generic;

namespace RenvaRen.Data.Folder
{
    /// <summary>
    /// フォルダ本体
    /// </summary>
    internal class FolderItem
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="name">フォルダ名</param>
        public FolderItem(string name)
        {
            this.Name = name;
            // Starts empty so photos can be added at once. Templates loaded from JSON store only
            // folder names, never photos.
            this.PhotoList = new List<PhotoData>();
        }

        /// <summary>
        /// フォルダ名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 写真リスト
        /// </summary>
        public List<PhotoData> PhotoList { get; private set; }
    }
}
