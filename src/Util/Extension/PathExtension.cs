/*
 * Replaces or detects a fixed set of characters in strings meant as folder or file names. Both
 * sanitizing methods apply the same table, replacing each listed character with the given
 * replacement character.
 */
using System.Linq;

namespace RenvaRen.Util.Extension
{
    /// <summary>
    /// パス拡張メソッドクラス
    /// </summary>
    static class PathExtension
    {
        /// <summary>
        /// 不正な文字列
        /// </summary>
        static char[] INVALID_CHARS = { '\\', '/', ':', '*', '?', '\"', '<', '>', '|', '.', ',', ';' };

        /// <summary>
        /// フォルダーパス用の不正な文字列変換
        /// </summary>
        /// <param name="folderName">フォルダーパス</param>
        /// <param name="replaceChar">置替え文字列</param>
        public static string GetSanitizedFolderName(this string folderName, char replaceChar = '_')
        {
            var sanitizedFolderName = folderName;
            foreach (var c in INVALID_CHARS)
            {
                // Each pass replaces every occurrence of one character, so "a/b.c" becomes
                // "a_b_c"; because '.' is in the table, a dot in the name is not kept.
                sanitizedFolderName = sanitizedFolderName.Replace(c, replaceChar);
            }
            return sanitizedFolderName;
        }

        /// <summary>
        /// ファイル名用の不正な文字列変換
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <param name="replaceChar">置替え文字列</param>
        public static string GetSanitizedFileName(this string fileName, char replaceChar = '_')
        {
            var sanitizedFileName = fileName;
            foreach (var c in INVALID_CHARS)
            {
                // Uses the same table as the folder version, so "photo.jpg" becomes "photo_jpg"; a
                // null name throws on the first Replace.
                sanitizedFileName = sanitizedFileName.Replace(c, replaceChar);
            }
            return sanitizedFileName;
        }

        /// <summary>
        /// 文字列に不正な文字が含まれているかを調べます。
        /// </summary>
        /// <param name="text">文字列</param>
        /// <returns>文字列に不正な文字が含まれているか(true:含まれている,false:いない)</returns>
        public static bool ContainsInvalidChar(this string text)
        {
            foreach (var c in INVALID_CHARS)
            {
                // Returns true on the first table character found; a null text throws.
                if (text.Contains(c))
                    return true;
            }
            return false;
        }
    }
}
