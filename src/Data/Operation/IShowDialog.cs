using System.Windows;

namespace RenvaRen.Data.Operation
{
    /// <summary>
    /// ダイアログを開く要求を表すインターフェイス.
    /// </summary>
    internal interface IShowDialog
    {
        /// <summary>
        /// ダイアログが既に開いているか.
        /// </summary>
        bool IsDialogOpen { get; }

        /// <summary>
        /// 確認ダイアログを開く.
        /// </summary>
        /// <returns>trueならOK, falseならキャンセル.</returns>
        bool ShowConfirmDialog(string message);

        /// <summary>
        /// メッセージダイアログを開く.
        /// </summary>
        /// <param name="message">メッセージ.</param>
        void ShowMessageDialog(string message);

        /// <summary>
        /// 進捗ダイアログを開く.
        /// </summary>
        /// <param name="message">メッセージ.</param>
        /// <param name="guardDialogClose">キャンセルを禁止するか.</param>
        void ShowProgressDialog(string message, bool guardDialogClose = true);

        /// <summary>
        /// 進捗ダイアログの値を更新する.
        /// </summary>
        /// <param name="total">合計数.</param>
        /// <param name="current">現在値.</param>
        /// <returns>キャンセルが押されたか.</returns>
        bool UpdateProgressDialog(long total, long current);

        /// <summary>
        /// 進捗ダイアログを閉じる.
        /// </summary>
        void CloseProgressDialog();

        /// <summary>
        /// ディレクトリ選択ダイアログを開く.
        /// </summary>
        string ShowDirectorySelectDialog();

        /// <summary>
        /// ファイル選択ダイアログを開く.
        /// </summary>
        string ShowFileSelectDialog(string filePath, FileSelectDialogType type = FileSelectDialogType.Image);

        /// <summary>
        /// カスタムダイアログを開く.
        /// </summary>
        /// <param name="dialog">ダイアログ.</param>
        void ShowCustomDialog(Window dialog);
    }

    /// <summary>
    /// Picks the file filter for the file selection dialog: images only, or all files.
    /// </summary>
    internal enum FileSelectDialogType
    {
        /// <summary>
        /// 画像.
        /// </summary>
        Image,

        /// <summary>
        /// 全て.
        /// </summary>
        Any
    }
}
