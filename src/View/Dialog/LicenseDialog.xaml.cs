/*
 * Shows the localized version string followed by the license text, which is read from an embedded
 * resource in the executing assembly.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using RenvaRen.Util;
using RenvaRen.Util.Extension;

namespace RenvaRen.View.Dialog
{
    /// <summary>
    /// LicenseDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class LicenseDialog : Window
    {
        public LicenseDialog()
        {
            InitializeComponent();
            Assembly asm = Assembly.GetExecutingAssembly();
            var name = @"RenvaRen.Resources.Misc.license.txt";
            // If the resource name does not match, the stream is null and the StreamReader
            // constructor throws, so the dialog fails to construct.
            using (var stream = asm.GetManifestResourceStream(name))
            using (var reader = new StreamReader(stream))
            {
                var verString = AppWords.GetString("IDS_VERSION_INFO_VERSION_STRING");
                var licenseString = reader.ReadToEnd();
                tbLicense.Text = verString + Environment.NewLine + licenseString;
            }

            this.OverrideDefaultFontToMeiryoUIifWin7();
        }
    }
}
