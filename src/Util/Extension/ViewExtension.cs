/*
 * Reads the display scale that WPF applies to a visual, as separate horizontal and vertical
 * factors.
 */
using System.Windows;
using System.Windows.Media;

namespace RenvaRen.Util.Extension
{
    /// <summary>
    /// View拡張メソッドクラス
    /// </summary>
    static class ViewExtension
    {
        /// <summary>
        ///  ディスプレイの拡大率に合わせた論理座標と物理座標の変換係数を返します。
        /// </summary>
        /// <param name="visual"> visualオブジェクト </param>
        /// <returns>ディスプレイの拡大率</returns>
        public static Point GetDpiScaleFactor(this Visual visual)
        {
            var source = PresentationSource.FromVisual(visual);

            // ConvertPixels メソッドに渡す引数が0のときにエラーが発生してしまうので、1を渡しても影響がない値で初期化してエラーを回避
            if (source == null)
            {
                return new Point(1.0, 1.0);
            }

            // M11 and M22 are the x and y scales of the device transform; at 150% display scaling
            // both are 1.5, and at 100% both are 1.0.
            return new Point(source.CompositionTarget.TransformToDevice.M11, source.CompositionTarget.TransformToDevice.M22);
        }
    }
}
