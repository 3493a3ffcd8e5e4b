/*
 * Derives from ViewModelBase but adds no members, and its constructor does nothing.
 */
using System.Timers;

using ValviRel.Contracts;
using ValviRel.Contracts.Models;
using ValviRel.Contracts.Services;
using ValviRel.Helper;
using ValviRel.Properties;
using ValviRel.Parser;

using System.ComponentModel.Composition;

namespace ValviRel.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        public MainViewModel()
        {
        }
    }
}
