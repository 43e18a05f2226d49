using System.IO;

namespace RenvaRen.Data.Photo
{
	class PhotoData
	{
		/// <summary>
		/// 格付け
		/// </summary>
		public int Rate { get; set; }

		/// <summary>
		/// カラーラベル
		/// </summary>
		public eColorLabel Label { get; set; }

		/// <summary>
		/// ロックされているかどうか
		/// </summary>
		public bool Locked { get { return LockPosition != 0; } }

		/// <summary>
		/// ロックされている位置
		/// 0の場合、ロックされていない
		/// </summary>
		public uint LockPosition { get; private set; }

		/// <summary>
		/// ロックされている順番
		/// 0の場合、ロックされていない
		/// </summary>
		public uint LockOrder { get; private set; }

		/// <summary>
		/// ファイルパス
		/// </summary>
		public string FilePath { get; private set; }

		/// <summary>
		/// ファイル名
		/// </summary>
		public string FileName => FilePath == null ? null : Path.GetFileName(FilePath);

		/// <summary>
		/// プレビュー時に表示する画像の回転角度
		/// </summary>
		public eRotationAngle Angle { get; set; }

		/// <summary>
		/// 選択数
		/// </summary>
		public int SelectCount { get; set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="filePath"></param>
		public PhotoData(string filePath)
		{
			// A new photo starts unrated, unlabelled, unrotated, unselected and unlocked.
			Rate = 0;
			Label = eColorLabel.None;
			FilePath = filePath;
			Angle = eRotationAngle.Degree0;
			SelectCount = 0;
			LockPosition = 0;
			LockOrder = 0;
		}

		/// <summary>
		/// 回転を行う
		/// </summary>
		/// <param name="orientation"></param>
		internal void AddRotate(eRotateOrientation orientation)
		{
			var isRight = (orientation == eRotateOrientation.Right);

			// Each call steps the angle a quarter turn and wraps around, so four calls in the same
			// direction restore the starting angle. An angle outside the four cases is left
			// unchanged.
			switch (this.Angle)
			{
				case eRotationAngle.Degree0:
					this.Angle = isRight ? eRotationAngle.Degree90 : eRotationAngle.Degree270;
					break;
				case eRotationAngle.Degree90:
					this.Angle = isRight ? eRotationAngle.Degree180 : eRotationAngle.Degree0;
					break;
				case eRotationAngle.Degree180:
					this.Angle = isRight ? eRotationAngle.Degree270 : eRotationAngle.Degree90;
					break;
				case eRotationAngle.Degree270:
					this.Angle = isRight ? eRotationAngle.Degree0 : eRotationAngle.Degree180;
					break;
			}
		}

		/// <summary>
		/// プレビュー上の位置をロックする
		/// </summary>
		/// <param name="position"></param>
		public void LockThumbnail(uint position, uint order)
		{
			// The position and order are stored as given; passing position 0 unlocks the photo,
			// because Locked tests only LockPosition.
			LockPosition = position;
			LockOrder = order;
		}

		/// <summary>
		/// ファイルのフルパスを変更する
		/// 空値の場合、リンク解除
		/// </summary>
		/// <param name="filePath"></param>
		internal void ChangeFilePath(string filePath)
		{
			// This stores the value as given, with no check. Per the summary, an empty value marks
			// the photo as unlinked.
			this.FilePath = filePath;
		}
	}

	class PreviewData
	{
		public ePreviewType PreviewType { get; }
		public PhotoData[] Photos{ get; }

		public PreviewData(ePreviewType previewType, PhotoData[] photos)
		{
			PreviewType = previewType;
			Photos = photos;
		}
	}
}
