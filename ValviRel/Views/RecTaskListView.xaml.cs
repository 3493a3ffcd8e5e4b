/*
 * Exports a workspace to MEF that shows the scheduler's recording tasks in a data grid. The
 * imported ISchedulerService becomes the DataContext, so the grid bindings read from it. The
 * column layout is restored from settings on the first Loaded event and written back in OnClose,
 * and a column-selection menu item is added once.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValviRel.Contracts.Services;
using ValviRel.ViewModels;
using ValviRel.Contracts;

using ValviRel.Properties;
using ValviRel.Contracts.Models;



using System.Windows.Media.Animation;
using ValviRel.DataGridExtensions;

namespace ValviRel.Views
{
    /// <summary>
    /// RecTaskListView.xaml の相互作用ロジック
    /// </summary>
    [Export(typeof(IWorkspace))]
    public partial class RecTaskListView : UserControl, IWorkspace
    {
        /// <summary>
        /// Loaded can fire more than once, and this flag stops the layout restore and the menu item
        /// from being repeated, which would duplicate the menu entry.
        /// </summary>
        private bool hasLoadedOnce = false;

        public RecTaskListView()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(RecTaskListView_Loaded);
            dataGrid.Loaded += new RoutedEventHandler(dataGrid_Loaded);
        }

        void RecTaskListView_Loaded(object sender, RoutedEventArgs e)
        {
            if (!hasLoadedOnce)
            {
                this.hasLoadedOnce = true;
                var serializer = new DataGridStateSerializer();
                serializer.Deserialize(this.dataGrid, Settings.Default.RecTaskListGridState);
                dataGridContextMenu.Items.Add(DataGridExtender.GenerateColumnSelectMenuItem(this.dataGrid, "列選択"));
            }

        }


        [Import(typeof(ISchedulerService))]
        public ISchedulerService Scheduler
        {
            get
            {
                // Returns null if the DataContext has been set to something that is not an
                // ISchedulerService.
                return DataContext as ISchedulerService;
            }
            set
            {
                this.DataContext = value;
            }
        }


        void dataGrid_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public void Update()
        {
            // Calls UpdateAsync with a null argument and does not wait for it to finish.
            this.Scheduler.UpdateAsync(null);
        }


        private void 行_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
        #region IWorkspace メンバ

        public void OnClose()
        {
            var serializer = new DataGridStateSerializer();
            var state = serializer.Serialize(this.dataGrid);
            // This only assigns the setting; it reaches disk when Settings.Default.Save runs, as
            // it does when the preferences window hides.
            Settings.Default.RecTaskListGridState = state;
        }

        public FrameworkElement View
        {
            get { return this; }
        }

        public string Title
        {
            get { return "予約リスト"; }
        }

        public bool HasView
        {
            get { return true; }
        }

        public FrameworkElement PreferencesElement
        {
            // Null means this workspace offers no preferences UI.
            get { return null;}
        }

        #endregion
    }
}
