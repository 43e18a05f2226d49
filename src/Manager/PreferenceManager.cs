/*
 * Wraps the application's user settings in typed properties behind one shared instance. On
 * creation it first checks that the per-user config file can be opened, deleting the file if
 * opening it fails. After that it runs the settings upgrade when the upgrade flag is set. The
 * properties read and write Properties.Settings.Default directly, converting rects, colors, enums
 * and the project history list to and from their stored string or int forms. Nothing reaches disk
 * until Save is called.
 */
using System;
using System.Collections.Generic;

using System.Configuration;
using RenvaRen.Data;
using System.Windows.Media;
using RenvaRen.Data.Project;
using System.IO;
using System.Windows;
using RenvaRen.View;

namespace RenvaRen.Manager
{
	class PreferenceManager
    {
        // ---------------
        // メンバ
        // ---------------
        private static PreferenceManager sManager = new PreferenceManager();

        // ---------------
        // メソッド
        // ---------------
        private PreferenceManager()
        {
            // Runs before Settings.Default is touched, so a user config file that fails to load is
            // removed before the settings read it.
            CheckSettings();

            // Upgrade brings in values stored by an earlier settings version. Clearing the flag
            // and saving stops the copy from repeating on later starts.
            if (Properties.Settings.Default.SettingUpgradeRequired)
            {
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.SettingUpgradeRequired = false;
                Properties.Settings.Default.Save();
            }
        }

        public static PreferenceManager SharedPreference()
        {
            return sManager;
        }

        private void CheckSettings()
        {
            try
            {
                // The configuration is opened only to see whether it loads; the returned object is
                // not used.
                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            }
            catch (ConfigurationErrorsException error)
            {
                string settingFileName = error.Filename;

                // When the outer error carries no file name, the name of a nested configuration
                // error is used instead.
                if (string.IsNullOrEmpty(settingFileName))
                {
                    var innerError = error.InnerException as ConfigurationErrorsException;

                    if (innerError != null && !string.IsNullOrEmpty(innerError.Filename))
                        settingFileName = innerError.Filename;
                }

                // Without a file name there is nothing to delete, so the method leaves the
                // settings as they are.
                if (string.IsNullOrEmpty(settingFileName))
                    return;

                if (File.Exists(settingFileName))
                {
                    FileInfo settingFileInfo = new FileInfo(settingFileName);
                    // The watcher is built before the delete and filters on this exact file name
                    // in its folder.
                    FileSystemWatcher watcher = new FileSystemWatcher(settingFileInfo.Directory.FullName, settingFileInfo.Name);

                    File.Delete(settingFileName);

                    if (File.Exists(settingFileName))
                    {
                        // Waits for a delete event for this file, for at most a second, since the
                        // delete may end before the wait begins.
                        watcher.WaitForChanged(WatcherChangeTypes.Deleted, 1000);
                    }
                    watcher.Dispose();
                }
            }
        }

        public void Save()
        {
            // Persists every property set through this class since the last save.
            Properties.Settings.Default.Save();
        }

        // ウインドウ位置(メインウインドウ)
        public Rect? WindowPosition
        {
            get
            {
                try
                {
                    // Rect.Parse reads the "x,y,width,height" text. Text that fails to parse
                    // throws and is turned into null, meaning no usable saved position.
                    return Rect.Parse(Properties.Settings.Default.SettingWindowPosition);
                }
                catch(Exception)
                {
                    return null;
                }
            }
            set
            {
                // A null value is ignored, so the previously stored position stays.
                if(value.HasValue)
                {
                    // A Rect at 10,20 sized 800 by 600 is stored as "10,20,800,600", which the
                    // getter parses back.
                    Properties.Settings.Default.SettingWindowPosition
                        = string.Format("{0},{1},{2},{3}",
                        value.Value.X, value.Value.Y, value.Value.Width, value.Value.Height);

                }
            }
        }

        // ウインドウステート(メインウインドウ)
        public int? WindowState
        {
            get
            {
                try
                {
                    // The read is wrapped so that any exception from the settings store comes out
                    // as null.
                    return Properties.Settings.Default.SettingWindowState;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            set
            {
                // Null leaves the stored state unchanged.
                if (value.HasValue)
                {
                    Properties.Settings.Default.SettingWindowState = value.Value;
                }
            }
        }

        // プレビューエリアの色
        public Color PreviewPanelColor
		{
			get
			{
				// ConvertFromString accepts strings such as "#FF202020" or color names. Unlike the
				// window position, a stored string that fails to parse is not caught here.
				return (Color)ColorConverter.ConvertFromString(Properties.Settings.Default.SettingPreviewPanelColor);
			}
			set
			{
				// Color.ToString gives the "#AARRGGBB" form, which the getter reads back.
				Properties.Settings.Default.SettingPreviewPanelColor = value.ToString();
			}
		}

        // 小アングルエリアの色
		public Color SelectPanelColor
		{
			get
			{
				// Uses the same string round trip as the preview panel color.
				return (Color)ColorConverter.ConvertFromString(Properties.Settings.Default.SettingSelectPanelColor);
			}
			set
			{
				Properties.Settings.Default.SettingSelectPanelColor = value.ToString();
			}
		}

        // サムネイルエリアの色
		public Color ThumbnailPanelColor
		{
			get
			{
				// Uses the same string round trip. A bad stored value throws to the caller.
				return (Color)ColorConverter.ConvertFromString(Properties.Settings.Default.SettingThumbnailPanelColor);
			}
			set
			{
				Properties.Settings.Default.SettingThumbnailPanelColor = value.ToString();
			}
		}

        // パネル枠線の色
		public Color PanelBorderColor
		{
			get
			{
				// Parsed from the stored string on each read.
				return (Color)ColorConverter.ConvertFromString(Properties.Settings.Default.SettingPanelBorderColor);
			}
			set
			{
				Properties.Settings.Default.SettingPanelBorderColor = value.ToString();
			}
		}

        // 小アングル枠線の色
		public Color SelectBorderColor
		{
			get
			{
				// Parsed from the stored string on each read.
				return (Color)ColorConverter.ConvertFromString(Properties.Settings.Default.SettingSelectBorderColor);
			}
			set
			{
				Properties.Settings.Default.SettingSelectBorderColor = value.ToString();
			}
		}

        // アプリカラーテーマ(黒系or白系)
        public eColorTheme AppColorTheme
		{
			get
			{
				// The stored int is cast with no range check, so a number outside the enum yields
				// an unnamed eColorTheme value.
				return (eColorTheme)Properties.Settings.Default.SettingAppColorThemeType;
			}
			set
			{
				Properties.Settings.Default.SettingAppColorThemeType = (int)value;
			}
		}

        // アプリシステム名
        public string AppSystemName
        {
            get
            {
                return Properties.Settings.Default.SettingAppSystemName;
            }
            set
            {
                Properties.Settings.Default.SettingAppSystemName = value;
            }
        }

        // プロジェクト履歴
        public List<ProjectHistory> ProjectHistory
		{
			get
			{
				string json = Properties.Settings.Default.SettingProjectHistoryJson;
				var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
				// This raises the serializer's default maximum JSON length, so a long history is
				// not rejected when read.
				serializer.MaxJsonLength = Int32.MaxValue;

				// Each read deserializes a new list. Changing that list stores nothing until the
				// list is assigned back through the setter.
				var list = serializer.Deserialize<List<ProjectHistory>>(json);
				// A null result becomes an empty list, so callers can always enumerate it.
				if (list == null)
				{
					list = new List<ProjectHistory>();
                }
				return list;
			}
			set
			{
				var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
				serializer.MaxJsonLength = Int32.MaxValue;

				// The whole list is serialized again on every assignment and replaces the stored
				// JSON.
				string json = serializer.Serialize(value);

				Properties.Settings.Default.SettingProjectHistoryJson = json;
			}
		}

        // 認証ユーザID
        public string AuthUserID
        {
            get
            {
                return Properties.Settings.Default.AuthUserID;
            }
            set
            {
                Properties.Settings.Default.AuthUserID = value;
            }
        }

        // 認証ユーザパスワード(hash化用)
        public string AuthPassHashed
        {
            get
            {
                return Properties.Settings.Default.AuthPassHashed;
            }
            set
            {
                Properties.Settings.Default.AuthPassHashed = value;
            }
        }

        // パスワードを保存
        public bool SaveAuthPassword
        {
            get
            {
                return Properties.Settings.Default.SettingSaveAuthPassword;
            }
            set
            {
                Properties.Settings.Default.SettingSaveAuthPassword = value;
            }
        }

        // ウインドウ位置(放送ウインドウ)
        public Rect? MirrorWindowPosition
        {
            get
            {
                try
                {
                    // Same parsing and null fallback as WindowPosition, kept in a separate
                    // setting.
                    return Rect.Parse(Properties.Settings.Default.SettingMirrorWindowPosition);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            set
            {
                // Null keeps the mirror window position that was stored before.
                if (value.HasValue)
                {
                    Properties.Settings.Default.SettingMirrorWindowPosition
                        = string.Format("{0},{1},{2},{3}",
                        value.Value.X, value.Value.Y, value.Value.Width, value.Value.Height);

                }
            }
        }

        // ウインドウステート(放送ウインドウ)
        public int? MirrorWindowState
        {
            get
            {
                try
                {
                    // Any exception while reading becomes null.
                    return Properties.Settings.Default.SettingMirrorWindowState;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            set
            {
                // Null leaves the stored mirror state unchanged.
                if (value.HasValue)
                {
                    Properties.Settings.Default.SettingMirrorWindowState = value.Value;
                }
            }
        }

        // レイアウトモード
        public MainWindow.LayoutMode LayoutMode
        {
            get
            {
                // Stored as an int and cast back to the MainWindow enum with no range check.
                return (MainWindow.LayoutMode)Properties.Settings.Default.SettingLayoutMode;
            }
            set
            {
                Properties.Settings.Default.SettingLayoutMode = (int)value;
            }
        }

        // プレビューエリアの幅
        public double PreviewAreaWidth
        {
            get
            {
                return Properties.Settings.Default.SettingPreviewAreaWidth;
            }
            set
            {
                Properties.Settings.Default.SettingPreviewAreaWidth = value;
            }
        }

        // サムネイルエリアの高さ
        public double ThumbnailAreaHeight
        {
            get
            {
                return Properties.Settings.Default.SettingThumbnailAreaHeight;
            }
            set
            {
                Properties.Settings.Default.SettingThumbnailAreaHeight = value;
            }
        }

        // サムネイルエリアのサムネイルサイズ
        public eThumbnailSize ThumbnailAreaThumbnailSize
        {
            get
            {
                // The enum is stored as its int value, and the setter writes the same int back.
                return (eThumbnailSize)Properties.Settings.Default.SettingThumbnailAreaThumbnailSize;
            }
            set
            {
                Properties.Settings.Default.SettingThumbnailAreaThumbnailSize = (int)value;
            }
        }

        // 小アングルエリアのサムネイルサイズ
        public eThumbnailSize SelectAreaThumbnailSize
        {
            get
            {
                // Cast back from the stored int, like the thumbnail area's size.
                return (eThumbnailSize)Properties.Settings.Default.SettingSelectAreaThumbnailSize;
            }
            set
            {
                Properties.Settings.Default.SettingSelectAreaThumbnailSize = (int)value;
            }
        }

        // プレビューで常に表示する画像
        public Data.Photo.ePreviewType PreviewType
        {
            get
            {
                // The preview type is kept as an int and cast back on each read.
                return (Data.Photo.ePreviewType)Properties.Settings.Default.SettingPreviewType;
            }
            set
            {
                Properties.Settings.Default.SettingPreviewType = (int)value;
            }
        }

        // 添付ファイルを表示
        public bool ShowAttachFileView
        {
            get
            {
                // A plain pass-through to the stored flag; it takes effect on disk only after
                // Save.
                return Properties.Settings.Default.SettingShowAttachFileView;
            }
            set
            {
                Properties.Settings.Default.SettingShowAttachFileView = value;
            }
        }
    }
}
