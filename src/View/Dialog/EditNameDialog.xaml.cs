/*
 * Edits a single name in a text box that can optionally be trimmed to a display width, counting
 * narrow characters as 1 and others as 2 against MaxLength. Three composition handlers keep a flag
 * that is true while an IME composition is in progress, and the TextChanged handler skips trimming
 * while it is set, so unconfirmed input is not cut. Callers set Label, Text, MaxLength and the
 * option flags before showing the dialog and read Text back after a true result.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenvaRen.Util.Extension;

namespace RenvaRen.View.Dialog
{
    /// <summary>
    /// EditNameDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class EditNameDialog : Window
    {
        /// <summary>
        /// True from the start of an IME composition until input is committed or the composition
        /// text becomes empty.
        /// </summary>
        private bool mImeFlag;

        public EditNameDialog()
        {
            InitializeComponent();
            this.OverrideDefaultFontToMeiryoUIifWin7();
            // Focus is queued on the dispatcher instead of being set directly, so it runs after
            // construction has finished.
            DispatcherExtension.BeginInvoke(this.Dispatcher, new Action(() =>
            {
                tbName.Focus();
            }));
            // Both options default to off, so the reset button stays hidden and text is not
            // trimmed unless the caller turns them on.
            ShowInitButton = false;
            WidthSensitive = false;

            TextCompositionManager.AddPreviewTextInputHandler(this.tbName,
                new TextCompositionEventHandler(this.OnPreviewTextInput));
            TextCompositionManager.AddPreviewTextInputStartHandler(this.tbName,
                new TextCompositionEventHandler(this.OnPreviewTextInputStart));
            TextCompositionManager.AddPreviewTextInputUpdateHandler(this.tbName,
                new TextCompositionEventHandler(this.OnPreviewTextInputUpdate));
        }

        private void tbName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (mImeFlag)
            {
                return;
            }

            if (!WidthSensitive)
            {
                return;
            }

            // 半角を1、全角を2としてカウントして枠に収まるように調整する
            var newString = new StringBuilder();
            int currentLen = 0;
            string tbString = tbName.Text;
            for (int ii = 0; ii < tbString.Length; ii++)
            {
                char ch = tbString[ii];
                // A character in the ASCII range 0x20 to 0x7F, or any whitespace, counts 1 and
                // anything else counts 2. With MaxLength 10, "abcあいう" sums to 9 and fits, while an
                // added "え" makes 11 and is dropped.
                if (Regex.IsMatch(ch.ToString(), @"^[\x20-\x7F\s]+$"))
                {
                    currentLen += 1;
                }
                else
                {
                    currentLen += 2;
                }
                if (currentLen > tbName.MaxLength)
                {
                    break;
                }
                newString.Append(ch);
            }
            tbName.Text = newString.ToString();
        }


        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            mImeFlag = false;
        }

        private void OnPreviewTextInputStart(object sender, TextCompositionEventArgs e)
        {
            mImeFlag = true;
        }

        private void OnPreviewTextInputUpdate(object sender, TextCompositionEventArgs e)
        {
            // An empty composition text means the composition was cleared, so trimming resumes.
            if (e.TextComposition.CompositionText.Length == 0)
            {
                mImeFlag = false;
            }
        }

        public string Label
        {
            set
            {
                tbNameType.Text = value;
            }
        }

        public string Text
        {
            get { return tbName.Text; }
            set { tbName.Text = value; }
        }

        public int MaxLength
        {
            set { tbName.MaxLength = value; }
        }

        public bool ShowInitButton
        {
            set
            {
                btnInit.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool WidthSensitive { get; set; }

        public Action InitAction { get; set; }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void tbName_GotFocus(object sender, RoutedEventArgs e)
        {
            tbName.SelectAll();
        }

        private void btnInit_Click(object sender, RoutedEventArgs e)
        {
            InitAction?.Invoke();
        }
    }
}
