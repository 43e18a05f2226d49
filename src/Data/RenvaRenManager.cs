/*
 * Holds the single shared state of the photo-selection app: the loaded photos, the filtered and
 * sorted view of them, the current selection, the sorting folder with its attachments, and the
 * view settings. It changes that state only through DoOperation, which sends each OperationItem to
 * a private handler. Most handlers return a HistoryItem that pairs an undo operation with the redo
 * operation, and DoOperation pushes it onto HistoryManager; HistoryMove later replays those
 * operations through DoOperation with history and confirmations suppressed. Handlers that change
 * photos or filters end in UpdateThumbnailList, which refilters OriginalPhotoList into PhotoList,
 * resorts it, recounts selections and reapplies the selection, and the UI learns of every change
 * only through the Did* events. Image loading, copying and project opening run on a
 * BackgroundWorker, so their history entries and view updates happen in the completion handler,
 * not in the value they return.
 */
using RenvaRen.Data.AbmLinkage;
using RenvaRen.Data.Folder;
using RenvaRen.Data.History;
using RenvaRen.Data.Image;
using RenvaRen.Data.Operation;
using RenvaRen.Data.Photo;
using RenvaRen.Data.Project;
using RenvaRen.Manager;
using RenvaRen.Util;
using RenvaRen.Util.Extension;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace RenvaRen.Data
{
	/// <summary>
	/// 写真選択ソフト全体を管理する(アプリで1つだけ)
	/// </summary>
	class RenvaRenManager
	{
		/// <summary>
		/// Created eagerly by the static initializer, so the constructor's UpdateAllUI raises its
		/// events before any handler can possibly be subscribed; other code reaches the instance
		/// through SharedManager.
		/// </summary>
		private static RenvaRenManager sRenvaRenManager = new RenvaRenManager();

		public FolderDataManager FolderManager { get; set; }
		public HistoryManager HistoryManager { get; set; }
		public AbmTemplateManager AbmTemplateManager { get; set; }

		/// <summary>
		/// Every loaded photo, in load order; FilterPhotos reads it, and label, rate, rotation and
		/// restore code look photos up in it by FilePath.
		/// </summary>
		public List<PhotoData> OriginalPhotoList { get; private set; }
		/// <summary>
		/// The filtered, sorted view shown as thumbnails; FilterPhotos and SortPhotos each replace
		/// it with a new list built from OriginalPhotoList, so reordering it never changes
		/// OriginalPhotoList.
		/// </summary>
		public List<PhotoData> PhotoList { get; private set; }

		/// <summary>
		/// Initialize sets this to an empty array; the panel and folder name record which list the
		/// photos were picked from, and GetPreviewImages uses them to choose the list it reads
		/// forward from.
		/// </summary>
		public PhotoData[] SelectedPhotos { get; private set; }
		public ePanelType SelectedPhotosPanel { get; set; }
		public String SelectedPhotosFolderName { get; set; }

		/// <summary>
		/// True while DidChangeSelectedThumbnail handlers run and across ChangePreviewLock's
		/// refresh; DoOperation drops SelectThumbnailOperation while it is set, so a handler that
		/// echoes the selection back cannot re-enter ChangeSelectedPhotos.
		/// </summary>
		private Boolean IsChangingSelectedThumbnail;

		/// <summary>
		/// Current sorting folder with its photo groups and attached files; null when none is
		/// chosen, which many handlers check before touching it.
		/// </summary>
		public FolderData Folder { get; set; }

		public AppSetting Setting { get; private set; }

		public ePreviewType PreviewType { get; set; }
		public eThumbnailSortType SortType { get; set; }
		public eThumbnailSortOrder SortOrder { get; set; }
		public eFilterOption FilterOption { get; set; }
		/// <summary>
		/// Names of folders whose photos the Folder filter shows; ChangeFilterOption toggles
		/// entries and sets or clears the Folder bit of FilterOption to match whether this list is
		/// empty.
		/// </summary>
		public List<String> FilterOptionFolderNames { get; }

		public String CurrentProjectFilePath { get; set; }
		/// <summary>
		/// Set by DoOperation for operations that alter project content, and by image loading,
		/// relinking and template selection; cleared only by Initialize and by a successful
		/// SaveProject.
		/// </summary>
		public Boolean IsProjectChanged { get; set; }

		#region INITIALIZE
		/// <summary>
		/// Private, so only the static field creates the instance; the two thumbnail sizes come
		/// from ConfigManager integers cast to eThumbnailSize, and Initialize then resets
		/// everything else.
		/// </summary>
		private RenvaRenManager()
		{
			this.OriginalPhotoList = new List<PhotoData>();
			this.PhotoList = new List<PhotoData>();

			this.FolderManager = new FolderDataManager();
			this.HistoryManager = new HistoryManager(10);
			this.AbmTemplateManager = new AbmTemplateManager();
			this.FilterOptionFolderNames = new List<String>();

			this.Setting = new AppSetting();
			this.Setting.ThumbnailImageSize = (eThumbnailSize)ConfigManager.GetIntValue("THUMBNAIL_IMAGE_SIZE");
			this.Setting.SelectImageSize = (eThumbnailSize)ConfigManager.GetIntValue("SORTING_IMAGE_SIZE");


			this.Initialize();
			this.UpdateAllUI();
		}

		/// <summary>
		/// Resets the session to an empty project: sort from config, no filter, single preview, no
		/// selection, empty history and photo lists, no folder, every cached image dropped from
		/// ImageDataManager and no current project file. It raises no events, so the constructor,
		/// OpenProject and CreateNewProject follow it with UpdateAllUI or their own refresh.
		/// </summary>
		private void Initialize()
		{
			/// サムネイル系初期化
			this.SortType = (eThumbnailSortType)ConfigManager.GetIntValue("THUMBNAIL_SORT_TYPE");
			this.SortOrder = (eThumbnailSortOrder)ConfigManager.GetIntValue("THUMBNAIL_SORT_ORDER");
			this.FilterOption = eFilterOption.None;
			this.FilterOptionFolderNames.Clear();

			this.PreviewType = ePreviewType.Single;
			this.SelectedPhotos = new PhotoData[0];

			this.HistoryManager.ClearHistory();
			this.OriginalPhotoList.Clear();
			this.PhotoList.Clear();
			this.Folder = null;

			ImageDataManager.SharedManager().ClearAllImages();

			this.CurrentProjectFilePath = null;
			this.IsProjectChanged = false;
		}

		/// <summary>
		/// Raises the four main-state events with the current, often empty, state so every listener
		/// redraws; the null operation tells thumbnail-list listeners that no operation caused the
		/// update.
		/// </summary>
		private void UpdateAllUI()
		{
			this.OnDidUpdateThumbnailList(null);
			this.OnDidChangeSelectedThumbnail();
			this.OnDidUpdatePreviewImage();
			this.OnDidUpdateSelectFolder();
		}
		#endregion

		/// <summary>
		/// Returns the one instance built at type initialization.
		/// </summary>
		public static RenvaRenManager SharedManager()
		{
			return sRenvaRenManager;
		}

		#region DO OPERATION
		/// <summary>
		/// 操作を行う。履歴を保存したい場合はisHistoryMoveをfalseにする
		/// </summary>
		/// <returns>履歴情報</returns>
		public void DoOperation(OperationItem operation, Boolean ignoreHistory = false, Boolean isHistoryMove = false)
		{
			// isModifyProject starts true and the switch clears it for operations that only change
			// view state, stored templates or files outside the project. ignoreHistory keeps the
			// returned HistoryItem off the stack; isHistoryMove is forwarded to handlers that skip
			// their confirmation dialogs during undo and redo. Handlers that do background work
			// return null and record history themselves.
			Boolean isModifyProject = true;

			// Each operation is logged by type name before dispatch, including types the switch
			// does not handle.
			AppLogManager.SharedManager().AppendLog(operation.GetType().Name);

			HistoryItem history = null;

			switch (operation)
			{
				case FileAddOperation opr:
					history = this.AddImageFile(opr);
					isModifyProject = false;
					break;
				case SelectThumbnailOperation opr:
					// Dropped while ChangeSelectedPhotos is raising DidChangeSelectedThumbnail, so
					// a handler reacting to the selection cannot loop back into it.
					if (!this.IsChangingSelectedThumbnail)
					{
						this.SelectThumbnail(opr);
					}
					isModifyProject = false;
					break;
				case SelectPhotoOperation opr:
					history = this.SelectPhoto(opr);
					break;
				case SetThumbnailSizeOperation opr:
					history = this.SetThumbnailSize(opr);
					isModifyProject = false;
					break;
				case ChangePreviewTypeOperation opr:
					history = this.ChangePreviewType(opr);
					// A preview-type change replayed with ignoreHistory set, as HistoryMove does,
					// does not mark the project as changed.
					isModifyProject = !ignoreHistory;
					break;
				case ChangeLabelOperation opr:
					history = this.ChangeLabel(opr);
					break;
				case ChangeRateOperation opr:
					history = this.ChangeRate(opr);
					break;
				case ChangeSortOptionOperation opr:
					history = this.ChangeSortOption(opr);
					break;
				case ChangeFilterOptionOperation opr:
					history = this.ChangeFilterOption(opr);
					break;
				case ChangePreviewLockOperation opr:
					history = this.ChangePreviewLock(opr);
					break;
				case CopyImageOperation opr:
					history = this.CopyImages(opr, ignoreHistory, isHistoryMove);
					break;
				case RotateImageOperation opr:
					history = this.RotateImage(opr);
					break;
				case RemovePhotoOperation opr:
					history = this.DeleteImage(opr);
					break;
				case ChangeSelectFolderOperation opr:
					history = this.ChangeSelectFolder(opr, isHistoryMove);
					break;
				case AddSelectFolderOperation opr:
					history = this.AddSelectFolder(opr);
					break;
				case DeleteSelectFolderOperation opr:
					history = this.DeleteSelectFolder(opr);
					break;
				case RenameSelectFolderOperation opr:
					history = this.RenameSelectFolder(opr);
					break;
				case AddUserDefTemplateOperation opr:
					history = this.AddUserDefTemplate(opr, isHistoryMove);
					isModifyProject = false;
					break;
				case AddAttachFilesOperation opr:
					history = this.AddAttachFiles(opr);
					break;
				case RemoveAttachFilesOperation opr:
					history = this.RemoveAttachFiles(opr);
					break;
				case DeleteUserDefTemplateOperation opr:
					history = this.DeleteUserDefTemplate(opr);
					isModifyProject = false;
					break;
				case EditUserDefTemplateOperation opr:
					history = this.EditUserDefTemplate(opr);
					isModifyProject = false;
					break;
				case MoveUserDefTemplateOperation opr:
					history = this.MoveUserDefTemplate(opr);
					isModifyProject = false;
					break;
				// SwapFolderDataOperataion and DeleteFileOperation return no history of their own;
				// they appear as steps inside the undo and redo lists that SelectPhoto, the folder
				// handlers and CopyImages build.
				case SwapFolderDataOperataion opr:
					this.SwapFolderData(opr);
					break;
				case DeleteFileOperation opr:
					this.DeleteFile(opr);
					break;
				case SaveProjectOperation opr:
					this.SaveProject(opr);
					isModifyProject = false;
					break;
				case OpenProjectOperation opr:
					this.OpenProject(opr);
					isModifyProject = false;
					break;
				case CreateNewProjectOperation opr:
					this.CreateNewProject(opr);
					isModifyProject = false;
					break;
				case RelinkAttachFileOperation opr:
					this.RelinkAttachFile(opr);
					break;
				default: break;
			}

			if (history != null && !ignoreHistory)
			{
				HistoryManager.PushHistory(history);
			}

			// Only ever ORs in true, so a later operation that modifies nothing never clears a
			// pending change.
			this.IsProjectChanged |= isModifyProject;
		}

		#region IMAGE FILES
		/// <summary>
		/// サムネイル用の画像ファイル追加
		/// </summary>
		private HistoryItem AddImageFile(FileAddOperation operation)
		{
			// DoWork sorts the paths by file name, keeps .jpg and .jpeg files and adds them
			// through AddImagesToManager off the UI thread; RunWorkerCompleted then reports
			// results, refreshes the view, pushes history and runs follow-up operations. The
			// method returns null at once, so DoOperation pushes nothing and the history entry, if
			// any, is pushed on completion.
			BackgroundWorker bw = new BackgroundWorker();

			bw.DoWork += (s, e) =>
			{
				/// JPG, JPEGファイルのみ(ソート後適用する)
				String[] paths = operation.FilePathArray
					.OrderBy(t => Path.GetFileName(t))
					.ToArray();
				// Filtering after the sort keeps the name order; extensions are compared
				// lower-cased, so IMG.JPG and a.Jpeg both pass, while other extensions are dropped
				// without being counted as failures.
				paths = paths
					.Where(t => Path.GetExtension(t).ToLower() == ".jpg" || Path.GetExtension(t).ToLower() == ".jpeg")
					.ToArray();

				AddImageResultData result = this.AddImagesToManager(paths, operation.ShowDialogObject);
				e.Result = result;
			};

			bw.RunWorkerCompleted += (s, e) =>
			{
				/// 画像追加結果
				AddImageResultData result = e.Result as AddImageResultData;

				// The progress dialog is closed before any result message is shown.
				operation.ShowDialogObject?.CloseProgressDialog();
				this.ShowAddImageResult(result, operation.ShowDialogObject);

				/// 見え方を再設定(このままisHistoryMove=trueで渡す)
				this.FilterPhotos();
				this.SortPhotos();


				/// 表示を更新
				String[] addFileNames = result.AddFileNames;
				// The list event and the project-changed flag follow only when at least one file
				// was added; FilterPhotos and SortPhotos above still run so PhotoList is current
				// for the first-photo fallback below.
				if (addFileNames.Any())
				{
					this.UpdateThumbnailList(operation);
					this.IsProjectChanged = true;
				}

				/// 何も選んでいない状態なら、先頭のものを表示しておく
				/// (エラー時のために保険としておいている)
				if (this.SelectedPhotos == null || !this.SelectedPhotos.Any())
				{
					if (this.PhotoList.Any())
					{
						// Falls back to the first photo of the filtered, sorted list so the
						// preview is not left empty.
						this.ChangeSelectedPhoto(this.PhotoList.First(), ePanelType.ThumbnailPanel, null);
					}
				}

				/// 履歴として、画像取り除きオペレーションを追加する
				if (operation.SaveHistoryAfterAdd && addFileNames.Any())
				{
					// Undo removes exactly the files that were added, not the whole request; the
					// redo FileAddOperation has SaveHistoryAfterAdd false so replaying it does not
					// push a second entry on top of the one being replayed.
					RemovePhotoOperation removeOpr = new RemovePhotoOperation(addFileNames);
					FileAddOperation addOpr = new FileAddOperation(addFileNames);
					addOpr.SaveHistoryAfterAdd = false;
					HistoryItem addHistory = new HistoryItem(removeOpr, addOpr);
					this.HistoryManager.PushHistory(addHistory);
				}

				/// 画像読み込み後に何らかの操作をする場合は実施
				if (operation.DoOperationItemAfterAdd != null)
				{
					// Follow-up operations run only after loading finishes, because they look
					// photos up by path in OriginalPhotoList; DeleteImage's undo depends on this
					// to restore folders, labels, rates and locks on the newly created PhotoData
					// objects.
					foreach (OperationItem opr in operation.DoOperationItemAfterAdd)
					{
						// The follow-ups join history only when the add itself saved history.
						Boolean ignoreHistory = !operation.SaveHistoryAfterAdd;
						this.DoOperation(opr, ignoreHistory);
					}
				}
			};

			bw.RunWorkerAsync();
			operation.ShowDialogObject?.ShowProgressDialog(AppWords.GetString("IDS_MESSAGE_IMAGE_LOADING_PROGRESS"), true);
			return null;
		}

		/// <summary>
		/// 画像をImageDataManagerに追加する。重複などがあればFailedFileNames、ExistFileNamesで報告
		/// </summary>
		/// <returns>画像読み込み結果</returns>
		private AddImageResultData AddImagesToManager(String[] files, IShowDialog dialog)
		{
			// Runs on worker threads for AddImageFile, CopyImages and OpenProject and appends to
			// OriginalPhotoList. Each path ends one of four ways: the loop stops at the photo
			// limit, the path is skipped as a name duplicate, it is skipped as a broken image, or
			// it becomes a new PhotoData. Example with a limit of 100 and 99 loaded: the first
			// valid new file is added, then LimitReached is set and every remaining path is left
			// out of all three result lists.
			int imageMaxNum = ConfigManager.GetIntValue("THUMBNAIL_IMAGE_NUM_MAX");
			ImageDataManager iManager = ImageDataManager.SharedManager();

			AddImageResultData result = new AddImageResultData();
			List<String> addFileNames = new List<String>();
			List<String> failedFileNames = new List<String>();
			List<String> existFileNames = new List<String>();

			for (int i = 0, fileCount = files.Count(); i < fileCount; i++)
			{
				// Progress reports the 1-based position of the file being handled, so it reaches
				// fileCount on the last file even when that file is skipped.
				dialog?.UpdateProgressDialog(fileCount, i + 1);

				String path = files[i];

				// The limit is checked before each file against all loaded photos, not just this
				// batch.
				if (this.OriginalPhotoList.Count() >= imageMaxNum)
				{
					result.LimitReached = true;
					break;
				}

				/// 名前重複はスキップする
				String fileName = Path.GetFileName(path);
				// Duplicates are found by file name alone: a second IMG_0001.jpg from another
				// directory goes to ExistFileNames even though its path differs.
				// ChangeSelectedPhotos applies the same name rule when relinking.
				if (this.OriginalPhotoList.Any(t => t.FileName == fileName))
				{
					existFileNames.Add(path);
					continue;
				}

				/// 画像がブロークンの場合はスキップ
				if (iManager.AddImage(path) == ImageDataManager.AddImageResult.InvalidImage)
				{
					failedFileNames.Add(path);
					continue;
				}

				PhotoData photo = new PhotoData(path);
				this.OriginalPhotoList.Add(photo);
				addFileNames.Add(path);
			}

			result.AddFileNames = addFileNames.ToArray();
			result.FailedFileNames = failedFileNames.ToArray();
			result.ExistFileNames = existFileNames.ToArray();

			return result;
		}

		/// <summary>
		/// 画像読み込みの結果を表示する
		/// </summary>
		private void ShowAddImageResult(AddImageResultData result, IShowDialog dialog)
		{
			// Shows up to three separate dialogs in a fixed order: limit, broken files, duplicate
			// names. Each list names at most its first three files, comma-joined, so five
			// duplicates show only the first three names.
			if (result == null)
			{
				return;
			}

			/// 画像読み込み上限に達した
			if (result.LimitReached)
			{
				int imageMaxNum = ConfigManager.GetIntValue("THUMBNAIL_IMAGE_NUM_MAX");
				String message = string.Format(AppWords.GetString("IDS_MESSAGE_IMAGE_NUM_LIMIT"), imageMaxNum);

				dialog?.ShowMessageDialog(message);
			}

			/// サムネイルが正常に読み込めなかった
			if (result.FailedFileNames?.Any() == true)
			{
				String fileNames = String.Join(",", result.FailedFileNames.Take(3).Select(t => Path.GetFileName(t)));
				String message = string.Format(AppWords.GetString("IDS_MESSAGE_IMAGE_FILE_BROKEN"), fileNames);

				dialog?.ShowMessageDialog(message);
			}

			/// ファイル名重複
			if (result.ExistFileNames?.Any() == true)
			{
				String fileNames = String.Join(",", result.ExistFileNames.Take(3).Select(t => Path.GetFileName(t)));
				String message = string.Format(AppWords.GetString("IDS_MESSAGE_FILENAME_DUPLICATE"), fileNames);

				dialog?.ShowMessageDialog(message);
			}
		}
		#endregion

		#region SELECT THUMBNAIL
		/// <summary>
		/// サムネイル選択
		/// </summary>
		private void SelectThumbnail(SelectThumbnailOperation operation)
		{
			// The only path that passes RestoreFileLinkIfPossible and the dialog through; every
			// other caller of ChangeSelectedPhotos leaves link restoring off.
			PhotoData[] photos = operation.SelectedThumbnail;


			this.ChangeSelectedPhotos(photos, operation.Panel, operation.FolderName, operation.RestoreFileLinkIfPossible, operation.ShowDialogObject);
		}

		/// <summary>
		/// 選んだサムネイル変更、1枚選択
		/// </summary>
		private void ChangeSelectedPhoto(PhotoData photo, ePanelType panel, String folderName)
		{
			// A null photo clears the selection with an empty array rather than null.
			if (photo == null)
			{
				this.ChangeSelectedPhotos(new PhotoData[0], panel, folderName);
            }
			else
			{
				this.ChangeSelectedPhotos(new PhotoData[] { photo }, panel, folderName);
            }
		}

		/// <summary>
		/// 選んだサムネイル変更
		/// </summary>
		private async void ChangeSelectedPhotos(PhotoData[] photoArray, ePanelType panel, String folderName, Boolean restoreFileLinkIfPossible = false, IShowDialog showDialogObject = null)
		{
			// async void: the caller resumes at the first await, so when a relink leads to
			// RefreshImages, the preview and selection events below fire only after that refresh
			// completes. The selection fields are assigned first, so they already hold the new
			// values during the wait.
			this.SelectedPhotos = photoArray;
			this.SelectedPhotosPanel = panel;
			this.SelectedPhotosFolderName = folderName;

			// Relinking is offered only for a single selected photo whose image is not loaded in
			// ImageDataManager.
			if (restoreFileLinkIfPossible && photoArray.Length == 1 && ImageDataManager.SharedManager().GetImageData(photoArray.First().FilePath) == null)
			{
				PhotoData selectedPhoto = photoArray.First();
				// path is null when no dialog is available or the file dialog returns none;
				// Path.GetFileName and GetDirectoryName return null for null, and the check below
				// then skips the relink while the events at the end still fire.
				String path = showDialogObject?.ShowFileSelectDialog(selectedPhoto.FilePath, FileSelectDialogType.Image);
				String selectedFileName = Path.GetFileName(path);
				String selectedPhotoDir = Path.GetDirectoryName(path);

				if (path != null)
				{
					/// 候補になるファイル名が被っている場合は、リンクを復元しない
					if (this.OriginalPhotoList.Where(t => t != selectedPhoto)
						.Any(t => t.FileName == selectedFileName))
					{
						showDialogObject?.ShowMessageDialog(String.Format(AppWords.GetString("IDS_MESSAGE_FILENAME_DUPLICATE"), selectedFileName));
						// Returns before the preview and selection events are raised, although
						// SelectedPhotos was already changed above.
						return;
					}

					// Every path change is mirrored into HistoryManager.ReplaceFilePath, old path
					// first.
					String selectedPhotoOldPath = selectedPhoto.FilePath;
					selectedPhoto.ChangeFilePath(path);
					this.HistoryManager.ReplaceFilePath(selectedPhotoOldPath, path);

					String selectedPhotoOldDir = Path.GetDirectoryName(selectedPhotoOldPath);

					/// 同じファイル階層にあるものはまとめて復元する
					var sameDirPhotos = this.OriginalPhotoList.Where(t => t != selectedPhoto)
						.Where(t => ImageDataManager.SharedManager().GetImageData(t.FilePath) == null)
						.Where(t => Path.GetDirectoryName(t.FilePath) == selectedPhotoOldDir)
						.ToList();
					// Example: selected C:\a\x.jpg relinked to D:\b\x.jpg; another unloaded photo
					// C:\a\y.jpg is moved to D:\b\y.jpg whether or not that file exists. The old
					// paths are captured before the loop so RefreshImages can put back any that
					// turn out to be broken.
					String[] photoOldPathArray = sameDirPhotos.Select(t => t.FilePath).ToArray();
					foreach (PhotoData photo in sameDirPhotos)
					{
						String oldPath = photo.FilePath;
						String newPath = Path.Combine(selectedPhotoDir, photo.FileName);
						
						photo.ChangeFilePath(newPath);
						this.HistoryManager.ReplaceFilePath(oldPath, newPath);
					}

					/// 画像リンクが復活したらサムネイルなどを更新
					await this.RefreshImages(showDialogObject, true, path, selectedPhotoOldPath, photoOldPathArray);
				}
			}

			this.OnDidUpdatePreviewImage();

			/// 値を設定し直すとイベントが飛ぶので、待避しておいて値を戻す
			this.IsChangingSelectedThumbnail = true;
			this.OnDidChangeSelectedThumbnail();
			this.IsChangingSelectedThumbnail = false;
		}
		#endregion

		#region CHANGE PREVIEW
		/// <summary>
		/// 選択中のサムネイルから、表示する写真リストを作成
		/// </summary>
		internal PhotoData[] GetPreviewImages()
		{
			// One slot per preview pane: locked photos go first at their 1-based LockPosition,
			// then the selected photo and the unlocked photos after it fill the empty slots left
			// to right. Example: PhotoList [A,B,C,D,E], B locked at position 2, C selected,
			// Horizontal_3: slots start as [-,B,-], C and D fill the gaps, giving [C,B,D]. Slots
			// stay null when the list runs out, and with no anchor found only locked photos
			// appear.
			int previewCount = 1;
			switch (this.PreviewType)
			{
				case ePreviewType.Single: previewCount = 1; break;
				case ePreviewType.Horizontal_2: previewCount = 2; break;
				case ePreviewType.Horizontal_3: previewCount = 3; break;
				case ePreviewType.Vertical_2: previewCount = 2; break;
				case ePreviewType.Vertical_3: previewCount = 3; break;
				case ePreviewType.Square_4: previewCount = 4; break;
				default: break;
			}

			PhotoData[] previewPhotos = new PhotoData[previewCount];

			/// 固定されているものを先に入れる
			var lockedPhotos = this.PhotoList.Where(t => t.Locked);
			foreach (PhotoData photo in lockedPhotos)
			{
				// Locked photos come from PhotoList, which FilterPhotos always keeps them in.
				// LockPosition must lie within 1..previewCount; ChangePreviewType clears every
				// lock so a position from a larger layout cannot index past a smaller array.
				previewPhotos[photo.LockPosition - 1] = photo;
			}

			/// 選択フォルダからP写真を選択中の場合の表示写真を調整
			List<PhotoData> photoList = this.PhotoList;
			if (this.SelectedPhotosPanel == ePanelType.SelectFolderPanel)
			{
				FolderItem folder = this.Folder?.FolderList.FirstOrDefault(t => t.Name == this.SelectedPhotosFolderName);
				photoList = folder == null ? new List<PhotoData>() : folder.PhotoList;
			}

			// Only the first selected photo anchors the preview; idx is -1 when nothing is
			// selected or that photo is not in the chosen list.
			int idx = photoList.IndexOf(this.SelectedPhotos.FirstOrDefault());
			if (idx < 0)
			{
				return previewPhotos;
			}

			/// 固定されていないものを選択中リストから付けたしていく
			List<PhotoData> unlockedScope = photoList.Skip(idx).Where(t => !t.Locked).ToList();
			int unlockedIdx = 0;
			for (int i = 0; i < previewPhotos.Length; i++)
			{
				if (previewPhotos[i] == null && unlockedScope.Count > unlockedIdx)
				{
					previewPhotos[i] = unlockedScope[unlockedIdx++];
				}
			}

			return previewPhotos;
		}
		#endregion

		#region SELECT LIST
		/// <summary>
		/// フォルダ選択リストにドラッグアンドドロップした場合の動作
		/// </summary>
		private HistoryItem SelectPhoto(SelectPhotoOperation operation)
		{
			// Move adds each photo to toFolder once and removes it from fromFolder when one is
			// named; with no fromFolder the photo comes from the thumbnail list, so one photo can
			// sit in several folders. Remove only takes photos out of fromFolder. The folder is
			// cloned before and after the change, and the history swaps between the two clones.
			PhotoData[] photoArray = operation.PhotoArray;
			FolderItem toFolder = this.Folder.FolderList.FirstOrDefault(t => t.Name == operation.ToFolderName);

			FolderItem fromFolder = this.Folder.FolderList.FirstOrDefault(t => t.Name == operation.FromFolderName);

			// At least one folder name must resolve; otherwise a generic error is shown and no
			// history is produced.
			if (toFolder == null && fromFolder == null)
			{
				operation.ShowDialogObject?.ShowMessageDialog(AppWords.GetString("IDS_COMMON_ERROR_MESSAGE"));
				return null;
			}

			FolderData prevFolderData = this.Folder.Clone();

			foreach (PhotoData photo in photoArray)
			{
				switch (operation.OperationType)
				{
					case SelectPhotoOperation.eOperationType.Move:
						{
							if (fromFolder?.PhotoList.Contains(photo) == true)
							{
								fromFolder.PhotoList.Remove(photo);
							}

							// This break leaves only the switch case, so the loop continues with
							// the next photo.
							if (toFolder.PhotoList.Contains(photo))
							{
								break;
							}

							toFolder.PhotoList.Add(photo);
							break;
						}
					case SelectPhotoOperation.eOperationType.Remove:
						{
							if (fromFolder.PhotoList.Contains(photo))
							{
								fromFolder.PhotoList.Remove(photo);
							}
							break;
						}
				}
			}

			if (fromFolder != null)
			{
				this.OnDidUpdateFolderItem(fromFolder);
			}

			if (toFolder != null)
			{
				this.OnDidUpdateFolderItem(toFolder);
			}

			this.UpdateThumbnailList(operation);
			// All of PhotoList is reported because UpdateThumbnailList has just recounted
			// SelectCount for every photo.
			this.OnDidChangeThumbnailInfo(this.PhotoList.ToArray());

			// 移動元のフォルダが指定されていない場合はサムネイルリストから移動なので無視
			if (operation.OperationType == SelectPhotoOperation.eOperationType.Move && operation.FromFolderName != null)
			{
				// Dragging between folders moves the selection to the dropped photos in the target
				// folder's panel.
				this.ChangeSelectedPhotos(photoArray, ePanelType.SelectFolderPanel, operation.ToFolderName);
			}
			FolderData newFolderData = this.Folder.Clone();
			HistoryItem swapHistory = new HistoryItem(new SwapFolderDataOperataion(newFolderData, prevFolderData), new SwapFolderDataOperataion(prevFolderData, newFolderData));
			return swapHistory;
		}

		/// <summary>
		/// 写真情報が変わった際に選択数を更新する
		/// </summary>
		private void UpdateSelectCount()
		{
			/// まとめる
			IEnumerable<PhotoData> folderList = this.Folder?.FolderList?.SelectMany(t => t.PhotoList);
			// SelectCount is the number of folders holding the photo: a photo in F1 and F2 gets 2,
			// and every photo gets 0 when there is no folder. Photos hidden by the filter are
			// recounted too.
			foreach (PhotoData item in this.OriginalPhotoList)
			{
				item.SelectCount = folderList?.Count(t => t == item) ?? 0;
			}
		}
		#endregion

		#region THUMBNAIL & PREVIEW
		/// <summary>
		/// サムネイルサイズを変更
		/// </summary>
		private HistoryItem SetThumbnailSize(SetThumbnailSizeOperation operation)
		{
			// Small is only a placeholder for a PanelArea outside the three cases, for which no
			// setting changes.
			eThumbnailSize prevSize = eThumbnailSize.Small;
			switch (operation.PanelArea)
			{
				case ePanelArea.Select:
					{
						prevSize = this.Setting.SelectImageSize;
						this.Setting.SelectImageSize = operation.ThumbnailSize;
						this.OnDidChangeThumbnailSize(operation);
						break;
					}
				case ePanelArea.Thumbnail:
					{
						prevSize = this.Setting.ThumbnailImageSize;
						this.Setting.ThumbnailImageSize = operation.ThumbnailSize;
						/// 一覧は1回だけでいいのでUpdateListはここではしない
						this.OnDidChangeThumbnailSize(operation);
						break;
					}
				case ePanelArea.Order:
					{
						prevSize = this.Setting.OrderWindowImageSize;
						this.Setting.OrderWindowImageSize = operation.ThumbnailSize;
						this.OnDidChangeThumbnailSize(operation);
						break;
					}
			}

			/// 履歴を返す
			return new HistoryItem(new SetThumbnailSizeOperation(operation.PanelArea, prevSize), operation);
		}

		/// <summary>
		/// サムネイルの表示タイプを変更
		/// </summary>
		private HistoryItem ChangePreviewType(ChangePreviewTypeOperation operation)
		{
			/// 履歴を返す
			HistoryItem history = new HistoryItem(new ChangePreviewTypeOperation(this.PreviewType), operation);

			// The undo entry above captured PreviewType before this assignment. Every lock is
			// cleared because LockPosition indexes slots of the old layout and could point past
			// the end of the new slot array in GetPreviewImages.
			this.PreviewType = operation.PreviewType;
			foreach (PhotoData p in this.OriginalPhotoList)
			{
				p.LockThumbnail(0, 0);
			}

			this.OnDidUpdatePreviewImage();
			this.UpdateThumbnailList(operation);
			this.OnDidChangeThumbnailInfo(this.SelectedPhotos);

			return history;
		}

		/// <summary>
		/// ラベルの変更
		/// </summary>
		private HistoryItem ChangeLabel(ChangeLabelOperation operation)
		{
			// Previous labels are read from the PhotoData objects the operation carries, while new
			// labels go to the photo in OriginalPhotoList with the same FilePath. That path match
			// lets an undo recorded by DeleteImage reach the new PhotoData objects created when
			// the files are added back. Photos no longer loaded are skipped, and a null
			// TargetPhotos yields no history.
			KeyValuePair<PhotoData, eColorLabel>[] photos = operation.TargetPhotos;
			if (photos == null)
			{
				return null;
			}

			KeyValuePair<PhotoData, eColorLabel>[] prevData = photos.Select(t => new KeyValuePair<PhotoData, eColorLabel>(t.Key, t.Key.Label)).ToArray();

			/// 履歴を返す
			HistoryItem history = new HistoryItem(new ChangeLabelOperation(prevData), operation);
			List<PhotoData> changedPhotos = new List<PhotoData>();

			foreach (KeyValuePair<PhotoData, eColorLabel> pair in photos)
			{
				PhotoData photo = this.OriginalPhotoList.FirstOrDefault(t => t.FilePath == pair.Key.FilePath);
				if (photo != null)
				{
					photo.Label = pair.Value;
					changedPhotos.Add(photo);
				}
			}

			this.UpdateThumbnailList(operation);
			this.OnDidChangeThumbnailInfo(changedPhotos.ToArray());
			return history;
		}

		/// <summary>
		/// 写真のレート変更
		/// </summary>
		private HistoryItem ChangeRate(ChangeRateOperation operation)
		{
			// Same scheme as ChangeLabel: previous rates from the carried objects, new rates
			// applied by FilePath match, unmatched paths skipped.
			KeyValuePair<PhotoData, int>[] photos = operation.TargetPhotos;
			if (photos == null)
			{
				return null;
			}

			KeyValuePair<PhotoData, int>[] prevData = photos.Select(t => new KeyValuePair<PhotoData, int>(t.Key, t.Key.Rate)).ToArray();

			/// 履歴を返す
			HistoryItem history = new HistoryItem(new ChangeRateOperation(prevData), operation);
			List<PhotoData> changedPhotos = new List<PhotoData>();

			foreach (KeyValuePair<PhotoData, int> pair in photos)
			{
				PhotoData photo = this.OriginalPhotoList.FirstOrDefault(t => t.FilePath == pair.Key.FilePath);
				if (photo != null)
				{
					photo.Rate = pair.Value;
					changedPhotos.Add(photo);
				}
			}

			this.UpdateThumbnailList(operation);
			this.OnDidChangeThumbnailInfo(changedPhotos.ToArray());

			return history;
		}

		/// <summary>
		/// 並び替え設定変更
		/// </summary>
		private HistoryItem ChangeSortOption(ChangeSortOptionOperation operation)
		{
			// The undo entry restores sort type and order together.
			ChangeSortOptionOperation prevOpr = new ChangeSortOptionOperation(this.SortType, this.SortOrder);
			this.SortType = operation.SortType;
			this.SortOrder = operation.SortOrder;

			this.UpdateThumbnailList(operation);
			return new HistoryItem(prevOpr, operation);
		}

		/// <summary>
		/// 並び替え
		/// </summary>
		private void SortPhotos()
		{
			/// 履歴を復元できるように、ソートはmOriginalPhotoListではなくmPhotoListのみ行う
			IEnumerable<PhotoData> sortedList = this.PhotoList;
			// Every branch orders by the chosen key and then by file name in the same direction,
			// so equal keys never keep an arbitrary order. In the date sorts a photo without image
			// data gets a null date, which sorts before every real date ascending and after them
			// descending. An unknown SortType keeps the current order, still copied into a new
			// list.
			ImageDataManager imanager = ImageDataManager.SharedManager();
			Boolean asc = this.SortOrder == eThumbnailSortOrder.Asc;

			switch (this.SortType)
			{
				case eThumbnailSortType.FileName:
					{
						if (asc)
						{
							sortedList = this.PhotoList.OrderBy(t => t.FileName);
						}
						else
						{
							sortedList = this.PhotoList.OrderByDescending(t => t.FileName);
						}
						break;
					}
				case eThumbnailSortType.ShootingDate:
					{
						var withShootingDatePhotoDataList = this.PhotoList.Select(t => new { data = t, date = imanager.GetImageData(t.FilePath)?.ShootDate });
						if (asc)
						{
							sortedList = withShootingDatePhotoDataList.OrderBy(t => t.date).ThenBy(t => t.data.FileName).Select(t => t.data);
						}
						else
						{
							sortedList = withShootingDatePhotoDataList.OrderByDescending(t => t.date).ThenByDescending(t => t.data.FileName).Select(t => t.data);
						}
						break;
					}
				case eThumbnailSortType.UpdateDate:
					{
						var withUpdateDatePhotoDataList = this.PhotoList.Select(t => new { data = t, date = imanager.GetImageData(t.FilePath)?.UpdateDate });
						if (asc)
						{
							sortedList = withUpdateDatePhotoDataList.OrderBy(t => t.date).ThenBy(t => t.data.FileName).Select(t => t.data);
						}
						else
						{
							sortedList = withUpdateDatePhotoDataList.OrderByDescending(t => t.date).ThenByDescending(t => t.data.FileName).Select(t => t.data);
						}
						break;
					}
				case eThumbnailSortType.Label:
					{
						if (asc)
						{
							sortedList = this.PhotoList.OrderBy(t => t.Label).ThenBy(t => t.FileName);
						}
						else
						{
							sortedList = this.PhotoList.OrderByDescending(t => t.Label).ThenByDescending(t => t.FileName);
						}
						break;
					}
				case eThumbnailSortType.Rating:
					{
						if (asc)
						{
							sortedList = this.PhotoList.OrderBy(t => t.Rate).ThenBy(t => t.FileName);
						}
						else
						{
							sortedList = this.PhotoList.OrderByDescending(t => t.Rate).ThenByDescending(t => t.FileName);
						}
						break;
					}
				case eThumbnailSortType.SortedFolder:
					{
						// Photos come out grouped by folder in FolderList order, each group by
						// file name, each photo only at its first folder and only if it passes the
						// filter; photos in no folder follow by file name. Descending reverses the
						// whole list, so those come first. Example: F1 {b,a}, F2 {a,c}, PhotoList
						// {a,b,c,d}: ascending a,b,c,d, descending d,c,b,a.
						List<PhotoData> list = new List<PhotoData>();
						if (this.Folder != null)
						{
							foreach (PhotoData photo in this.Folder.FolderList.SelectMany(t => t.PhotoList.OrderBy(p => p.FileName)).ToArray())
							{
								if (!list.Contains(photo) && this.PhotoList.Contains(photo))
								{
									list.Add(photo);
								}
							}
						}
						list.AddRange(this.PhotoList.Except(list).OrderBy(t => t.FileName));

						if (!asc)
						{
							list.Reverse();
						}

						sortedList = list;
						break;
					}
			}

			this.PhotoList = sortedList.ToList();
		}
		#endregion

		#region FILTER
		private HistoryItem ChangeFilterOption(ChangeFilterOptionOperation operation)
		{
			// A non-None request toggles the bits it names: with FilterOption Rating5 and a
			// request Rating5|Rating4, Rating5 is cleared and Rating4 set. The undo entry is the
			// same request, because toggling the same bits and folder names again restores the
			// earlier state. A None request clears everything, and its undo toggles the previous
			// bits and names onto the empty state, which sets them back.
			eFilterOption opr = operation.FilterOption;
			String[] folderNames = operation.FolderNames;
			// newOption starts from the current option, so bits the request does not name are
			// kept.
			eFilterOption newOption = this.FilterOption;

			/// None（フィルタ解除）の場合は、前の状態を保存しておいて、フィルタをやめる
			ChangeFilterOptionOperation prevOpr;
			if (opr == eFilterOption.None)
			{
				prevOpr = new ChangeFilterOptionOperation(this.FilterOption, this.FilterOptionFolderNames.ToArray());
				newOption = eFilterOption.None;
				this.FilterOptionFolderNames.Clear();
			}
			else
			{
				prevOpr = new ChangeFilterOptionOperation(opr, folderNames);

				/// フィルタ適用の場合は、フラグ管理になっているので、変更のあるオプションを変えながらコピーする
				foreach (eFilterOption value in Enum.GetValues(typeof(eFilterOption)))
				{
					// Folder is skipped in the toggle loop and is derived from whether
					// FilterOptionFolderNames is empty, so that bit stays in sync with the list of
					// names. None is no filter to toggle.
					if (value == eFilterOption.Folder || value == eFilterOption.None)
						continue;

					/// ビットがONの場合のみ、フィルターの新しいオプションを更新
					if (value == (value & opr))
					{
						/// すでにある場合は除外、ない場合は追加
						if (value == (value & this.FilterOption))
						{
							newOption &= ~value;
						}
						else
						{
							newOption |= value;
						}
					}
				}

				// Folder names toggle one by one: requesting A while the list holds A removes it.
				// A request without the Folder flag leaves the list and the Folder bit as they
				// were.
				if (opr.HasFlag(eFilterOption.Folder))
				{
					foreach (String folderName in folderNames)
					{
						if (this.FilterOptionFolderNames.Contains(folderName))
						{
							this.FilterOptionFolderNames.Remove(folderName);
						} else
						{
							this.FilterOptionFolderNames.Add(folderName);
                        }
					}

					/// 指定フォルダの状態を復元
					if (this.FilterOptionFolderNames.Any())
					{
						newOption |= eFilterOption.Folder;
					}
					else
					{
						newOption &= ~eFilterOption.Folder;
					}
				}
			}

			this.FilterOption = newOption;

			this.UpdateThumbnailList(operation);
			return new HistoryItem(prevOpr, operation);
		}

		private void FilterPhotos()
		{
			// Criteria are ORed: a photo is shown if it matches any chosen rating, any chosen
			// label, the Sorted or Unsorted test or a named folder, and locked photos always show.
			// Example: Rating5|LabelRed shows photos rated 5 plus red-labelled photos of any rate.
			// The Sorted, Unsorted and folder-name criteria need a Folder and add nothing without
			// one.
			List<PhotoData> newList = new List<PhotoData>();

			/// 指定なしの場合は全てのリストを返す
			if (this.FilterOption == eFilterOption.None)
			{
				// OriginalPhotoList is used as is here; Distinct().ToList() below still gives
				// PhotoList its own list.
				newList = this.OriginalPhotoList;
			}
			else
			{
				/// 表示写真はフィルターをかけない
				newList.AddRange(this.OriginalPhotoList.Where(t => t.Locked));

				/// レート
				if ((this.FilterOption & eFilterOption.Rating5) == eFilterOption.Rating5)
				{
					newList.AddRange(this.OriginalPhotoList.Where(t => t.Rate == 5));
				}
				if ((this.FilterOption & eFilterOption.Rating4) == eFilterOption.Rating4)
				{
					newList.AddRange(this.OriginalPhotoList.Where(t => t.Rate == 4));
				}
				if ((this.FilterOption & eFilterOption.Rating3) == eFilterOption.Rating3)
				{
					newList.AddRange(this.OriginalPhotoList.Where(t => t.Rate == 3));
				}
				if ((this.FilterOption & eFilterOption.Rating2) == eFilterOption.Rating2)
				{
					newList.AddRange(this.OriginalPhotoList.Where(t => t.Rate == 2));
				}
				if ((this.FilterOption & eFilterOption.Rating1) == eFilterOption.Rating1)
				{
					newList.AddRange(this.OriginalPhotoList.Where(t => t.Rate == 1));
				}
				if ((this.FilterOption & eFilterOption.Rating0) == eFilterOption.Rating0)
				{
					newList.AddRange(this.OriginalPhotoList.Where(t => t.Rate == 0));
				}

				/// ラベル
				if ((this.FilterOption & eFilterOption.LabelRed) == eFilterOption.LabelRed)
				{
					newList.AddRange(this.OriginalPhotoList.Where(t => t.Label == eColorLabel.Red));
				}
				if ((this.FilterOption & eFilterOption.LabelBlue) == eFilterOption.LabelBlue)
				{
					newList.AddRange(this.OriginalPhotoList.Where(t => t.Label == eColorLabel.Blue));
				}
				if ((this.FilterOption & eFilterOption.LabelYellow) == eFilterOption.LabelYellow)
				{
					newList.AddRange(this.OriginalPhotoList.Where(t => t.Label == eColorLabel.Yellow));
				}
				if ((this.FilterOption & eFilterOption.LabelGreen) == eFilterOption.LabelGreen)
				{
					newList.AddRange(this.OriginalPhotoList.Where(t => t.Label == eColorLabel.Green));
				}
				if ((this.FilterOption & eFilterOption.LabelNone) == eFilterOption.LabelNone)
				{
					newList.AddRange(this.OriginalPhotoList.Where(t => t.Label == eColorLabel.None));
				}

				/// 仕分け
				if (this.Folder != null)
				{
					// A photo counts as sorted when any folder holds it; Unsorted takes the rest
					// of OriginalPhotoList.
					var sortedPhotos = this.Folder.FolderList.SelectMany(t => t.PhotoList).Distinct();

					if ((this.FilterOption & eFilterOption.Sorted) == eFilterOption.Sorted)
					{
						newList.AddRange(this.OriginalPhotoList.Intersect(sortedPhotos));
					}
					if ((this.FilterOption & eFilterOption.Unsorted) == eFilterOption.Unsorted)
					{
						newList.AddRange(this.OriginalPhotoList.Except(sortedPhotos));
					}

					foreach (FolderItem folder in this.Folder.FolderList)
					{
						if (this.FilterOptionFolderNames.Contains(folder.Name))
						{
							newList.AddRange(folder.PhotoList);
						}
					}
				}
			}

			// Distinct drops photos matched by several criteria, keeping the first; the order is
			// not final because every caller runs SortPhotos next.
			this.PhotoList = newList.Distinct().ToList();

			// If none of a thumbnail-panel selection survives the filter, the selection is
			// cleared; a selection made in the folder panel is kept because it does not come from
			// PhotoList.
			if (this.SelectedPhotos != null && this.SelectedPhotosPanel == ePanelType.ThumbnailPanel && this.PhotoList.Intersect(this.SelectedPhotos).Count() == 0)
			{
				this.ChangeSelectedPhoto(null, ePanelType.ThumbnailPanel, null);
			}
		}
		#endregion

		#region UPDATE
		/// <summary>
		/// サムネイル表示を最新版にして、日付順に整列、表示写真情報と選択写真情報も更新する
		/// </summary>
		private void UpdateThumbnailList(OperationItem operation)
		{
			/// フィルタ、日付並び替え
			FilterPhotos();
			SortPhotos();

			/// 表示を更新
			this.UpdateSelectCount();
			// The selection is captured after filtering, so a selection FilterPhotos just cleared
			// stays cleared. During DidUpdateThumbnailList SelectedPhotos is empty;
			// ChangeSelectedPhotos then restores the captured selection and raises the preview and
			// selection events.
			PhotoData[] prevPhotos = this.SelectedPhotos;
			ePanelType panel = this.SelectedPhotosPanel;
			String folderName = this.SelectedPhotosFolderName;

			this.SelectedPhotos = new PhotoData[0];

			this.OnDidUpdateThumbnailList(operation);
			this.ChangeSelectedPhotos(prevPhotos, panel, folderName);
		}
		#endregion

		private HistoryItem ChangePreviewLock(ChangePreviewLockOperation operation)
		{
			/// 現在の表示写真を調べる
			List<PhotoData> previewImages = this.GetPreviewImages().ToList();
			if (previewImages.Count() == 0)
			{
				return null;
			}

			if(previewImages.Count() == 1)
            {
				/// Singleだと固定する意味ないのでスキップ
				return null;
            }

			HistoryItem history = new HistoryItem(new ChangePreviewLockOperation(previewImages.Where(t => t != null && t.Locked)
					.OrderBy(t => t.LockOrder)
					.Select(t => new KeyValuePair<int, PhotoData>(previewImages.IndexOf(t), t))
					.ToArray()), operation);

			/// 固定状態をいったんクリアする
			foreach (PhotoData p in this.OriginalPhotoList)
			{
				p.LockThumbnail(0, 0);
			}

			for (int i = 0; i < operation.LockedPreview.Count(); i++)
			{
				// Photos are found by FilePath, so a lock list recorded before a delete and re-add
				// still reaches the new PhotoData objects.
				PhotoData target = this.OriginalPhotoList.FirstOrDefault(t => t.FilePath == operation.LockedPreview[i].Value.FilePath);
				int lockPos = operation.LockedPreview[i].Key;

				/// 名前でみつからない場合はありえないのですが、保険としてスキップする
				if (target == null)
				{
					continue;
				}

				/// 該当写真を固定写真に
				target.LockThumbnail((uint)(lockPos + 1), (uint)i);
			}

			/// 表示写真がすべてP画像で埋まっていなかった場合は、移動しない。操作順が能動的に固定した写真の上になる。
			previewImages = this.GetPreviewImages().ToList();
			// When locks fill every slot, the lock with the lowest LockOrder is released so one
			// slot stays free for the selection. Example: Horizontal_2 with both panes locked,
			// LockOrder 0 and 1: the LockOrder 0 photo is unlocked.
			if (previewImages.All(t => t != null && t.Locked))
			{
				previewImages.OrderBy(t => t.LockOrder).First().LockThumbnail(0, 0);
			}

			/// 固定状態を復元したので、表示と選択写真情報を更新
			this.IsChangingSelectedThumbnail = true;
			// The guard stays set across the refresh so selection events raised inside it cannot
			// start a nested SelectThumbnailOperation.
			this.UpdateThumbnailList(operation);
			this.OnDidChangeThumbnailInfo(this.SelectedPhotos);
			this.OnDidUpdatePreviewImage();

			this.IsChangingSelectedThumbnail = false;

			return history;
		}

		/// <summary>
		/// 画像をコピーする
		/// </summary>
		private HistoryItem CopyImages(CopyImageOperation operation, Boolean ignoreHistory, Boolean isHistoryMove)
		{
			// Photos are copied in file-name order; the confirmation shows the count with
			// thousands separators, such as 1,234, and is skipped when undo or redo replays the
			// copy.
			var photos = operation.Photos.OrderBy(t => t.FileName).ToArray();

			/// 枚数警告
			if (!isHistoryMove)
			{
				String message = String.Format(AppWords.GetString("IDS_MESSAGE_CONFIRM_COPY_IMAGE"), $"{operation.Photos.Count():#,0}");
				if (!operation.ShowDialogObject.ShowConfirmDialog(message))
				{
					return null;
				}
			}

			BackgroundWorker bw = new BackgroundWorker();
			// Shared by both worker handlers: DoWork fills it with the paths actually copied, and
			// the completion handler reads it after DoWork has finished.
			List<String> newFileList = new List<String>();

			/// ファイルコピー処理
			bw.DoWork += (s, e) =>
			{
				/// サムネイル読み込みなので重いのでワーク中に
				operation.ShowDialogObject?.ShowProgressDialog(AppWords.GetString("IDS_MESSAGE_IMAGE_COPYING"), true);
				operation.ShowDialogObject?.UpdateProgressDialog(photos.Count(), 0);

				eFileCopyResult copyResult = eFileCopyResult.Success;
				foreach (PhotoData photo in photos)
				{
					String newFilePath = null;

					// The loop stops at the first failure; files copied before it are still passed
					// to AddImagesToManager.
					try
					{
						newFilePath = this.CopyImage(photo);
						newFileList.Add(newFilePath);
					}
					catch (IOException ioex) when ((ioex.HResult & 0xFFFF) == 39 || (ioex.HResult & 0xFFFF /* STG_E_MEDIUMFULL*/) == 0x0070)
					{
						// The low 16 bits of HResult are compared with two error codes treated as
						// a full disk; any other exception ends the loop as UnknownException.
						copyResult = eFileCopyResult.DiskFull;
						break;
					}
					catch (Exception)
					{
						copyResult = eFileCopyResult.UnknownException;
						break;
					}

					operation.ShowDialogObject?.UpdateProgressDialog(photos.Count(), newFileList.Count());
				}
				operation.ShowDialogObject?.CloseProgressDialog();

				/// 取り込んでPhotoListに追加する
				operation.ShowDialogObject?.ShowProgressDialog(AppWords.GetString("IDS_MESSAGE_IMAGE_LOADING_PROGRESS"), true);
				operation.ShowDialogObject?.UpdateProgressDialog(newFileList.Count(), 0);

				// Copies go through normal loading, so a copy whose name collides, whose image is
				// broken or that exceeds the photo limit is not added.
				AddImageResultData result = this.AddImagesToManager(newFileList.ToArray(), operation.ShowDialogObject);
				operation.ShowDialogObject?.CloseProgressDialog();

				e.Result = new Tuple<eFileCopyResult, AddImageResultData>(copyResult, result);
			};

			/// 処理が終わったら、画像を表示に加える
			bw.RunWorkerCompleted += (s, e) =>
			{
				var combinedResult = (Tuple<eFileCopyResult, AddImageResultData>)e.Result;
				AddImageResultData result = combinedResult.Item2;
				eFileCopyResult copyResult = combinedResult.Item1;

				operation.ShowDialogObject?.CloseProgressDialog();

				if (copyResult == eFileCopyResult.UnknownException)
				{
					operation.ShowDialogObject?.ShowMessageDialog(AppWords.GetString("IDS_MESSAGE_COPY_IMAGE_FILE_FAILED"));
				}
				else if (copyResult == eFileCopyResult.DiskFull)
				{
					operation.ShowDialogObject?.ShowMessageDialog(AppWords.GetString("IDS_MESSAGE_IMAGE_COPY_DISK_FULL"));
				}
				this.ShowAddImageResult(result, operation.ShowDialogObject);

				/// 取り込まなかったファイルは削除しておく
				foreach (String newFile in newFileList.Except(result.AddFileNames))
				{
					// Copied files that were not added to the list are deleted from disk again.
					this.DeleteFile(newFile);
				}

				this.UpdateThumbnailList(operation);

				/// 履歴に保存する
				if (!ignoreHistory)
				{
					// Undo deletes the copied files and removes their photos; redo replays this
					// CopyImageOperation, which then skips the confirmation and pushes nothing
					// because HistoryMove passes both flags.
					DeleteFileOperation deleteFileOperation = new DeleteFileOperation(result.AddFileNames);
					RemovePhotoOperation removePhotoOperation = new RemovePhotoOperation(result.AddFileNames);
					HistoryItem copy = new HistoryItem(new OperationItem[] { deleteFileOperation, removePhotoOperation }, operation);
					this.HistoryManager.PushHistory(copy);
				}
			};

			bw.RunWorkerAsync();
			// Returns null at once; only the completion handler pushes history.
			return null;
		}

		private void DeleteFile(String newFilePath)
		{
			try
			{
				// Failures are ignored so one undeletable file does not stop the callers' loops.
				File.Delete(newFilePath);
			}
			catch (Exception)
			{
			}
		}

		private String CopyImage(PhotoData photo)
		{
			String dir = Path.GetDirectoryName(photo.FilePath);
			String fileNameNoExt = Path.GetFileNameWithoutExtension(photo.FilePath);
			String ext = Path.GetExtension(photo.FilePath);

			String path = "";
			/// 枚数を増やしながらサフィックスの有無をチェックする
			for (int idx = 0; ; idx++)
			{
				// Candidate names, with S the localized copy suffix: x_S.jpg, then x_S (2).jpg,
				// x_S (3).jpg and so on, since idx 0 has no number and idx n uses n+1. The first
				// name not on disk is used, in the source file's directory.
				String name = "";
				if (idx == 0)
				{
					name = fileNameNoExt + "_" + AppWords.GetString("IDS_IMAGE_COPY_SUFFIX");
				}
				else
				{
					name = $"{fileNameNoExt}_{AppWords.GetString("IDS_IMAGE_COPY_SUFFIX")} ({idx + 1})";
				}

				path = Path.Combine(dir, name + ext);
				if (!File.Exists(path))
				{
					break;
				}
			}

			// File.Copy is called without overwrite, so an existing target makes it throw, which
			// CopyImages turns into UnknownException.
			File.Copy(photo.FilePath, path);
			return path;
		}

		/// <summary>
		/// 写真を回転させる
		/// </summary>
		private HistoryItem RotateImage(RotateImageOperation operation)
		{
			// Rotation is applied to the OriginalPhotoList photo with the same FilePath; paths
			// that are not loaded are skipped.
			PhotoData[] photos = operation.PhotoData;

			eRotateOrientation orientation = operation.Orientation;

			/// MEMO: 本来ならクローンを作って、サムネイル側でクローンを受けとって回転作業をしなければならないが
			/// 本アプリでは、サムネイルはキャッシュにファイルをもっており、そこから読み込むので、まもなく削除されるクローンからの回転は不要
			/// もしサムネイルがファイルから読み込まれなかった場合、バグる
			foreach (PhotoData photo in photos)
			{
				PhotoData p = this.OriginalPhotoList.FirstOrDefault(t => t.FilePath == photo.FilePath);
				p?.AddRotate(orientation);
			}

			/// 通知し、見た目を更新する
			this.OnDidChangeThumbnailInfo(photos);
			this.OnDidUpdatePreviewImage();

			// Undo rotates the same photos the other way: Left becomes Right, and every other
			// value becomes Left.
			eRotateOrientation reverse = orientation == eRotateOrientation.Left ? eRotateOrientation.Right : eRotateOrientation.Left;
			return new HistoryItem(new RotateImageOperation(photos, reverse), operation);
		}

		/// <summary>
		/// 画像一覧情報テキストを取得
		/// </summary>
		public string GetImagesInfoString()
		{
			// Photos without loaded image data add nothing, since Sum over long? skips nulls and
			// returns 0 when none remain, so Value is never null. Sizes round up to 0.1 MB:
			// 1,600,000 bytes is 1.5259 MB, times 10 is 15.26, ceiling 16, giving 1.6.
			ImageDataManager imanager = ImageDataManager.SharedManager();

			int totalNum = this.OriginalPhotoList.Count();
			long? totalSize = this.OriginalPhotoList.Sum(t => imanager.GetImageData(t.FilePath)?.FileSizeInBytes);
			double totalSizeInMB = Math.Ceiling(totalSize.Value / 1048576.0 * 10) / 10;

			/// 総件数、総サイズ
			String totalMessage = string.Format(AppWords.GetString("IDS_THUMBNAIL_IMAGE_INFO_TOTAL"), $"{totalNum:#,0}", $"{totalSizeInMB:#,0.#}");

			/// フィルタされている場合
			String filteredMessage = "";

			// The filtered part is appended only while a filter is active.
			if (this.FilterOption != eFilterOption.None)
			{
				int filteredNum = this.PhotoList.Count();
				long? filteredSize = this.PhotoList.Sum(t => imanager.GetImageData(t.FilePath)?.FileSizeInBytes);
				double filteredSizeInMB = Math.Ceiling(filteredSize.Value / 1048576.0 * 10) / 10;

				filteredMessage = " " + string.Format(AppWords.GetString("IDS_THUMBNAIL_IMAGE_INFO_FILTERED"), $"{filteredNum:#,0}", $"{filteredSizeInMB:#,0.#}");
			}

			return $"{AppWords.GetString("IDS_THUMBNAIL_IMAGE_INFO_LOAD_COUNT")} {totalMessage}{filteredMessage}";
		}

		/// <summary>
		/// 選択写真にリンク切れがないかチェックする
		/// </summary>
		internal Boolean CheckSelectedFileExists(IShowDialog showDialogObject = null, Boolean checkAttachFile = true)
		{
			// Checks only photos held in folders, each once, and optionally the attached files;
			// loaded photos in no folder are not checked. It returns false at the first kind of
			// problem, so missing photos hide missing attachments from this report.
			if (this.Folder == null)
			{
				return true;
			}

			/// 画像リンクチェック
			IEnumerable<string> notFound = this.Folder.FolderList.SelectMany(t => t.PhotoList)
				.Distinct()
				.Select(t => t.FilePath)
				.Where(t => !File.Exists(t));
			if (notFound.Any())
			{
				String fileNames = String.Join(",", notFound.Select(t => Path.GetFileName(t)).Take(3));
				showDialogObject?.ShowMessageDialog(String.Format(AppWords.GetString("IDS_MESSAGE_ORDER_FILE_NOT_FOUND"), fileNames));
				return false;
			}

			/// 添付ファイルリンクチェック
			if (checkAttachFile)
			{
				IEnumerable<String> attachNotFound = this.Folder.AttachFileList.Select(t => t.FilePath).Where(t => !File.Exists(t));
				if (attachNotFound.Any())
				{
					String attachFileNames = String.Join(",", attachNotFound.Select(t => Path.GetFileName(t)).Take(3));
					showDialogObject?.ShowMessageDialog(String.Format(AppWords.GetString("IDS_MESSAGE_ATTACH_FILE_NOT_FOUND"), attachFileNames));
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// ESによる画像更新チェック、リンク切れチェックをする
		/// </summary>
		/// <returns>なにか表示をした場合はTrue</returns>
		internal async System.Threading.Tasks.Task<Boolean> RefreshImages(IShowDialog showDialogObject, Boolean showNotFoundMessage = true, String selectedFilePath = null, String selectedFileOldPath = null, String[] replacedPaths = null)
		{
			// Three stages: photos whose image is not loaded but whose file now exists are loaded
			// on a thread-pool task; then ImageDataManager.RefreshImages rechecks the loaded
			// images; finally the view is rebuilt and broken or missing files are reported. The
			// result is true when the restored, found or not-found message was shown; the
			// broken-image dialog does not set it.
			ImageDataManager imanager = ImageDataManager.SharedManager();
			List<PhotoData> relinkableImages = this.OriginalPhotoList.Where(t => imanager.GetImageData(t.FilePath) == null && File.Exists(t.FilePath)).ToList();
			List<PhotoData> foundImages = new List<PhotoData>();
			List<String> invalidImageList = new List<String>();
			Boolean didShowMessage = false;

			if (relinkableImages.Any())
			{
				showDialogObject?.ShowProgressDialog(AppWords.GetString("IDS_MESSAGE_IMAGE_LOADING_PROGRESS"), true);
				/// 処理をしながらダイアログ更新できないのでAsync
				await System.Threading.Tasks.Task.Run(() =>
				{
					foreach (PhotoData photo in relinkableImages)
					{
						// Progress uses the zero-based index, so it runs from 0 to n-1 of n.
						showDialogObject?.UpdateProgressDialog(relinkableImages.Count(), relinkableImages.IndexOf(photo));

						ImageDataManager.AddImageResult result = imanager.AddImage(photo.FilePath);
						if (result == ImageDataManager.AddImageResult.Success)
						{
							foundImages.Add(photo);
						}
						else if (result == ImageDataManager.AddImageResult.InvalidImage)
						{
							invalidImageList.Add(photo.FilePath);
						}
					}
				});
				showDialogObject?.CloseProgressDialog();

				/// リンク切れが画像読み込みなどで再リンクされた場合は、警告を出さない
				if (foundImages.Any())
				{
					/// 履歴はクリアする
					this.HistoryManager.ClearHistory();

					/// 復旧したことを通知
					if (selectedFilePath != null)
					{
						/// 選択したファイルがすでにフォルダ内にあったものではない場合は通知
						Boolean didSelectedPathIncluded = foundImages.All(t => t.FileName == Path.GetFileName(selectedFilePath));
						// didSelectedPathIncluded is true when every re-linked photo has the
						// chosen file's name, meaning only the chosen photo came back; otherwise
						// the others are counted. Example: x.jpg chosen and x, y, z found gives
						// picCount 2.
						if (!didSelectedPathIncluded)
						{
							Int32 picCount = foundImages.Count(t => t.FileName != Path.GetFileName(selectedFilePath));
							String message = string.Format(AppWords.GetString("IDS_MESSAGE_FILE_LINK_RESTORED"), $"{picCount:#,0}");
							showDialogObject?.ShowMessageDialog(message);
							didShowMessage = true;
						}

						/// 選択したパスがあった場合は、プロジェクトを変更したとマーク
						this.IsProjectChanged = true;
					}
					else
					{
						String fileNames = String.Join(",", foundImages.Select(t => t.FileName).Take(3));
						String message = string.Format(AppWords.GetString("IDS_MESSAGE_FILE_FOUND"), fileNames);
						showDialogObject?.ShowMessageDialog(message);
						didShowMessage = true;
					}
				}
			}

			// Broken images from the recheck join those from the relink stage so one dialog lists
			// both.
			RefreshImageResultData result = imanager.RefreshImages();
			/// 壊れた画像も同様に復元する
			invalidImageList.AddRange(result.InvalidFileNames);

			if (invalidImageList.Any())
			{
				AddImageResultData addImageResult = new AddImageResultData();
				addImageResult.FailedFileNames = invalidImageList.ToArray();
				this.ShowAddImageResult(addImageResult, showDialogObject);

				/// セレイン上書き進行中の特殊ケースで壊れた画像だった場合はパスを戻しておいた画像のパスに設定する。そうしないとアプリが落ちる(#4789)
				if (replacedPaths != null)
				{
					foreach (String currentPath in invalidImageList)
					{
						// Rollback matches by file name: a broken photo gets back the path in
						// replacedPaths with the same name. The chosen photo is not in
						// replacedPaths, so it falls back to selectedFileOldPath; other broken
						// photos with no match keep their new path.
						PhotoData changed = this.OriginalPhotoList.FirstOrDefault(t => t.FilePath == currentPath);
						if (changed != null)
						{
							String invalidFileName = Path.GetFileName(currentPath);
							String oldPath = replacedPaths.FirstOrDefault(t => Path.GetFileName(t) == invalidFileName);
							if (oldPath == null && currentPath == selectedFilePath)
							{
								/// 最後に変更したパスは書かれないので
								oldPath = selectedFileOldPath;
							}
							else if (oldPath == null)
							{
								continue;
							}
							changed.ChangeFilePath(oldPath);
							this.HistoryManager.ReplaceFilePath(currentPath, oldPath);
						}
					}
				}
			}

			this.UpdateThumbnailList(null);
			this.OnDidUpdatePreviewImage();
			this.UpdateAllFolderItem();

			// Only the recheck results are reported here, so a broken file from the recheck
			// appears both here and in the earlier dialog.
			IEnumerable<string> notFound = result.InvalidFileNames.Concat(result.NotFoundFileNames);
			// showDialogObject is called without ?. here, so a caller that can reach this branch
			// must pass a dialog.
			if (notFound.Any() && showNotFoundMessage)
			{
				String fileNames = String.Join(",", notFound.Select(t => Path.GetFileName(t)).Take(3));
				showDialogObject.ShowMessageDialog(String.Format(AppWords.GetString("IDS_MESSAGE_FILE_NOT_FOUND_WHEN_REFRESH"), fileNames));
				didShowMessage = true;
			}

			return didShowMessage;
		}

		private void RelinkAttachFile(RelinkAttachFileOperation operation)
		{
			/// リレーションづけができるのは、ユーザー定義書式のみ、ダイアログは必須(テストコードでしか使わない)
			if (this.Folder == null || this.Folder.IsIndexFolder || operation.ShowDialogObject == null)
			{
				return;
			}

			/// 対象のファイルがあるか
			AttachFile file = this.Folder.AttachFileList.Where(t => t.FilePath == operation.AttachFilePath).FirstOrDefault();
			if (file == null)
			{
				return;
			}

			/// 再リンク先を選択
			String newPath = operation.ShowDialogObject.ShowFileSelectDialog(file.FileName, FileSelectDialogType.Any);
			if (newPath == null)
			{
				return;
			}

			/// リンク先の同名のファイルがあるか
			IEnumerable<AttachFile> otherFiles = this.Folder.AttachFileList.Where(t => t != file);
			String newFileName = Path.GetFileName(newPath);
			// A chosen file whose name matches another attachment is refused, keeping file names
			// unique within AttachFileList.
			if (otherFiles.Any(t => t.FileName == newFileName))
			{
				operation.ShowDialogObject.ShowMessageDialog(string.Format(AppWords.GetString("IDS_MESSAGE_ATTACH_NUM_LIMIT"), newFileName));
				return;
			}

			/// リンク復活したファイルと同じディレクトリにあった添付ファイルを探しておく
			String dirName = Path.GetDirectoryName(file.FilePath);
			// Targets are collected before ChangeFilePath so the directory comparison uses the old
			// location, and only missing attachments move. Example: missing C:\a\p.pdf relinked to
			// D:\b\p.pdf moves missing C:\a\q.pdf to D:\b\q.pdf and counts it only if that file
			// exists.
			List<AttachFile> relinkTargets = otherFiles.Where(t => !t.FileExists && Path.GetDirectoryName(t.FilePath) == dirName).ToList();

			file.ChangeFilePath(newPath);
			// Update runs on every moved attachment before RefreshAttachFiles, so that method
			// already sees them as existing and does not report them a second time.
			file.Update();

			/// 同じディレクトリにあった添付ファイルは一緒に復活
			String newDirName = Path.GetDirectoryName(newPath);
			Int32 relinkCount = 0;
			foreach (AttachFile relinkItem in relinkTargets)
			{
				relinkItem.ChangeFilePath(Path.Combine(newDirName, relinkItem.FileName));
				relinkItem.Update();
				if (relinkItem.FileExists)
				{
					relinkCount++;
				}
			}

			/// 復旧したものがあったので通知
			if (relinkCount > 0)
			{
				operation.ShowDialogObject.ShowMessageDialog(string.Format(AppWords.GetString("IDS_MESSAGE_ATTACH_FILE_LINK_RESTORED"), $"{relinkCount:#,0}"));
			}

			this.RefreshAttachFiles(operation.ShowDialogObject);
			this.HistoryManager.ClearHistory();
			this.OnDidUpdateSelectFolder();
		}

		/// <summary>
		/// ダイアログ付き表示更新
		/// </summary>
		internal void RefreshAttachFiles(IShowDialog showDialogObject = null)
		{
			/// 開始前のファイル復旧チェック必要
			if (this.Folder == null)
			{
				return;
			}

			// Existence is snapshotted before Update so both directions can be reported:
			// attachments that reappeared and ones that vanished, each naming up to three files.
			var prevFileExistsList = this.Folder.AttachFileList.Where(t => t.FileExists).ToList();
			var prevFileNotExistsList = this.Folder.AttachFileList.Where(t => !t.FileExists).ToList();

			/// モデル表示の更新
			foreach (AttachFile attachFile in this.Folder.AttachFileList)
			{
				attachFile.Update();
			}

			this.OnDidUpdateSelectFolder();

			var nowFoundFileList = prevFileNotExistsList.Where(t => t.FileExists).ToList();
			if (nowFoundFileList.FirstOrDefault() != null)
			{
				String fileNames = String.Join(",", nowFoundFileList.Select(t => t.FileName).Take(3));
				showDialogObject?.ShowMessageDialog(String.Format(AppWords.GetString("IDS_MESSAGE_ATTACH_FILE_FOUND"), fileNames));
			}

			var nowNotFoundFileList = prevFileExistsList.Where(t => !t.FileExists).ToList();
			if (nowNotFoundFileList.FirstOrDefault() != null)
			{
				String fileNames = String.Join(",", nowNotFoundFileList.Select(t => t.FileName).Take(3));
				showDialogObject?.ShowMessageDialog(String.Format(AppWords.GetString("IDS_MESSAGE_ATTACH_FILE_NOT_FOUND"), fileNames));
			}
		}

		/// <summary>
		/// フォルダ内写真情報を更新する
		/// </summary>
		private void UpdateAllFolderItem()
		{
			if (this.Folder != null)
			{
				foreach (FolderItem item in this.Folder.FolderList)
				{
					this.OnDidUpdateFolderItem(item);
				}
			}
		}

		/// <summary>
		/// 選択写真を削除する
		/// </summary>
		private HistoryItem DeleteImage(RemovePhotoOperation operation)
		{
			// Target paths are resolved against OriginalPhotoList; unknown paths drop out, and if
			// none remain nothing changes and no history is made. The folder clone and lock layout
			// are taken before removal so undo can restore them.
			String[] deleteFiles = operation.TargetPhotos;
			FolderData prevFolderData = this.Folder?.Clone();

			/// 削除対象の写真を取得(操作取り消し用の値としても使う)
			PhotoData[] currentSelectedPhotos = deleteFiles
				.Select(t => this.OriginalPhotoList.FirstOrDefault(p => p.FilePath == t))
				.Where(t => t != null)
				.ToArray();

			if (currentSelectedPhotos.Length == 0)
			{
				return null;
			}

			/// 固定表示写真を保存
			List<PhotoData> previewImages = this.GetPreviewImages().ToList();

			ChangePreviewLockOperation changePreviewLockOperation =
				new ChangePreviewLockOperation(
					previewImages.Where(t => t != null && t.Locked)
						.OrderBy(t => t.LockOrder)
						.Select(t => new KeyValuePair<int, PhotoData>(previewImages.IndexOf(t), t))
						.ToArray());

			/// 写真削除
			/// 選択中の写真の最後のものに対して、後ろか前のものを探す
			PhotoData lastPhoto = null;
			// The next selection is the first non-deleted photo after the last target in
			// PhotoList, else the nearest one before it. Example: [a,b,c,d] deleting b and c
			// selects d; deleting c and d selects b. A last target hidden by the filter has index
			// -1, so the search starts at the top.
			PhotoData lastCurrentPhoto = currentSelectedPhotos.Last();
			int lastPhotoIndex = this.PhotoList.IndexOf(lastCurrentPhoto);

			/// 選択中の一番最後のものの、アルファベット的に後ろ、なければ前のものを選択しておく
			for (int i = lastPhotoIndex + 1; i < this.PhotoList.Count(); i++)
			{
				if (!currentSelectedPhotos.Contains(this.PhotoList[i]))
				{
					lastPhoto = this.PhotoList[i];
					break;
				}
			}

			/// 後ろのものを選ばれないはずだ、なければ前を探す(すべて削除された場合以外選ばれるはず)
			if (lastPhoto == null)
			{
				for (int i = lastPhotoIndex - 1; i >= 0; i--)
				{
					if (!currentSelectedPhotos.Contains(this.PhotoList[i]))
					{
						lastPhoto = this.PhotoList[i];
						break;
					}
				}
			}

			/// 写真を削除
			foreach (PhotoData delete in currentSelectedPhotos)
			{
				// Each photo leaves the loaded list, every folder and ImageDataManager's cache.
				this.OriginalPhotoList.Remove(delete);
				if (this.Folder != null)
				{
					foreach (FolderItem item in this.Folder.FolderList)
					{
						item.PhotoList.Remove(delete);
					}
				}
				ImageDataManager.SharedManager().RemoveImage(delete.FilePath);
			}

			/// サムネイルリスト、選択写真、選択リストを更新
			this.UpdateThumbnailList(operation);
			this.OnDidUpdatePreviewImage();
			this.UpdateAllFolderItem();

			/// 次の選択写真を決定するオペレーションを作成し、実行(選択固定を行うので、破棄される写真が固定写真の場合、次に作られる写真も固定写真になる)
			/// ソートすると操作に影響されるので、わざとDoOperationをしている
			SelectThumbnailOperation nextSelectOperation = new SelectThumbnailOperation(new PhotoData[] { lastPhoto }, ePanelType.ThumbnailPanel, null);
			// ignoreHistory is true so the reselection adds no entry of its own.
			this.DoOperation(nextSelectOperation, true);

			/// 元に戻すためのオペレーションを作成
			SwapFolderDataOperataion swapFolderDataOpr = new SwapFolderDataOperataion(this.Folder?.Clone(), prevFolderData);
			// Labels and rates are read from the removed PhotoData objects, which still hold them;
			// ChangeLabel and ChangeRate match them by path to the photos recreated by the add.
			ChangeLabelOperation changeLabelOperation = new ChangeLabelOperation(currentSelectedPhotos.Select(t => new KeyValuePair<PhotoData, eColorLabel>(t, t.Label)).ToArray());
			ChangeRateOperation changeRateOperation = new ChangeRateOperation(currentSelectedPhotos.Select(t => new KeyValuePair<PhotoData, int>(t, t.Rate)).ToArray());
			FileAddOperation addOperation = new FileAddOperation(deleteFiles);
			// Undo adds the files back and, once loading finishes, swaps the folder back and
			// restores labels, rates and locks in that order; SaveHistoryAfterAdd false keeps that
			// replay out of history.
			addOperation.DoOperationItemAfterAdd = new OperationItem[] { swapFolderDataOpr, changeLabelOperation, changeRateOperation, changePreviewLockOperation };
			addOperation.SaveHistoryAfterAdd = false;
			return new HistoryItem(addOperation, operation);
		}
		#endregion

		#region FOLDER
		/// <summary>
		/// 仕分けリストのみ変更 (Folder.Fileは再利用できる)
		/// </summary>
		private HistoryItem ChangeSelectFolder(ChangeSelectFolderOperation operation, Boolean isHistoryMove)
		{
			// テンプレート選択
			Boolean isPresetFolder = operation.IsPresetFolder;
			// Switching away from a folder that holds photos or attachments asks for confirmation,
			// skipped during undo and redo. On refusal DidUpdateSelectFolder is still raised with
			// the unchanged Folder, and no history is made.
			String folderName = operation.FolderName;

			/// 仕分けか添付ファイルがある状態でフォルダ切り替えは、戻す機能がなくなるためNGとする
			Boolean hasPhotos = (this.Folder?.FolderList.SelectMany(t => t.PhotoList).Any()) == true;
			Boolean hasAttachFiles = (this.Folder != null && this.Folder.AttachFileList.Any());
			if ((hasPhotos || hasAttachFiles) && !isHistoryMove)
			{
				if (!operation.ShowDialogObject.ShowConfirmDialog(AppWords.GetString("IDS_MESSAGE_CLEAR_SELECT_FOLDER_IF_CHANGE")))
				{
					this.OnDidUpdateSelectFolder();
					return null;
				}
			}

			FolderData prevFolderData = this.Folder?.Clone();
			// The new folder comes from FolderManager by preset flag and name; undo swaps back to
			// the clone taken before the switch.
			this.Folder = this.FolderManager.GetFolderData(isPresetFolder, folderName);

			this.UpdateThumbnailList(operation);
			this.OnDidUpdateSelectFolder();
			this.OnDidChangeThumbnailInfo(this.PhotoList.ToArray());

			HistoryItem history = new HistoryItem(new SwapFolderDataOperataion(this.Folder?.Clone(), prevFolderData), operation);
			return history;
		}

		/// <summary>
		/// ユーザー定義仕分けフォルダを追加
		/// </summary>
		private HistoryItem AddSelectFolder(AddSelectFolderOperation operation)
		{
			// Refused at the configured folder limit. Names are tried as Name, Name (2), Name (3)
			// until unused: with New and New (2) present the result is New (3).
			int maxNum = ConfigManager.GetIntValue("USER_DEF_FOLDER_MAX_FOLDERS");
			if (this.Folder.FolderList.Count >= maxNum)
			{
				String message = string.Format(AppWords.GetString("IDS_MESSAGE_ADD_USERDEF_ERROR_FOLDER_NUM_LIMIT"), maxNum);
				operation.ShowDialogObject?.ShowMessageDialog(message);
				return null;
			}

			FolderData prevFolderData = this.Folder.Clone();
			String folderName = "";

			for (int i = 0; ; i++)
			{
				if (i == 0)
				{
					folderName = operation.NewFolderName;
				}
				else
				{
					folderName = $"{operation.NewFolderName} ({i + 1})";
				}

				/// 重複しない名前が見つかったら終了
				if (!this.Folder.FolderList.Any(t => t.Name == folderName))
				{
					break;
				}
			}

			this.Folder.FolderList.Add(new FolderItem(folderName));

			// The folder gets a new GUID and FolderManager replaces the template stored under the
			// old one; the history swaps pass true so undo and redo update the stored template the
			// same way.
			Guid oldGuid = this.Folder.GUID;
			this.Folder.RenewGuid();
			this.FolderManager.UpdateUserDefFolder(this.Folder, oldGuid);
			this.OnDidUpdateSelectFolder();

			FolderData newFolderData = this.Folder.Clone();

			return new HistoryItem(new SwapFolderDataOperataion(newFolderData, prevFolderData, true), new SwapFolderDataOperataion(prevFolderData, newFolderData, true));
		}

		/// <summary>
		/// 仕分けフォルダ削除
		/// </summary>
		private HistoryItem DeleteSelectFolder(DeleteSelectFolderOperation operation)
		{
			// Photos in the removed folder stay loaded; UpdateThumbnailList recounts their
			// SelectCount.
			FolderItem selectedFolder = this.Folder.FolderList.FirstOrDefault(t => t.Name == operation.FolderName);
			if (selectedFolder == null)
			{
				return null;
			}

			FolderData prevFolderData = this.Folder.Clone();

			this.Folder.FolderList.Remove(selectedFolder);
			Guid oldGuid = this.Folder.GUID;
			this.Folder.RenewGuid();
			this.FolderManager.UpdateUserDefFolder(this.Folder, oldGuid);
			this.OnDidUpdateSelectFolder();

			/// フォルダ更新
			this.UpdateThumbnailList(operation);
			this.OnDidChangeThumbnailInfo(this.PhotoList.ToArray());

			FolderData newFolderData = this.Folder.Clone();

			return new HistoryItem(new SwapFolderDataOperataion(newFolderData, prevFolderData, true), new SwapFolderDataOperataion(prevFolderData, newFolderData, true));
		}

		/// <summary>
		/// 仕分けフォルダ名変更
		/// </summary>
		private HistoryItem RenameSelectFolder(RenameSelectFolderOperation operation)
		{
			// Renaming to the current name is allowed, since other is then the same item; a name
			// used by another folder or containing an invalid file-name character is refused
			// before anything changes.
			FolderItem selectedFolder = this.Folder.FolderList.FirstOrDefault(t => t.Name == operation.OldName);
			if (selectedFolder == null)
			{
				return null;
			}

			/// 他に同じ名前のフォルダがない場合のみ変更できる
			FolderItem other = this.Folder.FolderList.FirstOrDefault(t => t.Name == operation.NewName);
			if (other != null && other != selectedFolder)
			{
				operation.ShowDialogObject?.ShowMessageDialog(AppWords.GetString("IDS_MESSAGE_ADD_USERDEF_ERROR_FOLDER_NAME_DUPLICATE"));
				return null;
			}

			/// ファイル名禁止文字チェック
			if (operation.NewName.ContainsInvalidChar())
			{
				operation.ShowDialogObject?.ShowMessageDialog(AppWords.GetString("IDS_MESSAGE_CONTAINS_INVALID_CHARS"));
				return null;
			}

			FolderData prevFolderData = this.Folder.Clone();

			/// テンプレート更新
			selectedFolder.Name = operation.NewName;

			Guid oldGuid = this.Folder.GUID;
			this.Folder.RenewGuid();
			this.FolderManager.UpdateUserDefFolder(this.Folder, oldGuid);

			this.OnDidUpdateFolderItem(selectedFolder);
			this.UpdateThumbnailList(operation);

			FolderData newFolderData = this.Folder.Clone();
			return new HistoryItem(new SwapFolderDataOperataion(newFolderData, prevFolderData, true), new SwapFolderDataOperataion(prevFolderData, newFolderData, true));
		}

		/// <summary>
		/// ユーザー定義フォルダを追加
		/// </summary>
		private HistoryItem AddUserDefTemplate(AddUserDefTemplateOperation operation, Boolean isHistoryMove)
		{
			// The template is stored without photos. With IsPresetToUserDef the current folder is
			// swapped to a clone of the new data, photos mapped by path, and undo deletes the
			// template and swaps back. Otherwise the template becomes the current folder only when
			// SelectTemplateIfPossible is set and the current folder is absent or empty, and undo
			// reverses that selection before deleting the template.
			FolderData newFolderData = operation.FolderData;

			FolderDataManager.AddUserDefFolderResult result = this.FolderManager.AddUserDefFolder(newFolderData.GetCloneWithoutPhotos());
			if (result != FolderDataManager.AddUserDefFolderResult.NoError)
			{
				operation.ShowDialogObject?.ShowMessageDialog(this.GetAddUserDefFolderResultMessage(result));
				return null;
			}

			List<OperationItem> histories = new List<OperationItem>();
			if (operation.IsPresetToUserDef)
			{
				/// プリセットの名前と同じだった場合は、プリセットからユーザー定義フォルダの切り替え
				FolderData copyData = newFolderData.Clone();

				FolderData prevFolderData = this.Folder.Clone();

				this.SwapFolderData(new SwapFolderDataOperataion(prevFolderData, copyData));

				histories.Add(new DeleteUserDefTemplateOperation(copyData.Name));
				histories.Add(new SwapFolderDataOperataion(copyData, prevFolderData));
			}
			else
			{
				Boolean isFilled = this.Folder != null && this.Folder.FolderList.SelectMany(t => t.PhotoList).Any();
				Boolean hasAttachFiles = this.Folder != null && this.Folder.AttachFileList.Any();

				/// 空のフォルダ、or 通常コマンドとして画像を入れたフォルダを選択
				if (this.Folder == null || (!isFilled && !hasAttachFiles))
				{
					if (operation.SelectTemplateIfPossible)
					{
						ChangeSelectFolderOperation selectOpr = new ChangeSelectFolderOperation(newFolderData.Name, newFolderData.IsPresetFolder);
						selectOpr.ShowDialogObject = operation.ShowDialogObject;
						// Called directly rather than through DoOperation, so its undo steps are
						// folded into this operation's undo list instead of being pushed
						// separately.
						HistoryItem selectHistory = this.ChangeSelectFolder(selectOpr, isHistoryMove);
						if (selectHistory != null)
						{
							/// SelectFolder操作はそのまま戻す
							histories.AddRange(selectHistory.UndoOperations);
						}

						this.IsProjectChanged = true;
					}
				}

				histories.Add(new DeleteUserDefTemplateOperation(newFolderData.Name));
			}

			this.OnDidUpdateSelectFolder();
			return new HistoryItem(histories.ToArray(), operation);
		}

		/// <summary>
		/// フォルダの保存ができるか確認し、できない場合、理由を返す
		/// </summary>
		public String CheckSaveUserDefFolder(FolderData data, Boolean isUpdate)
		{
			// Returns null when saving is allowed, otherwise the localized reason.
			var result = this.FolderManager.CanSaveUserDefFolder(data, isUpdate);

			if (result == FolderDataManager.AddUserDefFolderResult.NoError)
			{
				return null;
			}
			return this.GetAddUserDefFolderResultMessage(result);
		}

		/// <summary>
		/// ユーザー定義フォルダ追加の結果からメッセージを取得
		/// </summary>
		/// <param name="result"></param>
		/// <returns></returns>
		private string GetAddUserDefFolderResultMessage(FolderDataManager.AddUserDefFolderResult result)
		{
			// Results not listed here map to an empty message.
			switch (result)
			{
				case FolderDataManager.AddUserDefFolderResult.TemplateNameEmpty:
					return AppWords.GetString("IDS_MESSAGE_ADD_USERDEF_ERROR_TEMPLATE_NAME_EMPTY");
				case FolderDataManager.AddUserDefFolderResult.TemplateNameDuplicate:
					return AppWords.GetString("IDS_MESSAGE_ADD_USERDEF_ERROR_TEMPLATE_NAME_DUPLICATE");
				case FolderDataManager.AddUserDefFolderResult.TemplateNameTooLong:
					return AppWords.GetString("IDS_MESSAGE_ADD_USERDEF_ERROR_TEMPLATE_NAME_TOO_LONG");
				case FolderDataManager.AddUserDefFolderResult.NoFolderExists:
					return AppWords.GetString("IDS_MESSAGE_ADD_USERDEF_ERROR_NO_FOLDER_EXISTS");
				case FolderDataManager.AddUserDefFolderResult.NoNameFolderExists:
					return AppWords.GetString("IDS_MESSAGE_ADD_USERDEF_ERROR_NONAME_FOLDER_EXISTS");
				case FolderDataManager.AddUserDefFolderResult.FolderNameDuplicate:
					return AppWords.GetString("IDS_MESSAGE_ADD_USERDEF_ERROR_FOLDER_NAME_DUPLICATE");
				default:
					return String.Empty;
			}
		}

		/// <summary>
		/// 添付ファイルの追加
		/// </summary>
		private HistoryItem AddAttachFiles(AddAttachFilesOperation operation)
		{
			// Files are taken in file-name order until the count limit or the total-size limit is
			// reached; the file that would exceed the size limit is not added and the rest are
			// skipped. Duplicate names are collected and reported together. Example with a 10 MB
			// limit and 8 MB attached: a 1 MB file is added, then a 3 MB file would make 12 MB and
			// the loop stops.
			if (this.Folder == null)
			{
				return null;
			}

			FolderData prevFolderData = this.Folder.Clone();

			int attachFileNumMax = ConfigManager.GetIntValue("ATTACH_FILE_NUM_MAX");
			int attachFileByteMax = ConfigManager.GetIntValue("ATTACH_FILE_TOTAL_SIZE_MAX_MB") * 1024 * 1024;
			var attachFilePaths = operation.FilePathArray.OrderBy(t => Path.GetFileName(t));
			var duplicateFileNames = new List<String>();

			foreach (String filePath in attachFilePaths)
			{
				String fileName = Path.GetFileName(filePath);

				/// 取り込み失敗メッセージを出す(重複は先にリストにためておく)
				if (this.Folder.AttachFileList.Count >= attachFileNumMax)
				{
					operation.ShowDialogObject?.ShowMessageDialog(string.Format(AppWords.GetString("IDS_MESSAGE_ATTACH_FILE_NUM_LIMIT"), attachFileNumMax));
					break;
				}

				/// 重複はスキップ
				if (this.Folder.AttachFileList.Any(t => Path.GetFileName(t.FilePath) == fileName))
				{
					duplicateFileNames.Add(filePath);
					continue;
				}

				AttachFile attachFile = new AttachFile(filePath);
				long newSizeInByte = this.Folder.AttachFileList.Sum(t => t.FileSizeInBytes) + attachFile.FileSizeInBytes;
				if (newSizeInByte > attachFileByteMax)
				{
					operation.ShowDialogObject?.ShowMessageDialog(string.Format(AppWords.GetString("IDS_MESSAGE_ATTACH_FILE_SIZE_LIMIT"), attachFileByteMax / 1024 / 1024));
					break;
				}

				this.Folder.AttachFileList.Add(attachFile);
			}

			/// 重複した画像を通知
			if (duplicateFileNames.Any())
			{
				String fileNames = String.Join(",", duplicateFileNames.Take(3).Select(t => Path.GetFileName(t)));
				operation.ShowDialogObject?.ShowMessageDialog(string.Format(AppWords.GetString("IDS_MESSAGE_ATTACH_NUM_LIMIT"), fileNames));
			}

			// Listeners are asked to show the attachments only when at least one was added.
			Boolean systemChanged = this.Folder.AttachFileList.Count > prevFolderData.AttachFileList.Count;
			this.OnDidUpdateSelectFolder(systemChanged);

			FolderData newFolderData = this.Folder.Clone();

			return new HistoryItem(new SwapFolderDataOperataion(newFolderData, prevFolderData), new SwapFolderDataOperataion(prevFolderData, newFolderData));
		}

		/// <summary>
		/// 添付ファイルの削除
		/// </summary>
		private HistoryItem RemoveAttachFiles(RemoveAttachFilesOperation operation)
		{
			if (this.Folder == null)
			{
				return null;
			}

			FolderData prevFolderData = this.Folder.Clone();
			foreach (String path in operation.FilePathArray)
			{
				// Every entry with the path is removed; paths not attached are ignored.
				this.Folder.AttachFileList.RemoveAll(t => t.FilePath == path);
			}

			this.OnDidUpdateSelectFolder();
			FolderData newFolderData = this.Folder.Clone();

			return new HistoryItem(new SwapFolderDataOperataion(newFolderData, prevFolderData), new SwapFolderDataOperataion(prevFolderData, newFolderData));
		}

		/// <summary>
		/// ユーザー定義フォルダを読み込んでいた場合は、SelectFolderを変更してから行う
		/// </summary>
		private HistoryItem DeleteUserDefTemplate(DeleteUserDefTemplateOperation operation)
		{
			// If the deleted template is the current user-defined folder, Folder becomes null, and
			// the undo re-adds the template with SelectTemplateIfPossible so it is selected again.
			FolderData deleteFolder = this.FolderManager.GetFolderData(false, operation.TemplateName);
			if (deleteFolder == null)
			{
				return null;
			}

			this.FolderManager.DeleteUserDefFolder(deleteFolder);

			Boolean selectFolderChanged = (this.Folder != null) && !this.Folder.IsPresetFolder && (this.Folder.Name == deleteFolder.Name);
			if (selectFolderChanged)
			{
				this.Folder = null;
			}

			this.OnDidUpdateSelectFolder();
			return new HistoryItem(new AddUserDefTemplateOperation(deleteFolder, false) { SelectTemplateIfPossible = selectFolderChanged }, operation);
		}

		/// <summary>
		/// ユーザーフォルダの編集ができたら更新する
		/// </summary>
		private HistoryItem EditUserDefTemplate(EditUserDefTemplateOperation operation)
		{
			// The stored version under OldGUID is kept for undo, which edits back to it using the
			// new GUID as the entry to replace.
			FolderData newFolderData = operation.FolderData;

			/// 前の文書を保持しておく
			FolderData originalFolderData = this.FolderManager.GetFolderData(operation.OldGUID);

			FolderDataManager.AddUserDefFolderResult result = this.FolderManager.UpdateUserDefFolder(newFolderData, operation.OldGUID);
			if (result != FolderDataManager.AddUserDefFolderResult.NoError)
			{
				operation.ShowDialogObject?.ShowMessageDialog(this.GetAddUserDefFolderResultMessage(result));
				return null;
			}

			this.OnDidUpdateSelectFolder();
			return new HistoryItem(new EditUserDefTemplateOperation(originalFolderData, newFolderData.GUID), operation);
		}

		/// <summary>
		/// テンプレートの順番を変更したら更新する
		/// </summary>
		private HistoryItem MoveUserDefTemplate(MoveUserDefTemplateOperation operation)
		{
			// fromIndex is the template's current position by name; undo moves it back to that
			// index.
			String templateName = operation.TemplateName;
			int toIndex = operation.ToIndex;

			/// テンプレート順情報からfrom番目を探して取得する
			int fromIndex = this.FolderManager.UserDefFolderNames.ToList().IndexOf(templateName);
			this.FolderManager.MoveUserDefFloder(fromIndex, toIndex);

			this.OnDidUpdateSelectFolder();
			return new HistoryItem(new MoveUserDefTemplateOperation(templateName, fromIndex), operation);
		}

		/// <summary>
		/// フォルダを復元 ファイル削除時にも呼ばれる
		/// </summary>
		private void SwapFolderData(SwapFolderDataOperataion operation)
		{
			/// フォルダ情報を復元
			FolderData prevFolder = operation.PrevFolderData;
			// Folder is rebuilt from the snapshot: each group gets the PhotoData instances in
			// OriginalPhotoList with the same path, and photos no longer loaded are dropped. The
			// snapshot's attached-file objects are added as they are. With IsUpdateUserFolder the
			// stored template under the previous GUID is replaced by the snapshot, and the
			// selection then moves to the first photo of the list.
			FolderData newFolder = operation.NewFolderData;

			if (newFolder == null)
			{
				this.Folder = null;
			}
			else
			{
				this.Folder = new FolderData(newFolder.Name, newFolder.PageCount, newFolder.IsPresetFolder, newFolder.IsIndexFolder, newFolder.TemplateType, newFolder.GUID);
				foreach (FolderItem item in newFolder.FolderList)
				{
					FolderItem group = new FolderItem(item.Name);
					foreach (PhotoData photo in item.PhotoList)
					{
						PhotoData data = this.OriginalPhotoList.FirstOrDefault(t => t.FilePath == photo.FilePath);
						if (data != null)
						{
							group.PhotoList.Add(data);
						}
					}
					this.Folder.FolderList.Add(group);
				}

				this.Folder.AttachFileList.AddRange(newFolder.AttachFileList);
			}

			if(operation.IsUpdateUserFolder)
            {
				this.FolderManager.UpdateUserDefFolder(newFolder, prevFolder.GUID);
			}

			/// サムネイルの見え方も更新
			this.UpdateThumbnailList(operation);
			this.OnDidChangeThumbnailInfo(this.SelectedPhotos);
			this.OnDidUpdateSelectFolder();

			/// シフトしなくなるように
			this.ChangeSelectedPhoto(this.PhotoList.FirstOrDefault(), ePanelType.ThumbnailPanel, null);
		}

		/// <summary>
		/// ファイル消す
		/// </summary>
		/// <param name="deleteFileOperation"></param>
		private void DeleteFile(DeleteFileOperation deleteFileOperation)
		{
			// Each file is deleted on its own; a failure on one does not stop the rest.
			foreach (string file in deleteFileOperation.TargetFiles)
			{
				this.DeleteFile(file);
			}
		}
		#endregion

		#region SAVE & OPEN PROJECT
		/// <summary>
		/// プロジェクトを保存
		/// </summary>
		private void SaveProject(SaveProjectOperation operation)
		{
			// Writes the photos (path, label, rate, angle), the folder with photos and attachments
			// as paths, and the view settings as UTF-8 JSON. The app version is written as
			// Major.Minor.Revision after a fixed prefix, without Build. On a write error only a
			// message is shown, and CurrentProjectFilePath, the recent list and IsProjectChanged
			// stay as they were.
			String filePath = operation.FilePath;
			ProjectData project = new ProjectData();

			/// クラス作成
			project.ImageFiles = this.OriginalPhotoList.Select(t => new ProjectImageData() { Path = t.FilePath, Label = t.Label, Rate = t.Rate, Angle = t.Angle }).ToList();
			if (this.Folder != null)
			{
				project.Folder = new ProjectFolderData()
				{
					Name = this.Folder.Name,
					FolderList = this.Folder.FolderList.Select(t => new ProjectFolderItem() { Name = t.Name, PhotoList = t.PhotoList.Select(u => u.FilePath).ToList() }).ToList(),
					AttachFileList = this.Folder.AttachFileList.Select(t => t.FilePath).ToList(),
					IsPresetFolder = this.Folder.IsPresetFolder,
					GUID = this.Folder.GUID
				};
			}
			project.PreviewType = this.PreviewType;
			project.FilterOption = this.FilterOption;
			project.FilterOptionFolderNames = this.FilterOptionFolderNames;
			project.SortOrder = this.SortOrder;
			project.SortType = this.SortType;
			project.ThumbnailImageSize = this.Setting.ThumbnailImageSize;
			project.SelectImageSize = this.Setting.SelectImageSize;
			// The current format is written here; on open, ConvertVersionIfNeeds handles other
			// formats.
			project.Version = ProjectData.CURRENT_VERSION;

			Version appVersion = Assembly.GetExecutingAssembly().GetName().Version;
			project.AppVersion = $"evi{appVersion.Major}.{appVersion.Minor}.{appVersion.Revision}";

			/// Json化
			String json = new System.Web.Script.Serialization.JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Serialize(project);

			try
			{
				File.WriteAllText(filePath, json, System.Text.Encoding.UTF8);
			}
			catch
			{
				operation.ShowDialogObject?.ShowMessageDialog(AppWords.GetString("IDS_MESSAGE_FAILED_TO_SAVE_PROJECT_FILE"));
				return;
			}

			this.CurrentProjectFilePath = filePath;
			this.AddToProjectHistoryList(this.CurrentProjectFilePath, this.Folder, true);
			this.IsProjectChanged = false;
		}

		/// <summary>
		/// プロジェクトファイルを開く
		/// </summary>
		private void OpenProject(OpenProjectOperation operation)
		{
			// Initialize runs first, so a failed open leaves an empty project rather than the
			// previous one. Images then load on a BackgroundWorker in file-name order, and the
			// completion handler restores per-photo data by path, rebuilds the folder, reapplies
			// view settings and selects the first photo.
			String filePath = operation.FilePath;

			/// EPL5の画像取り込みと同じ処理が行われるので、初期化しておく
			this.Initialize();
			ProjectData project;
			try
			{
				String json = File.ReadAllText(filePath, System.Text.Encoding.UTF8);
				project = new System.Web.Script.Serialization.JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue }.Deserialize<ProjectData>(json);
				if (project == null)
				{
					// A null deserialization result is turned into an exception so it gets the
					// same messages as an unreadable file.
					throw new ArgumentException();
				}
			}
			catch (Exception)
			{
				// The message depends on whether the file exists: missing file versus unreadable
				// content.
				if (!File.Exists(filePath))
				{
					operation.ShowDialogObject.ShowMessageDialog(AppWords.GetString("IDS_MESSAGE_PROJECT_FILE_NOT_FOUND"));
				}
				else
				{
					operation.ShowDialogObject.ShowMessageDialog(AppWords.GetString("IDS_MESSAGE_FAILED_TO_OPEN_PROJECT_FILE"));
				}

				this.UpdateAllUI();
				return;
			}

			Boolean isMacData = ProjectData.IsMacData(filePath);
			project.ConvertVersionIfNeeds(isMacData);
			project.NormalizeFileName();
			
			this.CurrentProjectFilePath = filePath;
			BackgroundWorker bw = new BackgroundWorker();

			bw.DoWork += (s, e) =>
			{
				/// ファイル名順に取り込んでおく(最悪、ユーザーフォルダを使った場合は同じ仕分けになるはず。と思ったが、念のため、リンク切れへの順番とか調整するために入れておきたいので残しておく)
				String[] files = project.ImageFiles.Select(t => t.Path).OrderBy(t => Path.GetFileName(t)).ToArray();
				AddImageResultData result = this.AddImagesToManager(files, operation.ShowDialogObject);
				e.Result = result;
			};

			bw.RunWorkerCompleted += (s, e) =>
			{
				AddImageResultData result = e.Result as AddImageResultData;
				operation.ShowDialogObject?.CloseProgressDialog();
				this.ShowAddImageResult(result, operation.ShowDialogObject);

				/// 写真情報を書き戻す
				foreach (ProjectImageData src in project.ImageFiles)
				{
					// Data is matched by full path; files skipped while loading, such as duplicate
					// names, broken images or files over the limit, keep none.
					PhotoData photo = this.OriginalPhotoList.FirstOrDefault(t => t.FilePath == src.Path);
					if (photo != null)
					{
						photo.Label = src.Label;
						photo.Rate = src.Rate;
						photo.Angle = src.Angle;
					}
				}

				/// フォルダ情報を書き出す
				if (project.Folder != null)
				{
					// The folder is looked up by GUID; if no template has it, a user-defined one
					// is created with a date-suffixed name and the project's group names, and it
					// is used even if FolderManager reported an error adding it.
					FolderData rebuildFolder = this.FolderManager.GetFolderData(project.Folder.GUID);

					/// フォルダが見つからない場合は作成する
					if (rebuildFolder == null)
                    {
						FolderData folderData = new FolderData(
							CreateChangedFolderNameForUserDefFolder(project.Folder.Name), 
							"", 
							false, 
							false,
							FolderData.Type.EraviewTemplate,
							project.Folder.GUID);

						foreach (ProjectFolderItem folder in project.Folder.FolderList)
                        {
							folderData.FolderList.Add(new FolderItem(folder.Name));
                        }
						FolderDataManager.AddUserDefFolderResult addResult = this.FolderManager.AddUserDefFolder(folderData);
						if (addResult != FolderDataManager.AddUserDefFolderResult.NoError)
						{
							operation.ShowDialogObject?.ShowMessageDialog(this.GetAddUserDefFolderResultMessage(addResult));
						}

						rebuildFolder = folderData;
					}

					foreach (FolderItem item in rebuildFolder.FolderList)
					{
						// Photos are assigned by group name: groups in the template but not in the
						// project stay empty, and project groups the template lacks are dropped.
						ProjectFolderItem srcItem = project.Folder.FolderList.FirstOrDefault(t => t.Name == item.Name);
						if (srcItem != null)
						{
							foreach (String path in srcItem.PhotoList)
							{
								PhotoData photo = this.OriginalPhotoList.FirstOrDefault(t => t.FilePath == path);
								if (photo != null)
								{
									item.PhotoList.Add(photo);
								}
							}
						}
					}
					this.Folder = rebuildFolder;

					AddAttachFilesOperation attachFileOpr = new AddAttachFilesOperation(project.Folder.AttachFileList.ToArray());
					// Attachments go through AddAttachFiles directly, so count, size and duplicate
					// limits apply, and no history or project change is recorded.
					this.AddAttachFiles(attachFileOpr);
				}

				this.PreviewType = project.PreviewType;
				this.FilterOption = project.FilterOption;
				this.SortOrder = project.SortOrder;
				this.SortType = project.SortType;
				this.Setting.ThumbnailImageSize = project.ThumbnailImageSize;
				this.Setting.SelectImageSize = project.SelectImageSize;
				// Settings are assigned directly rather than through operations, so they create no
				// history and IsProjectChanged stays false after Initialize.
				this.OnDidChangeThumbnailSize(operation);

				this.FilterOptionFolderNames.Clear();
				if (project.FilterOptionFolderNames != null)
				{
					this.FilterOptionFolderNames.AddRange(project.FilterOptionFolderNames);
				}

				// Counts, filter and sort are applied before UpdateAllUI so its events carry the
				// restored state.
				this.UpdateSelectCount();
				this.FilterPhotos();
				this.SortPhotos();

				/// 見た目を更新する
				this.UpdateAllUI();

				/// 何も選んでいない状態なら、先頭のものを表示しておく
				if (this.SelectedPhotos == null || !this.SelectedPhotos.Any())
				{
					if (this.PhotoList.Any())
					{
						this.ChangeSelectedPhoto(this.PhotoList.First(), ePanelType.ThumbnailPanel, null);
					}
				}

				// Opening passes false so the recent-projects entry keeps its earlier date or the
				// file's write time.
				this.AddToProjectHistoryList(this.CurrentProjectFilePath, this.Folder, false);
			};

			// The progress dialog opens before the worker starts and is closed in the completion
			// handler.
			operation.ShowDialogObject?.ShowProgressDialog(AppWords.GetString("IDS_MESSAGE_IMAGE_LOADING_PROGRESS"), true);
			bw.RunWorkerAsync();
		}

		/// <summary>
		/// ユーザー定義フォルダの名前が重複しないように名前を変更する
		/// </summary>
		private String CreateChangedFolderNameForUserDefFolder(String name)
		{
			// Keeps the result within 40 characters: the suffix is an underscore plus an
			// eight-digit date, 9 characters, so the name is cut to 31. If that is taken, (2), (3)
			// and so on follow the date after a space, and the name is cut further, to 27 for (2).
			String suffix = "_" + DateTime.Now.ToString("yyyyMMdd");
			String formatted = name.Substring(0, Math.Min(40 - suffix.Length, name.Length)) + suffix;

			if (this.FolderManager.GetFolderData(false, formatted) == null)
			{
				return formatted;
			}

			int number = 2;
			do
			{
				String numberedSuffix = string.Format("{0} ({1})", suffix, number++);
				formatted = name.Substring(0, Math.Min(40 - numberedSuffix.Length, name.Length)) + numberedSuffix;
			} while (this.FolderManager.GetFolderData(false, formatted) != null);

			return formatted;
		}

		/// <summary>
		/// 新規プロジェクトファイルを開く
		/// </summary>
		private void CreateNewProject(CreateNewProjectOperation operation)
		{
			this.Initialize();
			this.UpdateAllUI();
		}

		/// <summary>
		/// プロジェクトの履歴を保存する
		/// </summary>
		private void AddToProjectHistoryList(String filePath, FolderData folder, Boolean updateDate)
		{
			// Replaces any entry for the same path. The date is now when updateDate is set;
			// otherwise the old entry's date, else the file's last write time, else
			// DateTime.MinValue if reading it throws. The list is sorted newest first and cut to
			// PROJECT_HISTORY_MAX before saving, so the oldest entry, possibly the one just added,
			// can drop out.
			ProjectHistory addItem = new ProjectHistory();
			addItem.Path = filePath;

			if (folder != null)
            {
				addItem.TemplateName = folder.Name;
				// SelectedCount counts distinct photos across all folders.
				addItem.SelectedCount = folder.FolderList.SelectMany(t => t.PhotoList).Distinct().Count();
			}

			PreferenceManager pManager = PreferenceManager.SharedPreference();
			List<ProjectHistory> historyList = pManager.ProjectHistory;
			
			/// 前に入っているならいったん除外
			ProjectHistory prev = historyList.FirstOrDefault(t => t.Path == filePath);
			if (prev != null)
			{
				historyList.Remove(prev);
			}

			/// 更新時間を入れておく
			if (updateDate)
			{
				addItem.UpdateDate = DateTime.Now;
			}
			else
			{
				/// 以前のファイルの更新時刻か、なければ、ファイルが今あるのであればその時刻を、仮想フォルダなど取れないものは0を
				if (prev != null)
				{
					addItem.UpdateDate = prev.UpdateDate;
				}
				else
				{
					try
					{
						addItem.UpdateDate = File.GetLastWriteTime(filePath);
					}
					catch (Exception)
					{
						addItem.UpdateDate = DateTime.MinValue;
					}
				}
			}
			
			historyList.Add(addItem);

			/// 日付降順に並び替え
			historyList = historyList.OrderByDescending(t => t.UpdateDate).ToList();

			/// 履歴数が上限に達した場合は、取り除いておく
			int max = ConfigManager.GetIntValue("PROJECT_HISTORY_MAX");
			historyList = historyList.Take(max).ToList();

			pManager.ProjectHistory = historyList;
			pManager.Save();
		}
		#endregion

		#region UNDO & REDO
		/// <summary>
		/// ヒストリの移動時呼ばれる
		/// </summary>
		internal void HistoryMove(Boolean isUndo, IShowDialog dialog)
		{
			/// Undoの場合、プロジェクト未更新に戻すことができないため、IsProjectを変更しないようにする
			foreach (OperationItem item in isUndo ? this.HistoryManager.UndoOperation() : this.HistoryManager.RedoOperation())
			{
				// Each operation gets the caller's dialog and runs with ignoreHistory and
				// isHistoryMove set, so replaying pushes nothing and skips confirmations.
				item.ShowDialogObject = dialog;
				this.DoOperation(item, true, true);
			}
		}
		#endregion

		#region EVENTS of MAIN DATA CHANGE
		/// <summary>
		/// サムネイル一覧が変更された（画像の取り込みやフィルター系の動作）
		/// </summary>
		public delegate void OperationEventHandler(object sender, OperationEventArgs args);
		public event OperationEventHandler DidUpdateThumbnailList;

		/// <summary>
		/// サムネイル一覧情報を更新した イベントの呼び出し側へ
		/// </summary>
		private void OnDidUpdateThumbnailList(OperationItem operation)
		{
			this.DidUpdateThumbnailList?.Invoke(this, new OperationEventArgs(operation));
		}

		/// 選択一覧のサムネイルの表示選択を変更
		public event EventHandler DidChangeSelectedThumbnail;
		private void OnDidChangeSelectedThumbnail()
		{
			this.DidChangeSelectedThumbnail?.Invoke(this, new EventArgs());
		}

		/// プレビュー情報の変更
		public delegate void UpdatePreviewEventHandler(object sender, UpdatePreviewEventArgs args);
		public event UpdatePreviewEventHandler DidUpdatePreviewImage;
		private void OnDidUpdatePreviewImage()
		{
			// Before announcing the preview, each shown photo's image data is checked with
			// IsUpdated and refreshed; if any changed, DidChangeThumbnailInfo is raised for the
			// whole PhotoList first.
			PreviewData preview = new PreviewData(this.PreviewType, this.GetPreviewImages());

			/// MEMO: 保存 選択中のサムネイルに更新があるかだけチェックしておく(これは表示のみでプレビューは更新しない)
			Boolean isUpdated = false;
			foreach(PhotoData photo in preview.Photos)
            {
				if(photo == null)
                {
					continue;
                }
				ImageData data = ImageDataManager.SharedManager().GetImageData(photo.FilePath);
				if(data != null && data.IsUpdated())
                {
					data.Update();
					isUpdated = true;
				}
            }

			 /// 再生成して更新チェック
			if(isUpdated)
            {
				this.OnDidChangeThumbnailInfo(this.PhotoList.ToArray());
			}

			this.DidUpdatePreviewImage?.Invoke(this, new UpdatePreviewEventArgs(preview));
		}
		/// <summary>
		/// Carries the layout and the slots built by GetPreviewImages, null slots included.
		/// </summary>
		public class UpdatePreviewEventArgs : EventArgs
		{
			public PreviewData PreviewData { get; }

			public UpdatePreviewEventArgs(PreviewData previewData)
			{
				this.PreviewData = previewData;
			}
		}

		/// 選択フォルダ情報の変更
		public delegate void UpdateSelectFolderEventHandler(object sender, UpdateSelectFolderEventArgs args);
		public event UpdateSelectFolderEventHandler DidUpdateSelectFolder;
		/// <summary>
		/// requestShowAttachFile is true only when AddAttachFiles added at least one file.
		/// </summary>
		private void OnDidUpdateSelectFolder(Boolean requestShowAttachFile = false)
		{
			this.DidUpdateSelectFolder?.Invoke(this, new UpdateSelectFolderEventArgs(requestShowAttachFile));
		}
		public class UpdateSelectFolderEventArgs : EventArgs
		{
			public Boolean RequestShowAttachFile { get; }

			public UpdateSelectFolderEventArgs(Boolean requestShowAttachFile)
			{
				this.RequestShowAttachFile = requestShowAttachFile;
			}
		}

		/// フォルダ選択リスト内写真情報の変更
		public delegate void FolderItemEventHandler(object sender, FolderItemEventArgs args);
		public event FolderItemEventHandler DidUpdateFolderItem;
		private void OnDidUpdateFolderItem(FolderItem folderItem)
		{
			this.DidUpdateFolderItem?.Invoke(this, new FolderItemEventArgs(folderItem));
		}
		public class FolderItemEventArgs : EventArgs
		{
			private readonly FolderItem mFolderItem;
			public FolderItem FolderItem { get { return this.mFolderItem; } }

			public FolderItemEventArgs(FolderItem folderItem)
			{
				this.mFolderItem = folderItem;
			}
		}

		/// プロジェクトに保存しないような情報のみ変更 → 一覧に通知して更新してもらう

		/// サムネイルの表示サイズ変更
		public event OperationEventHandler DidChangeThumbnailSize;
		private void OnDidChangeThumbnailSize(OperationItem operation)
		{
			this.DidChangeThumbnailSize?.Invoke(this, new OperationEventArgs(operation));
		}

		/// サムネイルの情報変更
		public delegate void ThumbnailInfoEventHandler(object sender, ThumbnailInfoEventArgs args);
		public event ThumbnailInfoEventHandler DidChangeThumbnailInfo;
		private void OnDidChangeThumbnailInfo(PhotoData[] photos)
		{
			this.DidChangeThumbnailInfo?.Invoke(this, new ThumbnailInfoEventArgs(photos));
		}
		public class ThumbnailInfoEventArgs : EventArgs
		{
			public PhotoData[] Photos { get; }

			public ThumbnailInfoEventArgs(PhotoData[] photos)
			{
				this.Photos = photos;
			}
		}
		#endregion

		/// <summary>
		/// Operation is null for updates no operation caused, such as UpdateAllUI and the refresh
		/// at the end of RefreshImages.
		/// </summary>
		public class OperationEventArgs : EventArgs
		{
			private readonly OperationItem mOperation;
			public OperationItem Operation
			{
				get
				{
					return this.mOperation;
				}
			}

			public OperationEventArgs(OperationItem operation)
			{
				this.mOperation = operation;
			}
		}
	}
}
