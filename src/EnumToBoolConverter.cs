/*
 * Binding converter that gives true when the bound value equals the converter parameter. On the
 * way back it writes the parameter only for true and returns Binding.DoNothing otherwise, which
 * leaves the source unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace LumitesterSC
{
    public class EnumToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.Equals(parameter) ?? false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool boolValue && boolValue)
                return parameter;

            return Binding.DoNothing;
        }
    }
}
