namespace RenvaRen.Properties
{
    /// <summary>
    /// ユーザーごとの設定（PreferenceManagerから読み書きする）
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SettingUpgradeRequired
        {
            get
            {
                return ((bool)(this["SettingUpgradeRequired"]));
            }
            set
            {
                this["SettingUpgradeRequired"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SettingWindowPosition
        {
            get
            {
                return ((string)(this["SettingWindowPosition"]));
            }
            set
            {
                this["SettingWindowPosition"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int SettingWindowState
        {
            get
            {
                return ((int)(this["SettingWindowState"]));
            }
            set
            {
                this["SettingWindowState"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FF1E1E1E")]
        public string SettingPreviewPanelColor
        {
            get
            {
                return ((string)(this["SettingPreviewPanelColor"]));
            }
            set
            {
                this["SettingPreviewPanelColor"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FF2D2D30")]
        public string SettingSelectPanelColor
        {
            get
            {
                return ((string)(this["SettingSelectPanelColor"]));
            }
            set
            {
                this["SettingSelectPanelColor"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FF252526")]
        public string SettingThumbnailPanelColor
        {
            get
            {
                return ((string)(this["SettingThumbnailPanelColor"]));
            }
            set
            {
                this["SettingThumbnailPanelColor"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FF3F3F46")]
        public string SettingPanelBorderColor
        {
            get
            {
                return ((string)(this["SettingPanelBorderColor"]));
            }
            set
            {
                this["SettingPanelBorderColor"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FF3399FF")]
        public string SettingSelectBorderColor
        {
            get
            {
                return ((string)(this["SettingSelectBorderColor"]));
            }
            set
            {
                this["SettingSelectBorderColor"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int SettingAppColorThemeType
        {
            get
            {
                return ((int)(this["SettingAppColorThemeType"]));
            }
            set
            {
                this["SettingAppColorThemeType"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SettingAppSystemName
        {
            get
            {
                return ((string)(this["SettingAppSystemName"]));
            }
            set
            {
                this["SettingAppSystemName"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("[]")]
        public string SettingProjectHistoryJson
        {
            get
            {
                return ((string)(this["SettingProjectHistoryJson"]));
            }
            set
            {
                this["SettingProjectHistoryJson"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AuthUserID
        {
            get
            {
                return ((string)(this["AuthUserID"]));
            }
            set
            {
                this["AuthUserID"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AuthPassHashed
        {
            get
            {
                return ((string)(this["AuthPassHashed"]));
            }
            set
            {
                this["AuthPassHashed"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SettingSaveAuthPassword
        {
            get
            {
                return ((bool)(this["SettingSaveAuthPassword"]));
            }
            set
            {
                this["SettingSaveAuthPassword"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SettingMirrorWindowPosition
        {
            get
            {
                return ((string)(this["SettingMirrorWindowPosition"]));
            }
            set
            {
                this["SettingMirrorWindowPosition"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int SettingMirrorWindowState
        {
            get
            {
                return ((int)(this["SettingMirrorWindowState"]));
            }
            set
            {
                this["SettingMirrorWindowState"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SettingLayoutMode
        {
            get
            {
                return ((int)(this["SettingLayoutMode"]));
            }
            set
            {
                this["SettingLayoutMode"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double SettingPreviewAreaWidth
        {
            get
            {
                return ((double)(this["SettingPreviewAreaWidth"]));
            }
            set
            {
                this["SettingPreviewAreaWidth"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double SettingThumbnailAreaHeight
        {
            get
            {
                return ((double)(this["SettingThumbnailAreaHeight"]));
            }
            set
            {
                this["SettingThumbnailAreaHeight"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int SettingThumbnailAreaThumbnailSize
        {
            get
            {
                return ((int)(this["SettingThumbnailAreaThumbnailSize"]));
            }
            set
            {
                this["SettingThumbnailAreaThumbnailSize"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int SettingSelectAreaThumbnailSize
        {
            get
            {
                return ((int)(this["SettingSelectAreaThumbnailSize"]));
            }
            set
            {
                this["SettingSelectAreaThumbnailSize"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SettingPreviewType
        {
            get
            {
                return ((int)(this["SettingPreviewType"]));
            }
            set
            {
                this["SettingPreviewType"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SettingShowAttachFileView
        {
            get
            {
                return ((bool)(this["SettingShowAttachFileView"]));
            }
            set
            {
                this["SettingShowAttachFileView"] = value;
            }
        }
    }
}
