/*
 * Shows the library workspace: a data grid of video files whose column layout is restored from
 * settings on first load and saved on close. Context-menu and keyboard commands play or delete the
 * selected files through the Library of a new ViewModelLocator, while a double-click goes through
 * the imported Library service. After a confirmed delete, _deleted lets the next selection change
 * make the first selected cell the current cell. The view also has helpers that find row and cell
 * containers in the visual tree.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Linq;
using System.ComponentModel.Composition;
using ValviRel.Contracts.Services;
using ValviRel.Contracts.Models;
using ValviRel.DataGridExtensions;
using ValviRel.ViewModels;
using System.Windows.Media;

namespace ValviRel.Views
{
    /// <summary>
    /// Interaction logic for LibraryView.xaml
    /// </summary>
    [Export(typeof(IWorkspace))]
    public partial class LibraryView : UserControl, IWorkspace
    {
        int selectedIndex = 0;
        /// <summary>
        /// Guards the one-time setup in dataGrid_Loaded.
        /// </summary>
        bool hasLoadedOnce = false;
        object _unselectedItem = null;
        /// <summary>
        /// Set after a confirmed delete and cleared by the next SelectionChanged.
        /// </summary>
        bool _deleted = false;

        public LibraryView()
        {
            InitializeComponent();

            dataGrid.Loaded += new RoutedEventHandler(dataGrid_Loaded);
        }

        void dataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // DataGridの初期化が終わったら2回だけ呼ばれるため、
            // 一回しか処理をしない場合を条件に入れる
            if (!hasLoadedOnce)
            {
                hasLoadedOnce = true;

                DataGridStateSerializer serializer = new DataGridStateSerializer();
                // Reapplies the layout that OnClose stored under TsFileDataGridState, so both
                // sides must use the same serializer.
                serializer.Deserialize(dataGrid, Properties.Settings.Default.TsFileDataGridState);

                var commonHeaderContextMenu = (ContextMenu)FindResource("commonHeaderContextMenu");
                // A separate column-select item is generated for each menu, since a WPF MenuItem
                // can have only one parent.
                var menuItem = DataGridExtender.GenerateColumnSelectMenuItem(dataGrid, "列選択");
                commonHeaderContextMenu.Items.Add(menuItem);

                dataGridContextMenu.Items.Add(DataGridExtender.GenerateColumnSelectMenuItem(dataGrid, "列選択"));
        
                // Attached inside the guard, so repeated Loaded events do not stack up handlers.
                dataGrid.SelectionChanged += (s, args) =>
                {
                    if (!_deleted) return;

                    _deleted = false;

                    // After a delete, the first selected cell becomes the grid's current cell.
                    if (dataGrid.SelectedCells.Count > 0)
                        dataGrid.CurrentCell = dataGrid.SelectedCells[0];
                };
            }
        }

        /// <summary>
        /// Depth-first search that checks each child and then its descendants before moving on to
        /// the next child. Returns the first visual of type T, or null when there is none.
        /// </summary>
        public static T GetVisualChild<T>(System.Windows.Media.Visual parent) where T : System.Windows.Media.Visual
        {
            T child = default(T);

            int numVisuals = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                System.Windows.Media.Visual v = (System.Windows.Media.Visual)System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// A row with no cells presenter yet is scrolled into view so that one gets generated; a
        /// null row gives null.
        /// </summary>
        public DataGridCell GetCell(DataGrid grid, DataGridRow row, int column)
        {
            if (row != null)
            {
                DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(row);
                if (presenter == null)
                {
                    grid.ScrollIntoView(row, grid.Columns[column]);
                    presenter = GetVisualChild<DataGridCellsPresenter>(row);
                }

                DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);

                return cell;
            }

            return null;
        }

        /// <summary>
        /// When the row's container has not been generated, UpdateLayout forces layout before a
        /// second lookup, which can still return null.
        /// </summary>
        public DataGridRow GetRow(DataGrid grid, int index)
        {
            DataGridRow row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);

            if (row == null)
            {
                grid.UpdateLayout();

                row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);
            }

            return row;
        }

        /// <summary>
        /// Returns null when no row container exists for obj.
        /// </summary>
        public DataGridRow GetRow(DataGrid grid, object obj)
        {
            DataGridRow row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromItem(obj);

            return row;
        }

        public DataGridRow GetSelectedRow(DataGrid grid, object obj)
        {
            return (DataGridRow)grid.ItemContainerGenerator.ContainerFromItem(obj);
        }

        /// <summary>
        /// Set by MEF; the grid lists its VideoFiles.
        /// </summary>
        [Import(typeof(ILibraryService))]
        public ILibraryService Library
        {
            get
            {
                // The service is stored as the DataContext, so the XAML bindings resolve against
                // it; if DataContext is later set to something else, this property reads null.
                return DataContext as ILibraryService;
            }
            set
            {
                DataContext = value;
            }
        }

        /// <summary>
        /// Plays the double-clicked file; with AutoListPlay the files recorded after it follow.
        /// </summary>
        private void 行_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The sender is the row; items that are not a TsFile are ignored.
            var file = ((DataGridRow)sender).Item as TsFile;
            if (file != null)
            {
                ((ViewModels.Library)Library).Play(file);
            }
        }

        private void 再生MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Only a null selection is checked, so an empty selection still reaches PlayVideoFiles
            // with no files.
            if (dataGrid.SelectedItems == null) return;

            var files = dataGrid.SelectedItems.OfType<IVideoFile>();

            var locator = new ViewModelLocator();
            locator.Library.PlayVideoFiles(files, false);
        }

        private void 新規再生MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid.SelectedItems == null) return;

            var files = dataGrid.SelectedItems.OfType<IVideoFile>();

            var locator = new ViewModelLocator();
            // This handler matches 再生 except that it passes true as the second argument.
            locator.Library.PlayVideoFiles(files, true);
        }

        private void リスト再生MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            // Does nothing unless the DataContext is a MainViewModel.
            if (DataContext is MainViewModel && dataGrid.SelectedItems != null)
            {
                var files = dataGrid.SelectedItems.OfType<IVideoFile>();
                var locator = new ViewModelLocator();
                locator.Library.PlayVideoFiles(files, false);

            }
        }

        public void OnClose()
        {
            DataGridStateSerializer serializer = new DataGridStateSerializer();

            string xmlString = serializer.Serialize(dataGrid);
            
            // Stores the grid layout so that dataGrid_Loaded can restore it.
            Properties.Settings.Default.TsFileDataGridState = xmlString;
        }
        public void Update()
        {
        }

        private void 削除MenuItem_Click(object sender, RoutedEventArgs e)
        {
            deleteFiles();
        }

        private void deleteFiles()
        {
            // files is a lazy query, so Count and Select each enumerate the current selection
            // again.
            var files = dataGrid.SelectedItems.OfType<IVideoFile>();

            if (files.Count() > 0)
            {
                _unselectedItem = null;

                // Puts one name per line; two files a.ts and b.ts give a.ts\nb.ts, and the prompt
                // shows a count of 2.
                var fileNameList = String.Join("\n", files.Select(f => f.Name));

                MessageBoxResult result = MessageBox.Show(string.Format("以下のファイルを削除しますか？\n\n計{0}個:\n{1}", files.Count(), fileNameList), "削除確認", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                {
                    var locator = new ViewModelLocator();
                    // The selection is queried again here, so the delete acts on what is selected
                    // when OK is pressed.
                    locator.Library.DeleteVideoFiles(dataGrid.SelectedItems.OfType<IVideoFile>());

                    _deleted = true;
                }
            }
        }

        private void AutoWidth_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem)
            {
                MenuItem menuItem = (MenuItem)sender;

                if (menuItem.Parent is ContextMenu)
                {
                    ContextMenu ctxMenu = (ContextMenu)menuItem.Parent;
                    UIElement headerControl = ctxMenu.PlacementTarget;
                    // Applies only when the menu was opened on a column header. That column is
                    // switched to Auto sizing, and its current numeric width is passed along.
                    if (headerControl is DataGridColumnHeader)
                    {
                        ((DataGridColumnHeader)headerControl).Column.Width = new DataGridLength(((DataGridColumnHeader)headerControl).Column.Width.Value, DataGridLengthUnitType.Auto);
                    }
                }
            }
        }

        private void dataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete removes the selected files and Enter plays them; only Enter is marked
            // handled, which keeps the grid's own Enter handling from running.
            if (e.Key == Key.Delete) deleteFiles();
            else if (e.Key == Key.Enter)
            {
                if (dataGrid.SelectedItems != null)
                {
                    var files = dataGrid.SelectedItems.OfType<IVideoFile>();
                    var locator = new ViewModelLocator();
                    locator.Library.PlayVideoFiles(files, false);
                }
                e.Handled = true;
            }
             
        }
        #region IWorkspace Members
        public string IDENTIFIER
        {
            get { return "LIBRARY_VIEW"; }
        }

        public FrameworkElement View
        {
            get { return this; }
        }

        public string Title
        {
            get
            {
                return "ライブラリ";
            }
        }
        public bool HasView { get { return true; } }

        public FrameworkElement PreferencesElement { get { return null; } }

        #endregion
    }
}
