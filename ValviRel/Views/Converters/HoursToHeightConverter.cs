/*
 * Multiplies a per-hour height by a duration in hours, so that items in a time-based WPF layout
 * get heights from a MultiBinding.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ValviRel.Views.Converters
{
    /// <summary>
    /// 一時間分の縦幅から、時間の長さの縦幅を計算する。
    /// values[0] は一時間分の縦幅、values[1] は番組の長さ（TimeSpan）。values[1] がなければ ConverterParameter の時間数。
    /// </summary>
    public class HoursToHeightConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other first value, such as DependencyProperty.UnsetValue before the binding
            // resolves, yields 0.0.
            if (values.Length > 0 && values[0] is double)
            {
                // With values {60.0, 1h30m} the result is 1.5 × 60 = 90. With {60.0} alone and
                // parameter "2" it is 120, and a null parameter converts to 0.
                var hours = values.Length == 2 && values[1] is TimeSpan
                    ? ((TimeSpan)values[1]).TotalHours
                    : System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
                return hours * (double)values[0];
            }

            return 0.0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
