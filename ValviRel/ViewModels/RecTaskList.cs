/*
 * Keeps a read-only observable list of recording tasks in step with the list fetched from the
 * configured programs URL plus "list". Each fetch runs on a thread-pool task, parses the stream,
 * and marshals every add, reload and removal onto the UI dispatcher. It then arms a one-shot timer
 * for the next start or end time so the list is fetched again when a recording changes state.
 * AddRecTask and RemoveRecTask call the web client and then refetch with shouldNotify set, so
 * tasks that appear or vanish in that fetch raise AddRecTaskSucceeded.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel.Composition;
using ValviRel.Contracts.Models;
using ValviRel.Contracts.Services;
using ValviRel.Parsers;
using ValviRel.Parser;

namespace ValviRel.ViewModels
{
    [Export(typeof(ISchedulerService))]
    public class RecTaskList : ISchedulerService
    {
        public ReadOnlyObservableCollection<IRecTask> RecTasks { get; private set; }
        private ObservableCollection<IRecTask> _recTasks;
        /// <summary>
        /// Indexes the stored task by Id, so a parsed task with the same Id updates or removes the
        /// instance already in the collection.
        /// </summary>
        private Dictionary<string, RecTask> _recTaskMap;
        private Timer _timer;
        private Dispatcher _handlerDispatcher;
        private bool shouldNotify = false;

        public RecTaskList()
        {
            _recTasks = new ObservableCollection<IRecTask>();
            RecTasks = new ReadOnlyObservableCollection<IRecTask>(_recTasks);
            _recTaskMap = new Dictionary<string, RecTask>();
            if (Application.Current != null)
                _handlerDispatcher = Application.Current.Dispatcher;
            _timer = new Timer();
            // One-shot: every fetch arms the timer again, with the interval computed in Update or
            // set to an hour after a failure.
            _timer.AutoReset = false;
            _timer.Elapsed += (s, e) => {
                _handlerDispatcher.Invoke((Action)(() =>
                {
                    UpdateAsync();
                }), null);
            };
            UpdateAsync();
        }

        public void Update(Stream stream)
        {
            // Membership uses RecTask's own equality. Stored tasks absent from the new set are
            // removed, and every parsed task is then added or reloaded.
            var newTasks = new HashSet<RecTask>(new RecTaskListParser().Parse(stream));
            foreach (var recTask in RecTasks.ToArray()) {
                if (!newTasks.Contains(recTask))
                    removeRecTask(recTask);
            }
            foreach (var recTask in newTasks)
                addRecTask(recTask);

            {
                // The next refresh is the earliest future start or end within the coming hour,
                // plus two seconds. For example, at 20:00 with one task running 20:30–21:00 it is
                // 20:30:02, an interval of 1,802,000 ms; with nothing in that hour it is 21:00:02.
                var nextScheduledTime = DateTime.Now.AddHours(1.0);
                foreach (var recTask in RecTasks) {
                    if (recTask.Program.StartTime > DateTime.Now && recTask.Program.StartTime < nextScheduledTime)
                        nextScheduledTime = recTask.Program.StartTime;
                    if (recTask.Program.EndTime > DateTime.Now && recTask.Program.EndTime < nextScheduledTime)
                        nextScheduledTime = recTask.Program.EndTime;
                }
                nextScheduledTime = nextScheduledTime.AddSeconds(2);
                _timer.Interval = (nextScheduledTime - DateTime.Now).TotalMilliseconds;
                _timer.Start();
            }
        }

        private void removeRecTask(IRecTask recTask)
        {
            _handlerDispatcher.Invoke((Action)(() =>
            {
                // Removal raises the same AddRecTaskSucceeded event as an addition, before the
                // stored instance is looked up by Id and dropped.
                if (shouldNotify && AddRecTaskSucceeded != null) {
                    AddRecTaskSucceeded(recTask);
                    Console.WriteLine("notify");
                }
                _recTasks.Remove(_recTaskMap[recTask.Id]);
                _recTaskMap.Remove(recTask.Id);
            }), null);
        }

        private void addRecTask(RecTask recTask)
        {
            // Without a dispatcher, as when no WPF Application exists, parsed tasks are not added.
            if (_handlerDispatcher != null) {
                _handlerDispatcher.Invoke((Action)(() =>
                {
                    // An existing Id reloads the stored instance and raises no event; only new Ids
                    // notify and are inserted.
                    if (_recTaskMap.ContainsKey(recTask.Id))
                        _recTaskMap[recTask.Id].Reload(recTask);
                    else {
                        if (shouldNotify && AddRecTaskSucceeded != null) {
                            AddRecTaskSucceeded(recTask);
                            Console.WriteLine("notify");
                        }
                        _recTaskMap[recTask.Id] = recTask;
                        _recTasks.Add(recTask);
                    }
                }), null);
            }
        }

        /// <summary>
        /// Fetches the list off the UI thread; an error shows a toast and the next check is an hour
        /// away, and finished runs whether or not the fetch succeeded.
        /// </summary>
        public void UpdateAsync(Action finished = null)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try {
                    var url = Properties.Settings.Default.TvRockProgramsUrl + "list";
                    using (var wc = new System.Net.WebClient())
                    using (var stream = wc.OpenRead(url))
                        Update(stream);
                }
                catch (Exception ex) {
                    Views.Toast.MakeText(ex.Message).Show(4000);
                    _timer.Interval = TimeSpan.FromHours(1.0).TotalMilliseconds;
                    _timer.Start();
                }
            }).ContinueWith(task =>
            {
                if (finished != null)
                    finished();
            });
        }

        public void PlayOrSchedule(IProgram program)
        {
            // Start is inclusive and end exclusive, so a program ending exactly now is scheduled
            // rather than played.
            if (program.StartTime <= DateTime.Now && DateTime.Now < program.EndTime) {
                new ViewModelLocator().ControllerService.PlayChannel(program.Channel.Name);
            } else
                AddRecTask(program);
        }

        public void AddRecTask(IProgram program)
        {
            // The casts require the concrete Parser Channel and Program types, since their Ids are
            // what the client sends.
            try {
                var client = new TvRockWebClient();
                client.AddRecTask(((ValviRel.Parser.Channel)program.Channel).Id, ((Program)program).Id);
            }
            catch (System.Net.WebException) {
                Views.Toast.MakeText("ネットワークエラー: 予約できませんでした。").Show(4000);
            }
            // The list is refetched even after a network error, and shouldNotify stays true until
            // that fetch's continuation clears it.
            shouldNotify = true;
            UpdateAsync(() =>
            {
                shouldNotify = false;
            });
        }

        public void RemoveRecTask(IRecTask recTask)
        {
            try {
                var client = new TvRockWebClient();
                client.RemoveRecTask(recTask.Id);
            } catch (System.Net.WebException) {
                Views.Toast.MakeText("ネットワークエラー: 予約できませんでした。").Show(4000);
            }
            shouldNotify = true;
            UpdateAsync(() =>
            {
                shouldNotify = false;
            });
        }

        public bool IsProgramScheduled(IProgram program)
        {
            // Matches by reference and requires exactly one task for the program; none, or two or
            // more, give false.
            return RecTasks.Where(r => r.Program == program).Count() == 1;
        }

        public void ChangeRecTask(IRecTask recTask)
        {
            throw new NotSupportedException();
        }

        public event Action<IRecTask> AddRecTaskSucceeded;
    }
}
