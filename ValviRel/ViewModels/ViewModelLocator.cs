/*
 * Hands out shared view-model and service instances. MainViewModel is created on the first read of
 * Main and reused after that. The four services are marked as MEF imports, to be set when an
 * instance is composed. All backing fields are static, so every locator instance sees the same
 * objects once any instance has been composed, including one made with new elsewhere.
 */
using System.Windows;
using System.Windows.Controls;
using ValviRel.Contracts.Models;
using ValviRel.Contracts.Services;
using ValviRel.Parser;

namespace ValviRel.ViewModels
{
    public class ViewModelLocator
    {
        private static MainViewModel _main;
        
        public ViewModelLocator()
        {
        }

        public MainViewModel Main
        {
            get
            {
                if (_main == null)
                {
                    _main = new MainViewModel();
                }

                return _main;
            }
        }

        private static ILibraryService _library;
        /// <summary>
        /// Until a container satisfies this import on some instance, this getter returns null on
        /// every instance.
        /// </summary>
        [System.ComponentModel.Composition.Import(typeof(ILibraryService))]
        public ILibraryService Library
        {
            get
            {
                return _library;
            }
            // The setter is private, so only composition or this class can set it; the controller
            // and guide services below have public setters.
            private set
            {
                _library = value;
            }
        }
        private static ISchedulerService _scheduler;
        [System.ComponentModel.Composition.Import(typeof(ISchedulerService))]
        public ISchedulerService Scheduler
        {
            get
            {
                return _scheduler;
            }
            private set
            {
                _scheduler = value;
            }
        }
        private static IControllerService _controllerService;
        [System.ComponentModel.Composition.Import(typeof(IControllerService))]
        public IControllerService ControllerService
        {
            get
            {
                return _controllerService;
            }
            set
            {
                _controllerService = value;
            }
        }

        private static IProgramGuideService _programGuideService;
        [System.ComponentModel.Composition.Import(typeof(IProgramGuideService))]
        public IProgramGuideService ProgramGuideService
        {
            get
            {
                return _programGuideService;
            }
            set
            {
                _programGuideService = value;
            }
        }
        
    }
}
