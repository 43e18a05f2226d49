/*
 * Serves display strings by key from a resource file under the user's local application data
 * folder. The file is read once, on the first lookup, into a static collection. Keys that are
 * missing fall back to a fixed Japanese message that tells the user to contact support.
 */
using System.Collections.Specialized;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Resources;

namespace RenvaRen.Util
{
    internal class AppWords
    {
        static NameValueCollection sWords;

        internal static string GetString(string key)
        {
            if (sWords == null)
            {
                // 初回のみファイル読み込み
                ReadResourceFile();
            }

            // GetString never returns null, because an unknown key yields the fallback text. If a
            // key appears twice in the file, NameValueCollection keeps both values and returns
            // them joined by a comma.
            return sWords[key] ?? "メッセージファイルが見つかりません。サポート担当にお問い合わせください。";
        }

        /// <summary>
        /// Resources.xml ファイルを読み込み、データを集める
        /// </summary>
        private static void ReadResourceFile()
        {
            // Resolves to LocalApplicationData\<executing assembly name>\Resources\Resources.xml.
            var filepath = Path.Combine(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), Assembly.GetExecutingAssembly().GetName().Name), @"Resources\Resources.xml");
            // The collection is assigned before the file is read. If the reader throws, later
            // lookups see an empty collection that is not null, so the read is not retried and
            // every key returns the fallback.
            sWords = new NameValueCollection();
            using (var reader = new ResXResourceReader(filepath))
            {
                foreach (System.Collections.DictionaryEntry data in reader)
                {
                    sWords.Add(data.Key.ToString(), data.Value.ToString());
                }
            }
        }
    }
}
