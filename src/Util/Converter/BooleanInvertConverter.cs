namespace RenvaRen.Util.Converter {
    /// <summary>
    /// 入力値を反転させて出力するクラス例
    /// </summary>
    /// <remarks>
    /// XAMLでのインスタンス作成用に作成。
    /// 基底クラスのインスタンスではインスタンス化が出来ない。
    /// </remarks>
    public sealed class BooleanInvertConverter : BooleanConverter<bool>
    {
        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        /// <remarks>
        /// BooleanConverter<bool>(/* bool TrueValue = */ false, /* bool FalseValue = */ true) と同じ。
        /// </remarks>
        public BooleanInvertConverter() : base(false, true) { }
    }
}
