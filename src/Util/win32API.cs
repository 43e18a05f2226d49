/*
 * Declares Win32 calls and structures for keeping the system or display awake, and for reading and
 * restoring a window's normal, minimized and maximized placement.
 */
using System;
using System.Runtime.InteropServices;

namespace RenvaRen.Util
{
    internal class Win32API
    {
        /// <summary>
        /// Returns the previous state, or zero on failure; because SetLastError is set, the error
        /// code is available from Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE stateFlags);

        [System.Flags]
        public enum EXECUTION_STATE : uint
        {
            AWAYMODE_REQUIRED = 0x00000040,
            /// <summary>
            /// CONTINUOUS keeps the other flags in force until the next call that includes
            /// CONTINUOUS; without it, they only reset the idle timers once.
            /// </summary>
            CONTINUOUS = 0x80000000,
            DISPLAY_REQUIRED = 0x00000002,
            SYSTEM_REQUIRED = 0x00000001,
        }

        // 座標を取得、設定するのに使用する構造体
        [Serializable]
        public struct POINT
        {
            public int X;
            public int Y;

            public POINT(int x, int y)
            {
                X = x;
                Y = y;
            }
        }

        // 長方形座標を取得、設定するのに使用する構造体
        [Serializable]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public RECT(int left, int top, int right, int bottom)
            {
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
            }
        }

        /// <summary>
        /// The values match the Win32 show commands stored in showCmd.
        /// </summary>
        public enum SW
        {
            HIDE = 0,
            SHOWNORMAL = 1,
            SHOWMINIMIZED = 2,
            SHOWMAXIMIZED = 3,
            SHOWNOACTIVATE = 4,
            SHOW = 5,
            MINIMIZE = 6,
            SHOWMINNOACTIVE = 7,
            SHOWNA = 8,
            RESTORE = 9,
            SHOWDEFAULT = 10,
        }

        /// <summary>
        /// ウインドウの最大最小表示位置設定
        /// </summary>
        [Serializable]
        public struct WINDOWPLACEMENT
        {
            /// <summary>
            /// Must be set to the structure size, 44 bytes here (three ints, two 8-byte POINTs and
            /// a 16-byte RECT), before calling SetWindowPlacement or GetWindowPlacement.
            /// </summary>
            public int length;                  //構造体の大きさ
            public int flags;                   //フラグ
            public SW showCmd;                  //現在の状態
            public POINT minPosition;           //最小化されたウィンドウの位置
            public POINT maxPosition;           //最大化されたウィンドウの位置
            public RECT normalPosition;         //ウィンドウの位置
        }

        /// <summary>
        /// Both calls return false on failure; the field order of WINDOWPLACEMENT must mirror the
        /// Win32 layout, because structs are marshalled sequentially.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowPlacement")]
        public static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        /// <summary>
        /// ウインドウの最大最小表示位置設定
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowPlacement")]
        public static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

    }

}
