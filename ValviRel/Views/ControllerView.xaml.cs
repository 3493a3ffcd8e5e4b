/*
 * Shows the controller service's data as a workspace in a grid. MEF injects the service, which the
 * view stores as its DataContext, and the refresh menu item and Update both pass the call on to
 * that service. On the grid's first Loaded event the view keeps the grid, adds a column-choice
 * menu item and restores the saved column layout. OnClose serializes that same grid's layout into
 * settings.
 */
using System.Windows;
using System.Windows.Controls;
using ValviRel.Contracts.Services;
using System.ComponentModel.Composition;
using ValviRel.DataGridExtensions;
using ValviRel.Properties;
using ValviRel.Helper;

namespace ValviRel.Views
{
    /// <summary>
    /// ControllerView.xaml の相互作用ロジック
    /// </summary>
    [Export(typeof(IWorkspace))]
    public partial class ControllerView : UserControl, IWorkspace
    {
        /// <summary>
        /// Stays null until the grid first loads, so OnClose saves nothing if the grid never
        /// appeared.
        /// </summary>
        private DataGrid _dataGrid;
        /// <summary>
        /// Column layout is read from settings on the first load and written back on close.
        /// </summary>
        public ControllerView()
        {
            InitializeComponent();
        }
        public void OnClose()
        {
            // OnClose stores the state in settings but does not call Save.
            if (_dataGrid != null)
            {
                var serializer = new DataGridStateSerializer();
                var state = serializer.Serialize(_dataGrid);
                Settings.Default.ControllerDataGridState = state;
            }
        }

        /// <summary>
        /// Set by MEF and kept as DataContext, so the grid shows its Tuners.
        /// </summary>
        [Import(typeof(IControllerService))]
        public IControllerService Controller
        {
            get
            {
                // Yields null if DataContext was set to anything other than an IControllerService.
                return DataContext as IControllerService;
            }
            set
            {
                DataContext = value;
            }
        }

        public void Update()
        {
            // Needs an IControllerService as DataContext.
            Controller.Update();
        }

        private void 更新MenuItem_Click(object sender, RoutedEventArgs e)
        {
            Update();
        }
        private bool hasLoadedOnce = false;
        /// <summary>
        /// Loaded can fire again each time the view re-enters the visual tree, and the flag stops
        /// the menu item being added twice and the stored layout overwriting the current one.
        /// </summary>
        private void dataGrid_Loaded_1(object sender, RoutedEventArgs e)
        {
            // カラム選択
            if (!hasLoadedOnce)
            {
                hasLoadedOnce = true;
                _dataGrid = (DataGrid)sender;
                // The grid's ContextMenu must already exist, or this line throws.
                _dataGrid.ContextMenu.Items.Add(DataGridExtender.GenerateColumnSelectMenuItem(_dataGrid, "列選択"));

                var serializer = new DataGridStateSerializer();
                serializer.Deserialize(_dataGrid, Settings.Default.ControllerDataGridState);
                
            }
        }

        #region IWorkspace メンバ

        public string IDENTIFIER
        {
            get { return "CONTROLLER_SERVICE"; }
        }

        public FrameworkElement View
        {
            get { return this; }
        }

        public string Title
        {
            get { return "コントローラー"; }
        }

        public bool HasView
        {
            get { return true; }
        }

        public FrameworkElement PreferencesElement {
            // This workspace offers no preferences panel.
            get { return null;  }
        }
        #endregion
    }
}
