namespace RenvaRen.Data
{
    /// <summary>
    /// Values start at 1, so default(eColorTheme) is 0 and matches no member.
    /// </summary>
    internal enum eColorTheme
    {
        /// <summary>
        /// 緑アイコン黒文字.
        /// </summary>
        GreenIconBlackChara = 1,

        /// <summary>
        /// 緑アイコン白文字.
        /// </summary>
        GreenIconWhiteChara = 2,

        /// <summary>
        /// 赤アイコン黒文字.
        /// </summary>
        RedIconBlackChara = 3
    }
}
