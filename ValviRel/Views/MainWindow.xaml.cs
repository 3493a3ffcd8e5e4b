/*
 * Hosts plugin workspaces in a dock manager and keeps window state between runs. When the dock
 * manager loads, each imported IWorkspace gets a toolbar button, the workspaces named in the
 * EnabledViews setting are reopened, and the layout is restored from dock.xml beside the
 * executable. Each workspace is wrapped in one DocumentContent that is kept and shown again. On
 * closing, the layout is saved, the open document names go back into EnabledViews, every opened
 * workspace gets OnClose, and settings are saved.
 */
using AvalonDock;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ValviRel.Contracts.Services;
using ValviRel.Views.Converters;

namespace ValviRel.Views
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    [Export("ValviRel.MainWindowContract", typeof(Window))]
    public partial class MainWindow : Window
    {
        CompositionContainer _container;

        /// <summary>
        /// One DocumentContent per workspace, created on first open and reused, so closing and
        /// reopening a view keeps the same document.
        /// </summary>
        Dictionary<IWorkspace, DocumentContent> _workspaceContents = new Dictionary<IWorkspace, DocumentContent>();

        /// <summary>
        /// Filled by MEF; LoadPlugin composes it from the DLLs in a plugin folder.
        /// </summary>
        [ImportMany]
        List<IWorkspace> Plugins { get; set; }

        public void OnImportsSatisfied()
        {
            // Plugins
            foreach (var plugin in Plugins)
            {
                var button = new Button() { Content = plugin.Title };
                button.Click += (s, e) =>  addWorkspace(plugin);

                toolBar.Items.Add(button);
            }
            // Default Views
            if (!String.IsNullOrEmpty(Properties.Settings.Default.EnabledViews))
            {
                foreach (var documentName in Properties.Settings.Default.EnabledViews.Split(','))
                {
                    // Matches the saved name against the type's full name with dots replaced by
                    // underscores, the same form addWorkspace gives DocumentContent.Name; for
                    // example, "A.B.View" becomes "A_B_View". Names with no matching plugin are
                    // skipped.
                    var view = Plugins.Where(p => p.GetType().FullName.Replace(".", "_") == documentName).FirstOrDefault();
                    if (view != null) addWorkspace(view);
                }
            }
        }

        private void addWorkspace(IWorkspace workspace)
        {
            if (!_workspaceContents.ContainsKey(workspace))
            {
                var view = workspace.View;
                var docContent = new DocumentContent { Content = view, Title = workspace.Title, Name = workspace.GetType().FullName.Replace(".", "_") };
                _workspaceContents[workspace] = docContent;
                // Double-clicking the document asks the workspace to update.
                docContent.MouseDoubleClick += (s, e) => workspace.Update();
            }
            // Showing the document and then setting ActiveContent brings an already open workspace
            // to the front instead of adding it twice.
            _workspaceContents[workspace].Show(dockManager);
            dockManager.ActiveContent = _workspaceContents[workspace];
        }

        private void LoadPlugin()
        {
            using (var catalog = new DirectoryCatalog(@"E:\Visual Studio 2010\Projects\ValviRel\BuiltInPlugins\bin\Debug", "*.dll"))
            using (var container = new CompositionContainer(catalog))
            {
                // The catalog and container are disposed after this one composition, and the
                // imported plugin list stays on the window.
                container.SatisfyImportsOnce(this);
            }
        }

        public MainWindow()
        {
            InitializeComponent();
            this.dockManager.Loaded += dockManager_Loaded;
            this.Closing += MainWindow_Closing;
            this.Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The two-way binding writes window state changes into the settings and restores them
            // on load.
            var binding = new Binding("WindowState") { Mode = BindingMode.TwoWay, Source = Properties.Settings.Default };
            this.SetBinding(WindowStateProperty, binding);

            // Toasts are shown inside this window's grid.
            Toast.TargetPanel = grid;
        }

        private void dockManager_Loaded(object sender, RoutedEventArgs e)
        {
            // Workspaces are opened before the saved layout is applied.
            OnImportsSatisfied();

            var dockXmlPath = new FileInfo(Assembly.GetEntryAssembly().Location).Directory.FullName + System.IO.Path.DirectorySeparatorChar + "dock.xml";
            if (File.Exists(dockXmlPath))
            {
                try
                {
                    dockManager.RestoreLayout(dockXmlPath);
                }
                catch (Exception ex)
                {
                    // A layout that fails to restore is only logged, and the workspaces stay as
                    // opened above.
                    Console.WriteLine(ex.Message);
                }
            }
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            App.Instance.ClosePreferenceWindow();

            var dockXmlPath = new FileInfo(Assembly.GetEntryAssembly().Location).Directory.FullName + System.IO.Path.DirectorySeparatorChar + "dock.xml";
            try
            {
                dockManager.SaveLayout(dockXmlPath);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            // Only documents with a name are recorded, and addWorkspace gives every workspace
            // document one.
            Properties.Settings.Default.EnabledViews = String.Join(",", this.dockManager.Documents.Where(d => !String.IsNullOrEmpty(d.Name)).Select(d => d.Name));
            foreach (var workspace in _workspaceContents.Keys)
            {
                workspace.OnClose();
            }
            // Saved last, after OnClose, so any setting a workspace writes while closing is
            // included along with EnabledViews and window state.
            Properties.Settings.Default.Save();
        }

        private void TabItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            (sender as TabItem).IsSelected = true;
        }

        private void 設定ボタンクリック(object sender, RoutedEventArgs e)
        {
            // Opens the preferences window; MainWindow_Closing closes it again.
            App.Instance.OpenPreferencesWindow();
        }
    }
}
