/*
 * Supplies a web programme-guide workspace. The first read of View creates a WebBrowser pointed at
 * ProgramsUrl and hooks its navigation event. Each navigation to any address other than that start
 * page asks the imported scheduler to update. Update reloads the page, so View must be read before
 * Update, because the browser is created only there.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using ValviRel.Contracts.Services;

namespace ValviRel.Views
{
    [Export(typeof(IWorkspace))]
    public class ProgramsBrowserView : IWorkspace
    {
        private WebBrowser _programsWebBrowser = null;

        [Import(typeof(ISchedulerService))]
        public ISchedulerService Scheduler
        { get; set; }

        public ProgramsBrowserView() 
        {
        }

        public FrameworkElement View 
        {
            get 
            {
                // Created once on first access; later reads return the same browser and handler.
                if (_programsWebBrowser == null)
                {
                    _programsWebBrowser = new WebBrowser();
                    _programsWebBrowser.Source = new Uri(Properties.Settings.Default.ProgramsUrl);
                    _programsWebBrowser.Navigated += (s, e) =>
                    {
                        // Uri's != compares addresses, so coming back to the start page does not
                        // start an update.
                        if (e.Uri != new Uri(Properties.Settings.Default.ProgramsUrl))
                        Scheduler.UpdateAsync(null);
                    };
                }
                return _programsWebBrowser; 
            }
        }

        public string Title
        {
            get { return "Web番組表"; }
        }

        public void OnClose() 
        {

        }

        public void Update()
        {
            _programsWebBrowser.Refresh();
        }

        public bool HasView { get { return true; } }

        public FrameworkElement PreferencesElement { get { return null; } }
    }
}
