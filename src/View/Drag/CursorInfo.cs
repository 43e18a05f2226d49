/*
 * Converts the mouse cursor's screen position to device-independent coordinates relative to the
 * window that hosts a given visual. It uses Win32 calls to read the cursor and map it to client
 * space, and the WPF device transform for scaling.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace RenvaRen.View.Drag {
	internal class CursorInfo {
		[DllImport( "user32.dll" )]
		private static extern void GetCursorPos( out POINT pt );

		[DllImport( "user32.dll" )]
		private static extern int ScreenToClient( IntPtr hwnd, ref POINT pt );

		[StructLayout( LayoutKind.Sequential )]
		private struct POINT {
			public int X;
			public int Y;
		}

		public static Point GetNowPosition(System.Windows.Media.Visual v) {
			POINT point;
			GetCursorPos( out point );

			var source = PresentationSource.FromVisual( v ) as HwndSource;

			var hwnd = source?.Handle ?? IntPtr.Zero;
			Matrix tm;

			if( PresentationSource.FromVisual( v ) != null ) {
				tm = source.CompositionTarget.TransformToDevice;
			} else {
				// A visual with no presentation source takes its scale from a temporary
				// HwndSource, which is disposed straight away.
				using(var source2 = new HwndSource( new HwndSourceParameters())) {
					tm = source2.CompositionTarget.TransformToDevice;
				}
			}

			ScreenToClient( hwnd, ref point );
			// Dividing by the scale turns pixels into units: at 150% scaling M11 is 1.5, so 300
			// pixels become 200.
			var result = new Point( point.X / tm.M11, point.Y / tm.M22 );
			return result;
		}
	}
}
