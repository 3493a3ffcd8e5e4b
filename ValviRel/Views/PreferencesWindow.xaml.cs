using System.Windows;
using System.Linq;
using System.Windows.Media;
using System.Reflection;
using System.Windows.Controls;
using ValviRel.Properties;
using ValviRel.ViewModels;

namespace ValviRel.Views
{
    /// <summary>
    /// PreferencesWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class PreferencesWindow : Window
    {
        
        public PreferencesWindow()
        {
            this.InitializeComponent();
            // Each combo box lists the names of the predefined Brushes properties.
            var itemSource = typeof(Brushes).GetProperties().Select(b => b.Name).ToArray();

            libraryRowColorComboBox.ItemsSource = itemSource;
            libraryAlternatingRowColorComboBox.ItemsSource = itemSource;
            recTaskListRowColorComboBox.ItemsSource = itemSource;
            recTaskListAlternatingRowColorComboBox.ItemsSource = itemSource;

            // The library's own folder list: each change makes it watch and scan again.
            targetFoldersDataGrid.ItemsSource = new ViewModelLocator().Library.TargetFolders;

            chooseColor(libraryRowColorComboBox, "LibraryGridRowColor1");
            chooseColor(libraryAlternatingRowColorComboBox, "LibraryGridRowColor2");
            chooseColor(recTaskListRowColorComboBox, "RecTaskListGridRowColor1");
            chooseColor(recTaskListAlternatingRowColorComboBox, "RecTaskListGridRowColor2");
        }

        /// <summary>
        /// The chosen colour name becomes the brush of the named setting, which the grids bind to.
        /// </summary>
        private static void chooseColor(ComboBox comboBox, string settingName)
        {
            comboBox.SelectionChanged += (s, e) =>
            {
                Settings.Default[settingName] = (SolidColorBrush)new BrushConverter().ConvertFromString((string)comboBox.SelectedItem);
            };
        }
    }
}
