/*
 * A WPF value converter that turns a bool into one of two configured values and back. For example,
 * constructed with "Yes" and "No", true gives "Yes", while false, null or any non-bool gives "No".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace RenvaRen.Util.Converter {
    /// <summary>
    /// bool値を指定した2つの値に変換する
    /// </summary>
    public class BooleanConverter<T> : IValueConverter
    {
        private readonly T mTrueValue;
        private readonly T mFalseValue;

        public BooleanConverter(T trueValue, T falseValue)
        {
            this.mTrueValue = trueValue;
            this.mFalseValue = falseValue;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? this.mTrueValue : this.mFalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a value equal to the true value converts back to true; the false value, null or
            // any other value gives false.
            return value is T t && EqualityComparer<T>.Default.Equals(t, this.mTrueValue);
        }
    }
}
