/*
 * Exports an IProgramGuideService to MEF that adds no members beyond ViewModelBase.
 */
using System.ComponentModel.Composition;
using ValviRel.Contracts.Models;
using ValviRel.Contracts.Services;

namespace ValviRel.ViewModels
{
    [Export(typeof(IProgramGuideService))]
    public class ProgramGuideService : ViewModelBase, IProgramGuideService
    {
    }
}
