/*
 * Wraps each Windows Forms Screen so WPF code can read a display's working area as a WPF Rect and
 * compare displays. The rectangle keeps the Forms pixel values with no DPI scaling, and two
 * wrappers count as equal when their Screen objects are equal.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace RenvaRen.Util
{
    /// <summary>
    /// ディスプレイ（作業領域はSetWindowPlacementと同じ画面座標）
    /// </summary>
    internal class WpfScreen
    {
        private readonly Screen mScreen;

        private WpfScreen(Screen screen)
        {
            this.mScreen = screen;
        }

        public static IEnumerable<WpfScreen> AllScreens()
        {
            // Select is deferred, so each enumeration builds new wrappers; match them with == or
            // Equals, not by reference.
            return Screen.AllScreens.Select(t => new WpfScreen(t));
        }

        public static WpfScreen Primary => new WpfScreen(Screen.PrimaryScreen);

        public Rect WorkingArea => new Rect(this.mScreen.WorkingArea.X, this.mScreen.WorkingArea.Y, this.mScreen.WorkingArea.Width, this.mScreen.WorkingArea.Height);

        /// <summary>
        /// Two null wrappers compare equal, and a null against a non-null wrapper compares unequal.
        /// </summary>
        public static bool operator ==(WpfScreen a, WpfScreen b) => Equals(a?.mScreen, b?.mScreen);

        public static bool operator !=(WpfScreen a, WpfScreen b) => !(a == b);

        public override bool Equals(object obj) => obj is WpfScreen other && this == other;

        public override int GetHashCode() => this.mScreen.GetHashCode();
    }
}
