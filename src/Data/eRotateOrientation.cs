namespace RenvaRen.Data
{
    /// <summary>
    /// 回転方向を表す値.
    /// </summary>
    internal enum eRotateOrientation
    {
        /// <summary>
        /// Rotation direction for one turn step.
        /// </summary>
        Right,
        Left,
    }
}
