/*
 * Gives nine positions of the dragged image relative to the cursor, each named by its vertical
 * part and then its horizontal part.
 */
namespace RenvaRen.View.Drag
{
    /// <summary>
    /// ドラッグ＆ドロップ時にドラッグ中のオブジェクトの書き出しをカーソルのどの位置から行うかを表す値.
    /// </summary>
    public enum GhostAlignment
    {
        BottomCenter,
        BottomLeft,
        BottomRight,
        MiddleCenter,
        MiddleLeft,
        MiddleRight,
        TopCenter,
        TopLeft,
        TopRight,
    }
}
