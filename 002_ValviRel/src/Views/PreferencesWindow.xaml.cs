using System.Windows;
using System.Linq;
using System.Windows.Media;
using System.Reflection;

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

            colorListComboBox.ItemsSource = itemSource;
            colorListComboBox2.ItemsSource = itemSource;
            colorListComboBox3.ItemsSource = itemSource;
            colorListComboBox4.ItemsSource = itemSource;
        }
    }
}
