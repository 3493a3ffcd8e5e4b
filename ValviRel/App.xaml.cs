/*
 * Starts the application by putting MEF parts from the executing assembly into a container, and
 * then shows the main window that this composition injects. Composition registers a
 * ViewModelLocator, the App itself and the container, so App's imported MainWindow is filled
 * before OnStartup calls Show. A composition error shows a message box and shuts the application
 * down. The preferences window is created once and is hidden on close, which also saves settings.
 * Only ClosePreferenceWindow actually closes it.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using ValviRel.Properties;
using ValviRel.ViewModels;
using ValviRel.Views;
using System.Windows.Threading;

namespace ValviRel {
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application {
        /// <summary>
        /// Created on the first OpenPreferencesWindow call and then reused, because the Closing
        /// handler hides it instead of letting it close.
        /// </summary>
        private PreferencesWindow _preferencesWindow;
        /// <summary>
        /// Stays false until ClosePreferenceWindow runs, and while false the Closing handler
        /// cancels every close.
        /// </summary>
        private bool _shouldClose;

        private CompositionContainer _container;
        /// <summary>
        /// Assigned in the constructor, so other code can reach the running App through this static
        /// property.
        /// </summary>
        public static App Instance { get; private set; }

        public App()
        {
            Instance = this;
            
            // appで未処理例外
            DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
        }

        /// <summary>
        /// Filled by MEF from the export named "ValviRel.MainWindowContract" when this object is
        /// composed, which must happen before OnStartup calls Show.
        /// </summary>
        [Import("ValviRel.MainWindowContract")]
        public new Window MainWindow
        {
            get { return base.MainWindow; }
            set { base.MainWindow = value; }
        }

        /// <summary>
        /// Only OutOfMemoryException is marked handled, so the dispatcher keeps running after it.
        /// Every other exception stays unhandled.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            //OutOfMemoryExceptionをハンドル
            if (e.Exception is System.OutOfMemoryException)
            {
                e.Handled = true;
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            // Compose assigns the container before composing, so it is null here only if the
            // application exits before OnStartup reaches Compose.
            if (_container != null)
                _container.Dispose();
        }

        private bool Compose()
        {
            var catalog = new AggregateCatalog();
            catalog.Catalogs.Add(new AssemblyCatalog(System.Reflection.Assembly.GetExecutingAssembly()));

            _container = new CompositionContainer(catalog);
            var batch = new CompositionBatch();

            //登録
            batch.AddPart(new ViewModelLocator());
            // Adding the App as a part lets the container fill its [Import] MainWindow property.
            batch.AddPart(this);
            // Exports the container itself so that composed parts can import it.
            batch.AddExportedValue(_container);
            try
            {
                _container.Compose(batch);
            }
            catch (CompositionException compositionException)
            {
                MessageBox.Show(compositionException.ToString());
                // A failed composition returns false, so OnStartup shuts down instead of showing
                // MainWindow.
                Shutdown(1);
                return false;
            }

            return true;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // MainWindow only has a value after Compose succeeds, so Show must come after it.
            if (Compose())
            {
                MainWindow.Show();
            }
            else
            {
                Shutdown();
            }


        }

        public void OpenPreferencesWindow()
        {
            if (_preferencesWindow == null)
            {
                _preferencesWindow = new PreferencesWindow();
                _preferencesWindow.Owner = MainWindow;
                _preferencesWindow.ResizeMode = ResizeMode.NoResize;
                _preferencesWindow.ShowInTaskbar = false;
                // While _shouldClose is false, closing cancels, saves settings and hides the
                // window, so the same instance is shown again next time.
                _preferencesWindow.Closing += (s, e) =>
                {
                    if (_shouldClose)
                        return;

                    e.Cancel = true;
                    Settings.Default.Save();
                    _preferencesWindow.Hide();
                };
            }
            _preferencesWindow.Show();
        }

        public void ClosePreferenceWindow()
        {
            if (_preferencesWindow != null)
            {
                // The flag is set before Close so the Closing handler lets this close go through.
                _shouldClose = true;
                _preferencesWindow.Close();
            }
        }

    }
}
