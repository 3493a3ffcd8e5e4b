/*
 * Holds one tuner's flags and the programmes it currently offers. Reload merges a freshly parsed
 * tuner into it: the playing and recording flags are copied with notifications. Programmes are
 * matched by title and channel, then reloaded in place, removed when gone, or appended when new,
 * so bound views keep their existing items.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace ValviRel.ViewModels
{
    public class Tuner : ViewModelBase
    {
        public Tuner()
        {
            CurrentPrograms = new ObservableCollection<CurrentProgram>();
        }
        public bool IsRecording { get; set; }
        public bool IsPlaying { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public CurrentProgram SelectedProgram { get; set; }
        public ObservableCollection<CurrentProgram> CurrentPrograms { get; private set; }
        public Controller Controller { get; set; }

        public void Reload(Tuner newTuner)
        {
            if (IsPlaying != newTuner.IsPlaying)
            {
                IsPlaying = newTuner.IsPlaying;
                RaisePropertyChanged("IsPlaying");
            }
            if (IsRecording != newTuner.IsRecording)
            {
                IsRecording = newTuner.IsRecording;
                RaisePropertyChanged("IsRecording");
            }
            // Starts with every new programme, and each one that matches is removed; the rest are
            // appended at the end.
            var remainedPrograms = new List<CurrentProgram>(newTuner.CurrentPrograms);
            // The loop works on a snapshot because it removes from CurrentPrograms.
            foreach (var program in CurrentPrograms.ToArray())
            {
                var isFound = false;
                foreach (var newProgram in newTuner.CurrentPrograms)
                {
                    if (newProgram.Title == program.Title && newProgram.Channel.Equals(program.Channel))
                    {
                        program.Reload(newProgram);
                        remainedPrograms.Remove(newProgram);
                        isFound = true;
                        // Stops at the first match, so if the new list repeats a title and
                        // channel, only the first copy is used and the others are appended.
                        break;
                    }
                }
                if (!isFound)
                    CurrentPrograms.Remove(program);
            }
            foreach (var newProgram in remainedPrograms)
            {
                CurrentPrograms.Add(newProgram);
            }
        }
    }
}
