/*
 * Holds the state of a saved project: image files with rate, label and angle, folder data with
 * photo and attachment path lists, and view settings. ConvertVersionIfNeeds upgrades version-0
 * data in place. IsMacData checks the first two bytes of a file. NormalizeFileName applies Unicode
 * normalization to every stored path. The remaining classes are plain property holders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RenvaRen.Data.Project
{
	class ProjectData
	{
		/// <summary>
		/// 現在のバージョン番号
		/// </summary>
		public const int CURRENT_VERSION = 2;

		/// <summary>
		/// 展開されているファイル一覧
		/// </summary>
		public List<ProjectImageData> ImageFiles { get; set; }

		/// <summary>
		/// フォルダ情報
		/// </summary>
		public ProjectFolderData Folder { get; set; }

		/// <summary>
		/// プレビュー方法
		/// </summary>
		public Photo.ePreviewType PreviewType { get; set; }

		/// <summary>
		/// 教徒しているオプション情報
		/// </summary>
		public eFilterOption FilterOption { get; set; }

		/// <summary>
		/// フィルターオプションで選択されたフォルダ名(複数可)
		/// FilterOption に eFilterOption.Folderが含まれている時のみ設定
		/// </summary>
		public List<string> FilterOptionFolderNames { get; set; }

		/// <summary>
		/// サムネイルの並びの順序情報
		/// </summary>
		public eThumbnailSortOrder SortOrder { get; set; }

		/// <summary>
		/// サムネイルの並び順情報
		/// </summary>
		public eThumbnailSortType SortType { get; set; }

		/// <summary>
		/// サムネイルの画像サイズ
		/// </summary>
		public eThumbnailSize ThumbnailImageSize { get; set; }

		/// <summary>
		/// 選択フォルダパネルのサムネイルの画像サイズ
		/// </summary>
		public eThumbnailSize SelectImageSize { get; set; }

		/// <summary>
		/// フォーマットのバージョン
		/// </summary>
		public int Version { get; set; }

		/// <summary>
		/// アプリバージョン
		/// </summary>
		public string AppVersion { get; set; }



		/// <summary>
		/// バージョンがあっていない場合、変換を行う
		/// </summary>
		/// <returns></returns>
		public bool ConvertVersionIfNeeds(bool isMacData)
		{
			// Returns false without changes when the data is already at CURRENT_VERSION.
			if (Version == CURRENT_VERSION)
				return false;

			// Only version 0 is converted, and not when isMacData is true; any other version
			// returns false unchanged, and this method never writes Version.
			if (Version == 0)
			{
				//Macデータの場合は変換しない
				if (isMacData) return false;

				//フィルターオプションの変換処理
				bool isRate4 = ((this.FilterOption & eFilterOption.Rating4) != 0);
				// Every old flag is captured before FilterOption is reset, because each one is
				// then written back as a different flag.
				bool isRate3 = ((this.FilterOption & eFilterOption.Rating3) != 0);
				bool isRate2 = ((this.FilterOption & eFilterOption.Rating2) != 0);
				bool isRate1 = ((this.FilterOption & eFilterOption.Rating1) != 0);
				bool isRate0 = ((this.FilterOption & eFilterOption.None) != 0);
				bool isRate5 = ((this.FilterOption & eFilterOption.Rating5) != 0);
				bool isRateNone = ((this.FilterOption & eFilterOption.Rating0) != 0);

				bool isLabelRed = ((this.FilterOption & eFilterOption.LabelRed) != 0);
				bool isLabelYll = ((this.FilterOption & eFilterOption.LabelYellow) != 0);
				bool isLabelGrn = ((this.FilterOption & eFilterOption.LabelGreen) != 0);
				bool isLabelBlu = ((this.FilterOption & eFilterOption.LabelBlue) != 0);
				bool isLabelNone = ((this.FilterOption & eFilterOption.LabelNone) != 0);

				bool isSorted = ((this.FilterOption & eFilterOption.Sorted) != 0);
				bool isUnsorted = ((this.FilterOption & eFilterOption.Unsorted) != 0);

				this.FilterOption = eFilterOption.None;	//Noneを入れておかないと、他のフィルターOptionでエラーしてしまう
				// Each old flag sets the next flag in the sequence Rating4, Rating3, Rating2,
				// Rating1, None, Rating5, Rating0, LabelRed, LabelYellow, LabelGreen, LabelBlue,
				// LabelNone, Sorted, Unsorted, Folder, so old Rating4|LabelRed becomes
				// None|Rating1|LabelYellow.
				if (isRate4)
					this.FilterOption = this.FilterOption | eFilterOption.Rating1;
				if (isRate3)
					this.FilterOption = this.FilterOption | eFilterOption.Rating2;
				if (isRate2)
					this.FilterOption = this.FilterOption | eFilterOption.Rating3;
				if (isRate1)
					this.FilterOption = this.FilterOption | eFilterOption.Rating4;
				if (isRate0)
					this.FilterOption = this.FilterOption | eFilterOption.Rating5;
				if (isRate5)
					this.FilterOption = this.FilterOption | eFilterOption.Rating0;

				if (isRateNone)
					this.FilterOption = this.FilterOption | eFilterOption.LabelRed;
				if (isLabelRed)
					this.FilterOption = this.FilterOption | eFilterOption.LabelYellow;
				if (isLabelYll)
					this.FilterOption = this.FilterOption | eFilterOption.LabelGreen;
				if (isLabelGrn)
					this.FilterOption = this.FilterOption | eFilterOption.LabelBlue;
				if (isLabelBlu)
					this.FilterOption = this.FilterOption | eFilterOption.LabelNone;

				if (isLabelNone)
					this.FilterOption = this.FilterOption | eFilterOption.Sorted;
				if (isSorted)
					this.FilterOption = this.FilterOption | eFilterOption.Unsorted;

				if (isUnsorted)
					this.FilterOption = this.FilterOption | eFilterOption.Folder;

				// Each image's angle and label move up by one in their enums' underlying values,
				// so an underlying 0 becomes 1.
				foreach (var item in this.ImageFiles)
				{
					item.Angle = (eRotationAngle)((int)item.Angle + 1);
					item.Label = (eColorLabel)((int)item.Label + 1);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Macのデータかどうかの判定
		/// </summary>
		/// <param name="filePath"></param>
		/// <returns></returns>
		public static bool IsMacData(string filePath)
		{
			// Any exception while opening or reading, such as a missing file, makes the result
			// false.
			try
			{
				using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
				{
					// True only when the first byte is '{' and the second is a line feed; && skips
					// the second read if the first fails, and ReadByte returns -1 at end of
					// stream, so empty or one-byte files give false.
					return (stream.ReadByte() == System.Convert.ToByte('{') && stream.ReadByte() == System.Convert.ToByte('\n'));
				}

			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// String.Normalize() with no argument uses Unicode Normalization Form C, so equal names in
		/// composed and decomposed form end up with the same string.
		/// </summary>
		internal void NormalizeFileName()
		{
			//ファイルパス名がMacで作られたファイルはUTF8の正規化が行われていないので、正規化する

			if (ImageFiles != null)
			{
				foreach (var file in ImageFiles)
				{
					file.Path = file.Path.Normalize();
				}
			}

			// The null-conditional skips this step when either Folder or FolderList is null.
			if (this.Folder?.FolderList != null)
			{
				foreach (var item in this.Folder.FolderList)
				{
					if (item.PhotoList != null)
					{
						// Replaces each folder's PhotoList with a new normalized list instead of
						// editing the old one.
						item.PhotoList = (from t in item.PhotoList
										  select t.Normalize()).ToList();
					}
				}
			}

			if (this.Folder?.AttachFileList != null)
			{
				// The attachment list is likewise replaced by a new list of normalized paths.
				this.Folder.AttachFileList = (from t in this.Folder.AttachFileList
											  select t.Normalize()).ToList();
			}
		}
	}

	/// <summary>
	/// Persisted form of one image; the version-0 conversion shifts its Label and Angle.
	/// </summary>
	class ProjectImageData
	{
		/// <summary>
		/// パス
		/// </summary>
		public string Path { get; set; }

		/// <summary>
		/// 格付け
		/// </summary>
		public int Rate { get; set; }

		/// <summary>
		/// ラベル
		/// </summary>
		public eColorLabel Label { get; set; }

		/// <summary>
		/// 表示方向
		/// </summary>
		public eRotationAngle Angle { get; set; }
	}

	class ProjectFolderData
	{
		/// <summary>
		/// フォルダ名
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// 管理フォルダ一覧
		/// </summary>
		public List<ProjectFolderItem> FolderList { get; set; }

		/// <summary>
		/// 添付ファイルのパスリスト
		/// </summary>
		public List<string> AttachFileList { get; set; }

		/// <summary>
		/// プリセットのフォルダかどうか
		/// </summary>
		public bool IsPresetFolder { get; set; }

		/// <summary>
		/// Identifier of the folder data, kept beside its Name.
		/// </summary>
		public Guid GUID { get; set; }
	}

	/// <summary>
	/// One managed folder; its PhotoList paths are normalized by NormalizeFileName.
	/// </summary>
	class ProjectFolderItem
	{
		/// <summary>
		/// フォルダ名
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// フォルダ内の画像ファイルのパスリスト
		/// </summary>
		public List<string> PhotoList { get; set; }
	}

	/// <summary>
	/// Summary entry pairing a template name and selected count with a path and update time.
	/// </summary>
	class ProjectHistory
	{
		/// <summary>
		/// 選別データの名称
		/// </summary>
		public string TemplateName { get; set; }

		/// <summary>
		/// 選別数
		/// </summary>
		public int SelectedCount { get; set; }

		public string Path { get; set; }

		public DateTime UpdateDate { get; set; }
	}
}
