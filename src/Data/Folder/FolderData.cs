/*
 * Models a template as a named list of sort folders, each holding photos, plus attached files.
 * Clones serve two uses: a full copy with photos and attachments, and a structure-only copy that
 * keeps folder names. Ordering exports either every folder or only the first one.
 */
using RenvaRen.Data.Photo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenvaRen.Data.Folder
{
    /// <summary>
    /// テンプレート（名前付きの仕分けフォルダ一覧と添付ファイル）
    /// </summary>
    internal class FolderData
    {
        /// <summary>
        /// テンプレートの種類（JSONには数値で保存される）
        /// </summary>
        public enum Type
        {
            EraviewTemplate,
            AbmTemplate,
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FolderData(string name, string pageCount, bool isPresetFolder, bool isIndexFolder, Type type, Guid guid)
        {
            this.Name = name;
            this.PageCount = pageCount;
            this.IsPresetFolder = isPresetFolder;
            this.IsIndexFolder = isIndexFolder;
            this.TemplateType = type;
            this.GUID = guid;
            this.FolderList = new List<FolderItem>();
            this.AttachFileList = new List<AttachFile>();
        }

        public string Name { get; }

        public string PageCount { get; }

        public bool IsPresetFolder { get; }

        public bool IsIndexFolder { get; }

        public Type TemplateType { get; }

        public bool IsAbmTemplateFolder => this.TemplateType == Type.AbmTemplate;

        public Guid GUID { get; private set; }

        public List<FolderItem> FolderList { get; }

        public List<AttachFile> AttachFileList { get; }

        /// <summary>
        /// 仕分けされた写真の数（複数フォルダにある写真は1枚と数える）
        /// </summary>
        public int TotalCount => this.FolderList.SelectMany(t => t.PhotoList).Select(t => t.FilePath).Distinct().Count();

        /// <summary>
        /// Clones keep the same GUID, so this is how a copy gets an identity of its own.
        /// </summary>
        public void RenewGuid()
        {
            this.GUID = Guid.NewGuid();
        }

        /// <summary>
        /// 写真と添付ファイルを含めた複製（履歴用）
        /// </summary>
        public FolderData Clone()
        {
            // Relies on GetCloneWithoutPhotos building the folders in the same order and number,
            // so index i refers to the same folder in both lists.
            var clone = this.GetCloneWithoutPhotos();
            for (int i = 0; i < this.FolderList.Count; i++)
            {
                // The photo entries are added as they are; only the lists that hold them are new.
                clone.FolderList[i].PhotoList.AddRange(this.FolderList[i].PhotoList);
            }
            // Attachments are rebuilt from their paths, so each copy re-reads existence and size
            // at the moment of cloning.
            clone.AttachFileList.AddRange(this.AttachFileList.Select(t => new AttachFile(t.FilePath)));
            return clone;
        }

        /// <summary>
        /// フォルダ構成のみの複製（テンプレート用）
        /// </summary>
        public FolderData GetCloneWithoutPhotos()
        {
            var clone = new FolderData(this.Name, this.PageCount, this.IsPresetFolder, this.IsIndexFolder, this.TemplateType, this.GUID);
            clone.FolderList.AddRange(this.FolderList.Select(t => new FolderItem(t.Name)));
            return clone;
        }

        /// <summary>
        /// 注文の種類ごとに送るフォルダ（インデックスブックは先頭フォルダのみ）
        /// </summary>
        public FolderItem[] GetFolderListForOrder(bool isDigitalOrder)
        {
            // Take(1) on an empty folder list gives an empty array instead of throwing.
            return isDigitalOrder ? this.FolderList.ToArray() : this.FolderList.Take(1).ToArray();
        }
    }
}
