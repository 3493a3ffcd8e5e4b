/*
 * Turns a program's start time into its vertical offset in the guide by multiplying hours since
 * midnight by a per-hour length, with the early hours placed after the evening before.
 */
using System;
using System.Windows.Data;
using System.Resources;
using System.Windows;
using ValviRel.Contracts.Models;
using ValviRel.ViewModels;
using ValviRel.Parser;
using ValviRel.Properties;

namespace ValviRel.Views.Converters
{
    /// <summary>
    /// 時刻から、上からのマージンを計算する
    /// </summary>
    public class TimeToTopConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Expects exactly a double per-hour length followed by a Program; any other input
            // yields 0.
            if (values.Length == 2 && values[0] is double && values[1] is Program)
            {
                var program = (Program)values[1];
                var start = program.StartTime;

                // Unless IsFormer is set, starts before 4:00 count past 24: at 2:30 with 60 per
                // hour, 26.5 × 60 gives 1590.
                if (!program.IsFormer && start.Hour < 4) {
                    var timeOfDay = start - start.Date;
                    return timeOfDay.Add(new TimeSpan(24, 0, 0)).TotalHours * (double)values[0];
                }

                return (start - start.Date).TotalHours * (double)values[0];
            }

            return 0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException("Not implemented");
        }
    }
}
