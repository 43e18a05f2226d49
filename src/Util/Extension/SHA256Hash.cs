/*
 * Hashes a string's UTF-8 bytes with SHA-256 and returns the digest as lowercase hexadecimal text;
 * a null message throws when it is converted to bytes.
 */
using System.Security.Cryptography;
using System.Text;

namespace RenvaRen.Util.Extension
{
    /// <summary>
    /// SHA256ハッシュ計算クラス
    /// </summary>
	static class SHA256Hash
	{
        /// <summary>
        /// 文字列を指定したエンコードのバイト配列に変換し、
        /// ハッシュ値を16進数文字列で得る
        /// 参考：https://msdn.microsoft.com/ja-jp/library/system.security.cryptography.sha256.aspx
        /// </summary>
        /// <returns>ハッシュ値</returns>
        public static string GetHashString(this string message)
        {
            // SHA256インスタンスを生成
            var sha256 = SHA256.Create();

            // 文字列をバイト配列に変換
            var bytes = System.Text.Encoding.UTF8.GetBytes(message);


            // ハッシュ値を求める
            var hash = sha256.ComputeHash(bytes);
            sha256.Dispose();

            // ハッシュ値を16進数文字列に変換する
            var sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // The x2 format writes two lowercase hex digits per byte, so the 32-byte digest
                // becomes a 64-character string.
                sb.AppendFormat("{0:x2}", hash[i]);
            }

            return sb.ToString();
        }
    }
}
