/*
 * Formats dates for one-way display bindings: one converter shows a timestamp, and the other turns
 * a day offset into a short date label. Both return an empty string for a value of the wrong type.
 */
using System;
using System.Windows.Data;

namespace ValviRel.Views.Converters
{
    class DateConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is DateTime)
            {
                var datetime = (DateTime)value;
                var datepart = "";
                // Dates in the current year show only month and day; dates in other years use the
                // long date format.
                if (datetime.Year == DateTime.Now.Year)
                {
                    datepart = String.Format("{0}月{1}日", datetime.Month, datetime.Day);
                }
                else
                {
                    datepart = datetime.ToLongDateString();
                }

                // The time is padded to five characters, so "9:05" lines up with "12:30".
                return datepart + " " + datetime.ToShortTimeString().PadLeft(5, ' ');
            }

            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    class DayConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int)
            {
                DateTime datetime = DateTime.Now.Date;
                datetime = datetime.AddDays((int)value);
                // Before 04:00 the day still counts as the previous one, so an offset of 0 at
                // 02:00 shows yesterday's date and an offset of 1 shows today's.
                if (DateTime.Now.Hour < 4)
                {
                    datetime = datetime.AddDays(-1);
                }
                var result = datetime.ToString("M/d(ddd)");
                return result;
            }

            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
