/*
 * Shared handling for monthly log files. Subclasses supply the file prefix, folder name, on/off
 * switch and retention years. This class turns a month into a file path, appends lines to the
 * current month's file and deletes files older than the retention term. SetApplicationDir must run
 * before AppendLog or DeleteExpiredLogFile, because GetLogFilePath combines the stored directory
 * with the folder name. Errors from deleting or writing a file are caught and ignored.
 */
using System;
using System.IO;

namespace RenvaRen.Manager
{
    internal abstract class LogFileManagerBase
    {
        private string ApplicationDirPath;
        private string LogDirName;

        internal abstract string GetLogDirName();

        internal abstract int GetStorageTermYear();

        internal abstract string GetFileName();

        internal abstract bool GetLogOutputEnabled();

        public LogFileManagerBase()
        {
        }

        /// <summary>
        /// ログファイルを出力するディレクトリを指定する
        /// </summary>
        /// <param name="appDir">ファイルを出力するディレクトリパス</param>
        public void SetApplicationDir(string appDir)
        {
            ApplicationDirPath = appDir;
            // The folder name is read once here and cached, so a later change to the configured
            // value only takes effect when this is called again.
            LogDirName = GetLogDirName();
        }


        /// <summary>
        /// 期間を過ぎた古いログファイルを消去
        /// </summary>
        public void DeleteExpiredLogFile()
        {
            int year = GetStorageTermYear();

            var now = DateTime.Now;
            now = now.AddYears(-year);
            // For example, with a term of 3 years the newest month checked is 3 years and 2 months
            // before now. The loop then walks back 119 more months, so files up to ten years older
            // than that month are removed.
            DateTime base_date = now.AddMonths(-2); // 保存期間を過ぎてから2ヶ月分はとりあえず消さない

            for (int i = 0; i < 120; i++)
            {
                // 基準日より 0～119 ヶ月前の年月を順に取得
                DateTime date = base_date.AddMonths(-i);

                // 年月からファイルパスを取得
                string filePath = GetLogFilePath(date);

                // A file that cannot be deleted, for example one still open, is skipped so the
                // remaining months are still processed.
                try
                {
                    // ファイルが存在するときのみ消去
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// 指定した日付のログファイルのファイルパスを取得する
        /// </summary>
        /// <param name="date">指定日付</param>
        /// <returns>指定した日付のログファイルのファイルパス</returns>
        protected string GetLogFilePath(DateTime date)
        {
            // The name is the prefix, an underscore, the four-digit year, the two-digit month and
            // .log, so each file holds one calendar month and a new file starts when the month
            // changes.
            string fileName = string.Format("{0}_{1}.log", this.GetFileName(), date.ToString("yyyyMM"));
            string filePath = Path.Combine(ApplicationDirPath, LogDirName, fileName);
            return filePath;
        }


        /// <summary>
        /// ログファイルへの出力
        /// </summary>
        /// <param name="message">出力メッセージ</param>
        public void AppendLog(string message)
        {
            if (!GetLogOutputEnabled())
            {
                return;
            }

            try
            {
                string filePath = GetLogFilePath(DateTime.Now);

                // ログ出力用のディレクトリがなかったら作成
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));

                // 最終行に改行付きの文字列を追加
                File.AppendAllText(filePath, message + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }
    }
}
