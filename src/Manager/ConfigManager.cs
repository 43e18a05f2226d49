/*
 * Reads application settings by key from an App.config file under the user's local application
 * data folder. The file is opened on first use and kept in a static field for later calls. The
 * typed getters all go through GetStringValue and then parse the text, so a missing key or an
 * unparsable value reaches the caller as an exception.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace RenvaRen.Manager {
    class ConfigManager
    {
        private static System.Configuration.Configuration config;

        /// <summary>
        /// キーに対応する整数値を取得する。
        /// 整数値に変換できない場合、例外がスローされる。
        /// </summary>
        /// <param name="key">キー</param>
        /// <returns>キーに対応する整数値</returns>
        internal static int GetIntValue(string key)
        {
            return int.Parse(GetStringValue(key));
        }

        /// <summary>
        /// キーに対応する文字列を取得する。
        /// </summary>
        /// <param name="key">キー</param>
        /// <returns>キーに対応する文字列</returns>
        internal static string GetStringValue(string key)
        {
            if (config == null)
            {
                OpenConfig();
            }
            // The settings indexer returns null for an absent key, so reading Value then throws
            // instead of returning a default.
            return config.AppSettings.Settings[key].Value;
        }

        /// <summary>
        /// キーに対応する値が true の場合は true、false の場合は false を返す
        /// </summary>
        /// <param name="key">キー</param>
        /// <returns>キーに対応する文字列</returns>
        internal static bool GetBooleanValue(string key)
        {
            return bool.Parse(GetStringValue(key));
        }

        /// <summary>
        /// アプリ設定ファイルを開く
        /// </summary>
        private static void OpenConfig()
        {
            // The path is the local application data folder, then a subfolder named after the
            // executing assembly, then Resources\App.config. It does not depend on where the
            // executable is run from.
            string exeConfigFilePath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Assembly.GetExecutingAssembly().GetName().Name), @"Resources\App.config");
            ExeConfigurationFileMap exeConfigurationFileMap = new ExeConfigurationFileMap { ExeConfigFilename = exeConfigFilePath };
            config = ConfigurationManager.OpenMappedExeConfiguration(exeConfigurationFileMap, ConfigurationUserLevel.None);
        }
    }
}
