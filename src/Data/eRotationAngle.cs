namespace RenvaRen.Data
{
    /// <summary>
    /// 回転状態を表す値.
    /// </summary>
    internal enum eRotationAngle
    {
        /// <summary>
        /// 回転無し.
        /// </summary>
        Degree0 = 1,

        /// <summary>
        /// 90度.
        /// </summary>
        Degree90,

        /// <summary>
        /// 180度.
        /// </summary>
        Degree180,

        /// <summary>
        /// 270度.
        /// </summary>
        Degree270
    }
}
