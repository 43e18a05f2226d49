/*
 * Registers a file extension for the current user under HKEY_CURRENT_USER\SOFTWARE\Classes. It
 * points the extension at a file type named after the executing assembly, then gives that type an
 * open command and an icon.
 */
using Microsoft.Win32;
using System.Reflection;

// =============================================
// パッケージ名称：RegistoryUtil
// 作 成 日    ：2014/08/06
// 記 事       ：レジストリ操作用のサービスクラス。
// 修正履歴    ：2015/06/17
//              レジストリ操作用は、カレントユーザ用に修正
// =============================================
namespace RenvaRen.Util
{
    /// <summary>
    /// 継続注文受付機能
    /// レジストリ操作用のサービスクラス
    /// </summary>
    internal class RegistoryUtil
    {
        /// <summary>
        /// ファイルの拡張子に対して実行ファイルのパスを関連付けます
        /// </summary>
        /// <param name="extension">拡張子</param>
        /// <param name="appPath">実行ファイルのパス</param>
        /// <param name="iconPath">アイコンのパス</param>
        internal static void AssociateExtension(
        string extension, string appPath, string iconPath)
        {
            // The shell replaces %1 with the opened file's path; quoting both parts keeps paths
            // that contain spaces intact.
            string extCmd = "\"" + appPath + "\" \"%1\"";
            // The file type key is the assembly name plus ".0"; its default value, the plain
            // assembly name, is the type's display text.
            string extKey = Assembly.GetExecutingAssembly().GetName().Name + ".0";
            string extValue = Assembly.GetExecutingAssembly().GetName().Name;
            string extVerb = "open";

            // Root キーを開く
            RegistryKey regClasses = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Classes", true);

            // 新しい拡張子のキーを登録して、対応付けるファイルタイプの名前を規定値に設定
            RegistryKey regType = regClasses.CreateSubKey(extension);
            // An empty value name writes the key's default value.
            regType.SetValue("", extKey);
            regType.Close();

            // 対応づけるファイルタイプの名前を規定値に設定
            RegistryKey regExe = regClasses.CreateSubKey(extKey);
            regExe.SetValue("", extValue);
            regExe.Close();

            // 対応ファイルタイプの動詞をopenにし、openを規定値にして、実行するコマンドを登録
            RegistryKey regOpen = regClasses.CreateSubKey(extKey + @"\shell\" + extVerb + @"\command");
            // The command goes under <type>\shell\open\command, which is where the shell looks up
            // the open verb.
            regOpen.SetValue("", extCmd);
            regOpen.Close();

            // アイコンファイルの絶対パスを登録
            RegistryKey regIcon = regClasses.CreateSubKey(extKey + @"\DefaultIcon");
            regIcon.SetValue("", iconPath);
            regIcon.Close();
            // Each subkey is closed right after it is written, and the root key is closed last.
            regClasses.Close();
        }
    }
}
