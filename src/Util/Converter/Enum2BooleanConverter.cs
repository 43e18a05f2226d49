/*
 * Maps an enum property to a boolean. The converter parameter names one enum member: Convert
 * reports whether the bound value equals that member, and ConvertBack returns the member only when
 * the boolean is true.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RenvaRen.Util.Converter {
    public class Enum2BooleanConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter,
                      CultureInfo culture)
        {
            string enumString = parameter as string;
            if (enumString == null)
            {
                return DependencyProperty.UnsetValue;
            }

            // Enum.IsDefined with a string is case-sensitive, so a parameter that differs from the
            // member name only in case yields UnsetValue.
            if (!Enum.IsDefined(value.GetType(), enumString))
            {
                return DependencyProperty.UnsetValue;
            }

            object enumValue = Enum.Parse(value.GetType(), enumString);

            return enumValue.Equals(value);
        }

        public object ConvertBack(object value, Type targetType,
                                    object parameter, CultureInfo culture)
        {
            string enumString = parameter as string;
            if (enumString == null)
            {
                return DependencyProperty.UnsetValue;
            }

            // Returning UnsetValue for false makes the binding leave the source property
            // unchanged, so turning one option off does not overwrite the enum value.
            if (!(bool)value)
            {
                return DependencyProperty.UnsetValue;
            }

            return Enum.Parse(targetType, enumString);
        }
        #endregion
    }

}
