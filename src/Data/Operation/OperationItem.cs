/*
 * Records user actions as small data objects that all derive from the abstract OperationItem,
 * whose only member is a dialog object. Each class stores the values of one kind of action, such
 * as moving or removing photos, rating, labelling, rotating, changing sort or filter options,
 * editing templates or folders, or opening and saving a project. Classes that hold photos or paths
 * also implement IReplaceFilePath, so a caller can redirect them after a file moves. Those holding
 * PhotoData change the path of the first matching shared PhotoData object. Those holding string
 * arrays overwrite every matching element in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenvaRen.Data.Folder;
using RenvaRen.Data.Photo;

namespace RenvaRen.Data.Operation
{
	/// <summary>
	/// 開いた、追加したフォルダ名の変更
	/// </summary>
	class ChangeSelectFolderOperation : OperationItem
	{
		public string FolderName { get; set; }

		public bool IsPresetFolder { get; set; }

		public ChangeSelectFolderOperation(string name, bool isPreset)
		{
			this.FolderName = name;
			this.IsPresetFolder = isPreset;
		}
	}

	/// <summary>
	/// 選択：除外
	/// </summary>
	class SelectPhotoOperation : OperationItem , IReplaceFilePath
	{
		/// <summary>
		/// The array is stored as passed, not copied, so ReplaceFilePath changes PhotoData objects
		/// that other holders of the same references also see.
		/// </summary>
		public PhotoData[] PhotoArray { get; }

		/// <summary>
		/// Unlike ToFolderName, this has a setter, so it can be changed after construction.
		/// </summary>
		public string FromFolderName { get; set; }

		public string ToFolderName { get; }

		public eOperationType OperationType { get; }

		/// <summary>
		/// The single-photo overload wraps the photo in a one-element array and delegates, so
		/// PhotoArray is never a bare single value.
		/// </summary>
		public SelectPhotoOperation(PhotoData photoData, string fromFolderName, string toFolderName, eOperationType type) : this(new PhotoData[] { photoData }, fromFolderName, toFolderName, type)
		{ }

		public SelectPhotoOperation(PhotoData[] photoArray, string fromFolderName, string toFolderName, eOperationType type)
		{
			this.PhotoArray = photoArray;
			this.FromFolderName = fromFolderName;
			this.ToFolderName = toFolderName;
			this.OperationType = type;
		}

		/// <summary>
		/// Only the first photo whose FilePath equals oldPath (ordinal string equality) is updated;
		/// later duplicates keep the old path, and no match does nothing.
		/// </summary>
		void IReplaceFilePath.ReplaceFilePath(string oldPath, string newPath)
		{
			var file = this.PhotoArray.FirstOrDefault(t => t.FilePath == oldPath);
			if (file != null)
			{
				file.ChangeFilePath(newPath);
			}
		}

		public enum eOperationType
		{
			Move,
			Remove,
		}
	}

	/// <summary>
	/// 格付けした
	/// </summary>
	class ChangeRateOperation : OperationItem , IReplaceFilePath
	{
		/// <summary>
		/// Each photo is paired with its own rate, so the pair-array constructor can record a
		/// different rate per photo.
		/// </summary>
		public KeyValuePair<PhotoData, int>[] TargetPhotos { get; }
		public ChangeRateOperation(PhotoData[] photos, int rate)
		{
			// Every photo gets the same rate: photos [a, b] with rate 3 give [(a,3), (b,3)].
			this.TargetPhotos = photos.Select(t => new KeyValuePair<PhotoData, int>(t, rate)).ToArray();
		}

		public ChangeRateOperation(KeyValuePair<PhotoData, int>[] targetPhotos)
		{
			this.TargetPhotos = targetPhotos;
		}


		void IReplaceFilePath.ReplaceFilePath(string oldPath, string newPath)
		{
			var file = this.TargetPhotos.FirstOrDefault(t => t.Key.FilePath == oldPath);
			// KeyValuePair is a struct, so FirstOrDefault returns a default pair (null key, 0)
			// when nothing matches, and comparing against default detects that case instead of a
			// null check.
			if (!file.Equals(default(KeyValuePair<PhotoData, int>)))
			{
				file.Key.ChangeFilePath(newPath);
			}
		}
	}

	/// <summary>
	/// ラベルを付けた
	/// </summary>
	class ChangeLabelOperation : OperationItem, IReplaceFilePath
	{
		public KeyValuePair<PhotoData, eColorLabel>[] TargetPhotos { get; }

		public ChangeLabelOperation(PhotoData[] photos, eColorLabel label)
		{
			// Every photo gets the same label, in the order of the input array.
			this.TargetPhotos = photos.Select(t=> new KeyValuePair<PhotoData , eColorLabel>(t,label)).ToArray();
		}

		public ChangeLabelOperation(KeyValuePair<PhotoData, eColorLabel>[] targetPhotos)
		{
			this.TargetPhotos = targetPhotos;
		}

		void IReplaceFilePath.ReplaceFilePath(string oldPath , string newPath)
		{
			var file = this.TargetPhotos.FirstOrDefault(t => t.Key.FilePath == oldPath);
			// As with ratings, a default pair (null key) means no photo matched oldPath, so
			// nothing is changed.
			if(!file.Equals(default( KeyValuePair<PhotoData,eColorLabel>)))
			{
				file.Key.ChangeFilePath(newPath);
			}
		}
	}

	/// <summary>
	/// 人工画像の表示方向を変更した
	/// </summary>
	class RotateImageOperation : OperationItem , IReplaceFilePath
	{
		public eRotateOrientation Orientation { get; }

		/// <summary>
		/// Holds the photos the orientation was applied to; the single-photo constructor wraps its
		/// argument in a one-element array.
		/// </summary>
		public PhotoData[] PhotoData { get; }

		public RotateImageOperation(PhotoData photoData , eRotateOrientation orientation)
		{
			this.PhotoData = new PhotoData[] { photoData };
			Orientation = orientation;
		}

		public RotateImageOperation(PhotoData[] photoData , eRotateOrientation orientation)
		{
			this.PhotoData = photoData;
			Orientation = orientation;
		}

		void IReplaceFilePath.ReplaceFilePath(string oldPath, string newPath)
		{
			// Only the first photo with a matching FilePath is updated.
			var file = this.PhotoData.FirstOrDefault(t => t.FilePath == oldPath);
			if (file != null)
			{
				file.ChangeFilePath(newPath);
			}
		}
	}

	/// <summary>
	/// 表示順序変更
	/// </summary>
	class ChangeSortOptionOperation : OperationItem
	{
		public eThumbnailSortOrder SortOrder { get; }

		public eThumbnailSortType SortType { get; }

		/// <summary>
		/// The parameters come in the order type, then order, which is the reverse of the property
		/// declarations.
		/// </summary>
		public ChangeSortOptionOperation(eThumbnailSortType type , eThumbnailSortOrder order)
		{
			this.SortType = type;
			this.SortOrder = order;
		}
	}

	/// <summary>
	/// 表示方法変更
	/// </summary>
	class ChangeFilterOptionOperation : OperationItem
	{
		public eFilterOption FilterOption { get; }

		/// <summary>
		/// Stays null unless a constructor taking folder names is used with at least one name.
		/// </summary>
		public string[] FolderNames{ get; }

		public ChangeFilterOptionOperation(eFilterOption filterOption)
		{
			this.FilterOption = filterOption;
		}

		public ChangeFilterOptionOperation(string folderName)
		{
			// Sets FilterOption to Folder alone, so no other filter flags are kept by this
			// overload.
			this.FilterOption = eFilterOption.Folder;
			this.FolderNames = new string[] { folderName };
		}

		public ChangeFilterOptionOperation(eFilterOption filterOption, string[] folderNames)
		{
			this.FilterOption = filterOption;
			// The Folder flag is added only for a non-null, non-empty array: Rating1 with ["A"]
			// gives Rating1|Folder and FolderNames ["A"], while Rating1 with an empty array gives
			// Rating1 and null FolderNames.
			if (folderNames != null && folderNames.Any())
			{
				this.FilterOption = this.FilterOption | eFilterOption.Folder;
				this.FolderNames = folderNames;
			}
		}
	}

	class ChangePreviewTypeOperation : OperationItem
	{
		public ePreviewType PreviewType { get; }

		public ChangePreviewTypeOperation(ePreviewType previewType)
		{
			this.PreviewType = previewType;
		}
	}

	class ChangePreviewLockOperation: OperationItem , IReplaceFilePath
	{
		/// <summary>
		/// Each PhotoData is paired with an int key; ReplaceFilePath matches on the PhotoData
		/// value, not the key.
		/// </summary>
		public KeyValuePair<int, PhotoData>[] LockedPreview { get; }

		public ChangePreviewLockOperation(KeyValuePair<int, PhotoData>[] lockedPreview)
		{
			this.LockedPreview = lockedPreview;
		}

		void IReplaceFilePath.ReplaceFilePath(string oldPath , string newPath)
		{
			var file = this.LockedPreview.FirstOrDefault(t => t.Value.FilePath == oldPath);
			// The default pair has a null Value, which marks that no entry matched oldPath.
			if (!file.Equals(default( KeyValuePair<int, PhotoData>)))
			{
				file.Value.ChangeFilePath(newPath);
			}
		}
	}

	/// <summary>
	/// ファイルのリンク切れ修復を行った
	/// </summary>
	class RelinkAttachFileOperation : OperationItem
	{
		public string AttachFilePath { get; }

		public RelinkAttachFileOperation(string filePath)
		{
			this.AttachFilePath = filePath;
		}
	}

	/// <summary>
	/// 添付ファイルの追加を行った
	/// </summary>
	class AddAttachFilesOperation : OperationItem
	{
		/// <summary>
		/// Paths are kept as the caller's array, without copying.
		/// </summary>
		public string[] FilePathArray { get; }

		public AddAttachFilesOperation(string[] filePathArray)
		{
			this.FilePathArray = filePathArray;
		}
	}

	/// <summary>
	/// 添付ファイルの削除を行った
	/// </summary>
	class RemoveAttachFilesOperation : OperationItem
	{
		public string[] FilePathArray { get; }

		public RemoveAttachFilesOperation(string[] filePathArray)
		{
			this.FilePathArray = filePathArray;
		}
	}

	/// <summary>
	/// センタリングモードで選別を行った
	/// </summary>
	class SelectThumbnailOperation : OperationItem , IReplaceFilePath
	{
		public PhotoData[] SelectedThumbnail { get; }

		public ePanelType Panel { get; }

		public string FolderName { get; }

		/// <summary>
		/// Defaults to false when the argument is omitted.
		/// </summary>
		public bool RestoreFileLinkIfPossible { get; }

		public SelectThumbnailOperation(PhotoData[] photoData , ePanelType panel  , string folderName, bool restoreFileLinkIfPossible = false)
		{
			this.SelectedThumbnail = photoData;
			this.Panel = panel;
			this.FolderName = folderName;
			this.RestoreFileLinkIfPossible = restoreFileLinkIfPossible;
		}

		void IReplaceFilePath.ReplaceFilePath(string oldPath, string newPath)
		{
			// Only the first matching thumbnail's PhotoData gets the new path.
			var file = this.SelectedThumbnail.FirstOrDefault(t => t.FilePath == oldPath);
			if (file != null)
			{
				file.ChangeFilePath(newPath);
			}
		}
	}

	/// <summary>
	/// 画像をコピーした
	/// </summary>
	class CopyImageOperation : OperationItem , IReplaceFilePath
	{
		public PhotoData[] Photos { get; }
		public CopyImageOperation(PhotoData[] photos)
		{
			this.Photos = photos;
		}

		void IReplaceFilePath.ReplaceFilePath(string oldPath, string newPath)
		{
			// Only the first photo whose path equals oldPath is changed.
			var file = this.Photos.FirstOrDefault(t => t.FilePath == oldPath);
			if (file != null)
			{
				file.ChangeFilePath(newPath);
			}
		}
	}

	/// <summary>
	/// ユーザー定義のフォルダを作成した
	/// </summary>
	class AddUserDefTemplateOperation : OperationItem
	{
		public Folder.FolderData FolderData { get; }

		public bool IsPresetToUserDef { get; }

		/// <summary>
		/// Starts true in the constructor and can be cleared afterwards, unlike the read-only
		/// IsPresetToUserDef.
		/// </summary>
		public bool SelectTemplateIfPossible { get; set; }

		public AddUserDefTemplateOperation(Folder.FolderData folderData , bool isPresetToUserDef = false)
		{
			this.FolderData = folderData;
			IsPresetToUserDef = isPresetToUserDef;
			SelectTemplateIfPossible = true;
		}
	}

	/// <summary>
	/// ユーザー定義のフォルダを編集した
	/// </summary>
	class EditUserDefTemplateOperation : OperationItem
	{
		/// <summary>
		/// Holds the identifier from before the edit, kept separately from FolderData.
		/// </summary>
		public Guid OldGUID { get; }

		public Folder.FolderData FolderData { get; }

		public EditUserDefTemplateOperation(Folder.FolderData folderData , Guid oldGuid)
		{
			this.FolderData = folderData;
			this.OldGUID = oldGuid;
		}
	}

	/// <summary>
	/// ユーザー定義のフォルダを削除した
	/// </summary>
	class DeleteUserDefTemplateOperation : OperationItem
	{
		public string TemplateName { get; }

		public DeleteUserDefTemplateOperation(string name)
		{
			TemplateName = name;
		}
	}

	/// <summary>
	/// ユーザー定義のフォルダを移動した
	/// </summary>
	class MoveUserDefTemplateOperation : OperationItem
	{
		public string TemplateName{ get; }

		/// <summary>
		/// Settable, so the target index can be adjusted after the operation is created.
		/// </summary>
		public int ToIndex { get; set; }

		public MoveUserDefTemplateOperation(string name, int index)
		{
			TemplateName = name;
			this.ToIndex = index;
		}
	}

	/// <summary>
	/// 選別フォルダを作成した
	/// </summary>
	class AddSelectFolderOperation : OperationItem
	{
		public string NewFolderName { get; }

		public AddSelectFolderOperation(string newFolderName)
		{
			NewFolderName = newFolderName;
		}
	}

	/// <summary>
	/// 選別フォルダを削除した
	/// </summary>
	class DeleteSelectFolderOperation : OperationItem
	{
		public string FolderName { get; }
		public DeleteSelectFolderOperation(string folderName)
		{
			FolderName = folderName;
		}
	}

	/// <summary>
	/// 選別フォルダの名前を変更した
	/// </summary>
	class RenameSelectFolderOperation : OperationItem
	{
		public string OldName { get; set; }
		public string NewName { get; set; }

		public RenameSelectFolderOperation(string oldName , string newName)
		{
			OldName = oldName;
			NewName = newName;
		}
	}

	/// <summary>
	/// 仕分けフォルダの状態を入れ替える（元に戻す・やり直す用）
	/// </summary>
	class SwapFolderDataOperataion : OperationItem
	{
		public FolderData NewFolderData { get; }

		public FolderData PrevFolderData { get; }

		/// <summary>
		/// 入れ替え時にユーザー定義テンプレートも更新するか
		/// </summary>
		public bool IsUpdateUserFolder { get; }

		/// <summary>
		/// Both states are kept so either one can be applied; isUpdateUserFolder defaults to false.
		/// </summary>
		public SwapFolderDataOperataion(FolderData prevFolderData, FolderData newFolderData, bool isUpdateUserFolder = false)
		{
			this.PrevFolderData = prevFolderData;
			this.NewFolderData = newFolderData;
			this.IsUpdateUserFolder = isUpdateUserFolder;
		}
	}

	/// <summary>
	/// 新規作成
	/// </summary>
	class CreateNewProjectOperation : OperationItem
	{
		/// <summary>
		/// Carries no data; its type alone identifies the action.
		/// </summary>
		public CreateNewProjectOperation()
		{
		}
	}

	/// <summary>
	/// 開く
	/// </summary>
	class OpenProjectOperation : OperationItem
	{
		public string FilePath { get; }

		public OpenProjectOperation(string filePath)
		{
			this.FilePath = filePath;
		}
	}

	/// <summary>
	/// 保存
	/// </summary>
	class SaveProjectOperation : OperationItem
	{ 
		public string FilePath { get; }

		public SaveProjectOperation(string filePath)
		{
			this.FilePath = filePath;
		}
	}

	/// <summary>
	/// 展開済みのファイルを削除
	/// </summary>
	class DeleteFileOperation  : OperationItem , IReplaceFilePath
	{
		public string[] TargetFiles { get;}

		public DeleteFileOperation(string[] files)
		{
			this.TargetFiles = files;
		}

		void IReplaceFilePath.ReplaceFilePath(string oldPath, string newPath)
		{
			// A null array is left alone instead of throwing.
			if (this.TargetFiles == null) return;

			// Every matching element is replaced in the stored array itself, which is the caller's
			// array: ["a","b","a"] with oldPath "a" and newPath "c" becomes ["c","b","c"].
			for (int i = 0; i < this.TargetFiles.Length; i++)
			{
				if (this.TargetFiles[i] == oldPath)
				{
					this.TargetFiles[i] = newPath;
				}
			}
		}
	}

	/// <summary>
	/// 追加されたファイル
	/// </summary>
	class FileAddOperation : OperationItem , IReplaceFilePath
	{
		public string[] FilePathArray { get; }

		/// <summary>
		/// Starts true in the constructor and can be changed by the caller.
		/// </summary>
		public bool SaveHistoryAfterAdd { get; set; }

		/// <summary>
		/// Null unless a caller assigns it.
		/// </summary>
		public OperationItem[] DoOperationItemAfterAdd { get; set; }

		public FileAddOperation(string[] filePath)
		{
			FilePathArray = filePath;
			SaveHistoryAfterAdd = true;
		}

		void IReplaceFilePath.ReplaceFilePath(string oldPath, string newPath)
		{
			if (this.FilePathArray == null) return;

			// Rewrites all matching entries in the shared array, as DeleteFileOperation does.
			for(int i =0; i < this.FilePathArray.Length ; i++)
			{
				if(this.FilePathArray[i] == oldPath)
				{
					this.FilePathArray[i] = newPath;
				}
			}
		}
	}

	/// <summary>
	/// 削除されたファイル
	/// </summary>
	class RemovePhotoOperation : OperationItem, IReplaceFilePath
	{
		public string[] TargetPhotos { get; }

		public RemovePhotoOperation(string[] photos)
		{
			TargetPhotos = photos;
		}

		void IReplaceFilePath.ReplaceFilePath(string oldPath, string newPath)
		{
			if (this.TargetPhotos == null) return;

			// A null TargetPhotos returns early; otherwise every equal path is replaced in place.
			for (int i = 0; i < this.TargetPhotos.Length; i++)
			{
				if (this.TargetPhotos[i] == oldPath)
				{
					this.TargetPhotos[i] = newPath;
				}
			}
		}
	}

	/// <summary>
	/// Base class for all operation records; ShowDialogObject is null until a caller assigns it.
	/// </summary>
	abstract class OperationItem
	{
		internal IShowDialog ShowDialogObject { get; set; }	//カスタムダイアログを表示するためのオブジェクト
	}


	/// <summary>
	/// サムネイルの1列当たりの表示数を変更した
	/// </summary>
	class SetThumbnailSizeOperation : OperationItem
	{
		/// <summary>
		/// Readonly backing fields exposed through expression-bodied getters, so both values are
		/// fixed at construction.
		/// </summary>
		private readonly ePanelArea _panelArea;
		private readonly eThumbnailSize _thumbnailSize;

		public ePanelArea PanelArea => _panelArea;

		public eThumbnailSize ThumbnailSize => _thumbnailSize;

		public SetThumbnailSizeOperation(ePanelArea area , eThumbnailSize size)
		{
			_panelArea = area;
			_thumbnailSize = size;
		}
	}
}
