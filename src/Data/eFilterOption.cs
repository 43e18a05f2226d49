using System;

namespace RenvaRen.Data
{
    /// <summary>
    /// フィルター条件を表す値.
    /// </summary>
    [Flags]
    internal enum eFilterOption
    {
        /// <summary>
        /// フィルター無し.
        /// </summary>
        None = 1,

        /// <summary>
        /// レーティング1.
        /// </summary>
        Rating1 = 1 << 1,

        /// <summary>
        /// レーティング2.
        /// </summary>
        Rating2 = 1 << 2,

        /// <summary>
        /// レーティング3.
        /// </summary>
        Rating3 = 1 << 3,

        /// <summary>
        /// レーティング4.
        /// </summary>
        Rating4 = 1 << 4,

        /// <summary>
        /// レーティング5.
        /// </summary>
        Rating5 = 1 << 5,

        /// <summary>
        /// レーティング無し.
        /// </summary>
        Rating0 = 1 << 6,

        /// <summary>
        /// 赤ラベル.
        /// </summary>
        LabelRed = 1 << 7,

        /// <summary>
        /// 黄色ラベル.
        /// </summary>
        LabelYellow = 1 << 8,

        /// <summary>
        /// 緑ラベル.
        /// </summary>
        LabelGreen = 1 << 9,

        /// <summary>
        /// 青ラベル.
        /// </summary>
        LabelBlue = 1 << 10,

        /// <summary>
        /// ラベル無し.
        /// </summary>
        LabelNone = 1 << 11,

        /// <summary>
        /// Sortした.
        /// </summary>
        Sorted = 1 << 12,

        /// <summary>
        /// Sortが未.
        /// </summary>
        Unsorted = 1 << 13,

        /// <summary>
        /// フォルダー.
        /// </summary>
        Folder = 1 << 14
    }
}
