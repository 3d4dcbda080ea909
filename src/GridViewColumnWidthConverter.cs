/*
 * Computes the width left for one grid view column: values[0] is the total width, and every other
 * double in the array is subtracted from it, with the result floored at zero. For example, 500
 * with 120 and 80 gives 300, and 100 with 150 gives 0.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace LumitesterSC
{
    public class GridViewColumnWidthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter,
                              CultureInfo culture)
        {
            if (values[0] is double)
            {
                double width = (double)values[0];
                double reduce = 0;

                for (int i = 1; i < values.Length; i++)
                {
                    if (values[i] is double)
                    {
                        double nouse = (double)values[i];
                        reduce += nouse;
                    }
                }

                // total width - (other columns width)
                return Math.Max(0, width - reduce);
            }
            else
            {
                return 0;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
                                    CultureInfo culture)
        {
            // Only the forward direction is supported, so bindings that use this converter must be
            // one-way.
            throw new NotSupportedException();
        }
    }
}
