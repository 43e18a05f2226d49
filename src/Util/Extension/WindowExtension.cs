/*
 * Sets a window's font to Meiryo UI only on Windows NT version 6.1, which is Windows 7. Any
 * failure while setting the font is ignored, and the window keeps its previous font.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace RenvaRen.Util.Extension
{
    static class WindowExtension
    {
        /// <summary>
        /// Windows 7 ならフォントを Meiryo UI に
        /// </summary>
        public static void OverrideDefaultFontToMeiryoUIifWin7( this Window window )
        {
            var v = Environment.OSVersion;

            if( v.Platform == PlatformID.Win32NT && v.Version.Major == 6 && v.Version.Minor == 1 ) {
                try {
                    window.FontFamily = new FontFamily( "Meiryo UI" );
                } catch( Exception ) {}
            }
        }
    }
}
