/*
 * One-way WPF converter that shows a TimeSpan as hours, minutes and seconds with unit suffixes,
 * leaving out zero parts. For example, 1:05:00 gives 1時間5分, while a zero span or a non-TimeSpan
 * value gives an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ValviRel.Views.Converters
{
    class TimeSpanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is TimeSpan)
            {
                var time = (TimeSpan)value;
                string retVal = "";
                // Days are not shown, so 25 hours renders as 1時間.
                if (time.Hours != 0) retVal += time.Hours.ToString("0") + "時間";
                if (time.Minutes != 0) retVal += time.Minutes.ToString("0") + "分";
                if (time.Seconds != 0) retVal += time.Seconds.ToString("0") + "秒";

                return retVal;
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
