/*
 * Registers the attached string property ColumnName, which the serializer reads from each column
 * as the key for saving and matching its state; it defaults to null.
 */
using System.Windows;

namespace ValviRel.DataGridExtensions
{
    public class DataGridState
    {
        public static readonly DependencyProperty ColumnNameProperty =
            DependencyProperty.RegisterAttached("ColumnName", typeof(string), typeof(DataGridState), new UIPropertyMetadata(null));

        public static string GetColumnName(DependencyObject obj)
        {
            return (string)obj.GetValue(ColumnNameProperty);
        }

        public static void SetColumnName(DependencyObject obj, string value)
        {
            obj.SetValue(ColumnNameProperty, value);
        }
    }
}
