/*
 * Decides whether a linked external application can be used and where its executable is, by
 * reading its install path and version from the 64-bit and 32-bit views of HKEY_LOCAL_MACHINE.
 * Each view yields one candidate executable, which counts only if the file exists and the recorded
 * version is at least MIN_ABM_VERSION. The 64-bit view is tried before the 32-bit one. All
 * registry reads go through GetRegistryValue, which returns an empty string instead of throwing.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Security.Permissions;

namespace RenvaRen.Util.Linking
{
    /// <summary>
    /// アルバム連携ユーティリティクラス
    /// </summary>
    internal class AbmUtility
    {
        /// <summary>
        /// 連携で必要となる最低のバージョン
        /// </summary>
        private static readonly Version MIN_ABM_VERSION = new Version(2, 14, 0, 0);

        private const string REG_PATH = @"SOFTWARE\Velberel\RALRORA Maker2";

        /// <summary>
        /// アルバム連携の可否を返す
        /// 連携に必要なアルバムのバージョンを持っていれば true
        /// </summary>
        public static bool IsAbmLinkingAvailable()
        {
            try
            {
                // Any exception, such as a version string Version.Parse cannot read, is swallowed
                // and the method falls through to false.
                if (File.Exists(GetAbmExecutablePath(false)) && IsLinkingAvailableVersion(false))
                {
                    return true;
                }
                else if (File.Exists(GetAbmExecutablePath(true)) && IsLinkingAvailableVersion(true))
                {
                    return true;
                }

            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// 必要なアルバムのバージョンを持っていればtrueを返す
        /// </summary>
        /// <param name="is32bit"></param>
        /// <returns></returns>
        private static bool IsLinkingAvailableVersion(bool is32bit)
        {
            RegistryView view = is32bit ? RegistryView.Registry32 : RegistryView.Registry64;

            return Version.Parse(GetRegistryValue(RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view), REG_PATH, "Version")) >= MIN_ABM_VERSION;
        }

        /// <summary>
        /// アルバムのインストール先を取得する
        /// </summary>
        /// <param name="is32bit"></param>
        /// <returns></returns>
        private static string GetAbmInstallPath(bool is32bit)
        {
            RegistryView view = is32bit ? RegistryView.Registry32 : RegistryView.Registry64;

            return GetRegistryValue(RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view), REG_PATH, "InstallPath");
        }

        /// <summary>
        /// 通常版/32bit版の アルバムの実行ファイルへのパスを取得する
        /// </summary>
        /// <param name="is32bit"></param>
        /// <returns></returns>
        private static string GetAbmExecutablePath(bool is32bit)
        {
            // The 32-bit view leads to the plain executable name and the 64-bit view to the _x64
            // one, each joined to that view's install path.
            if (is32bit)
            {
                return Path.Combine(GetAbmInstallPath(true),
                    "RalroRaMaker2.exe");
            }
            else
            {
                return Path.Combine(GetAbmInstallPath(false),
                    "RalroRaMaker2_x64.exe");
            }
        }

        /// <summary>
        /// 実際に起動すべきのアルバム実行ファイルへのパスを取得する
        /// 連携可能なアルバムが存在しない場合は null を返す
        /// </summary>
        internal static string GetAbmExecutablePath()
        {
            // 64bit版のチェック
            string fpath32 = GetAbmExecutablePath(false);
            // The is32bit false candidate (64-bit registry view) is checked first, so it wins when
            // both are installed; exceptions from the version check reach the caller here.
            if (File.Exists(fpath32) && IsLinkingAvailableVersion(false))
            {
                return fpath32;
            }

            // 32bit版のチェック
            string fpath64 = GetAbmExecutablePath(true);
            if (File.Exists(fpath64) && IsLinkingAvailableVersion(true))
            {
                return fpath64;
            }

            return null;
        }

        private static string GetRegistryValue(RegistryKey rootKey, string regPath, string name)
        {
            try
            {
                // レジストリのアクセス権限を確認する
                RegistryPermission currePermission =
                    new RegistryPermission(RegistryPermissionAccess.Read, rootKey.Name + "\\" + regPath);

                // アクセス権がない場合はSecurityExceptionの例外が生じる
                currePermission.Demand();		// アクセス権がない場合はSecurityException

                // レジストリの値を読み込む
                using (RegistryKey regkey = rootKey.OpenSubKey(regPath))
                {
                    if (regkey != null)
                    {
                        // GetValue gives null when the name is absent, and the cast throws for a
                        // non-string value; the catch turns that exception into an empty string.
                        return (String)regkey.GetValue(name);
                    }
                }

            }
            catch (Exception)
            {
                return "";
            }

            // Reached when the subkey does not exist.
            return "";
        }
    }
}
