/*
 * Extension methods that let a DataGrid save and restore its column state as a string, through a
 * new DataGridStateSerializer per call, and build a menu whose checkable items show or hide each
 * column.
 */
using System.Windows.Controls;

namespace ValviRel.DataGridExtensions
{
    public static class DataGridExtender
    {
        public static string Serialize(this DataGrid dataGrid)
        {
            return new DataGridStateSerializer().Serialize(dataGrid);
        }

        public static void Deserialize(this DataGrid dataGrid, string data)
        {
            new DataGridStateSerializer().Deserialize(dataGrid, data);
        }

        public static MenuItem GenerateColumnSelectMenuItem(this DataGrid dataGrid, string title = "列選択")
        {
            var columnMenuItem = new MenuItem { Header = title };
            foreach (var column in dataGrid.Columns)
            {
                var columnName = column.Header.ToString();
                var columnItem = new MenuItem { IsCheckable = true, Header = columnName };
                // Each iteration's column is held in its own variable, so every handler acts on
                // its own column.
                var targetColumn = column;
                columnItem.Checked += (s, args) => targetColumn.Visibility = System.Windows.Visibility.Visible;
                columnItem.Unchecked += (s, args) => targetColumn.Visibility = System.Windows.Visibility.Collapsed;
                // Sync the check marks with the columns' current Visibility whenever the menu
                // opens, so changes made elsewhere, such as by Deserialize, show up.
                columnMenuItem.SubmenuOpened += (s, args) => columnItem.IsChecked = targetColumn.Visibility == System.Windows.Visibility.Visible;

                columnMenuItem.Items.Add(columnItem);
            }
            return columnMenuItem;
        }
    }
}
