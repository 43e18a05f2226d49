/*
 * Checks that both login fields are filled, then sends the user ID and a hashed password to the
 * authentication API. On success it stores the response in Response and closes with a true result.
 * Failures leave the dialog open with a message chosen from the response value.
 */
using System.Windows;
using RenvaRen.Data.Api;
using RenvaRen.Util;
using RenvaRen.Util.Extension;

namespace RenvaRen.View.Dialog
{
    /// <summary>
    /// MyPageLoginDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class MyPageLoginDialog : Window
    {
        public AuthResponse Response { get; set; }
        public string HashedPass { get; internal set; }

        public MyPageLoginDialog()
        {
            InitializeComponent();
            this.OverrideDefaultFontToMeiryoUIifWin7();
        }

        private async void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            string userId = tbUserID.Text;
            string pass = pbPassword.Password;

            if (string.IsNullOrEmpty(userId))
            {
                tbErrorMessage.Text = AppWords.GetString("IDS_MESSAGE_LOGIN_DIALOG_ERROR_USERID_EMPTY");
                return;
            }

            if (string.IsNullOrEmpty(pass))
            {
                tbErrorMessage.Text = AppWords.GetString("IDS_MESSAGE_LOGIN_DIALOG_ERROR_PASSWORD_EMPTY");
                return;
            }

            // A password equal to HashedPass is treated as already hashed and sent as is; anything
            // else typed is hashed first.
            string finalHashedPass = (pass != HashedPass) ? pass.GetHashString() : HashedPass;

            // The window is disabled during the awaited call so the button cannot be pressed again
            // meanwhile.
            IsEnabled = false;
            AuthResponse response = await VelberelApi.Auth(userId, finalHashedPass);
            IsEnabled = true;

            if (response?.AuthSuccess == true)
            {
                Response = response;
                DialogResult = true;
                return;
            }

            string errorMessage;

            // A null response falls to the default unknown-error message, as does any value other
            // than "1" or "2".
            switch (response?.value)
            {
                case "1":
                    errorMessage = AppWords.GetString("IDS_MESSAGE_LOGIN_API_ERROR_ID_PASSWORD_NOT_MATCH");
                    break;

                case "2":
                    errorMessage = AppWords.GetString("IDS_MESSAGE_LOGIN_API_ERROR_ID_UNAVAILABLE");
                    break;

                default:
                    errorMessage = AppWords.GetString("IDS_MESSAGE_LOGIN_API_ERROR_UNKNOWN");
                    break;
            }

            tbErrorMessage.Text = errorMessage;
        }
    }
}
