/*
 * Builds a program guide for one day offset and one broadcasting group. The channel list is first
 * laid out from names stored in channels.xml. A background parser then fills in programs batch by
 * batch and merges each batch into those placeholders by name. Changing the group or the day
 * rebuilds everything through Update, while UpdateAsync re-parses the day in one pass and
 * reconciles the result with the channels already shown. Both paths record their BackgroundWorker
 * in _worker, so only the most recently started one may change Channels. When a parse of today
 * completes, the channel names found are written back to channels.xml.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using ValviRel.Contracts.Models;
using ValviRel.Contracts.Services;
using ValviRel.Helper;
using ValviRel.Parser;
using ValviRel.Parsers;

namespace ValviRel.ViewModels
{
    public class ProgramGuide : ViewModelBase, IProgramGuide
    {
        private Dispatcher _handlerDispatcher;
        private int _selectedDay;
        private Broadcasting _broadcasting;
        /// <summary>
        /// The latest parse. An earlier one, for another day or group, no longer reports.
        /// </summary>
        private BackgroundWorker _worker;

        public void SetBS() { SetBroadcasting(Broadcasting.BS); }
        public void SetCS() { SetBroadcasting(Broadcasting.CS); }
        public void SetAll() { SetBroadcasting(Broadcasting.All); }
        public void SetChijouha() { SetBroadcasting(Broadcasting.なし); }
        /// <summary>
        /// This always rebuilds, even when the group is unchanged, because there is no equality
        /// check here as there is in SelectedDay.
        /// </summary>
        public void SetBroadcasting(Broadcasting broadcasting)
        {
            _broadcasting = broadcasting;
            Update();
        }
        #region SelectedDay Property

        public int SelectedDay
        {
            get { return _selectedDay; }
            set
            {
                // Only a real change rebuilds. Update runs before the notification, so listeners
                // already see Channels replaced with placeholders for the new day.
                if (_selectedDay != value) {
                    _selectedDay = value;
                    Update();
                    RaisePropertyChanged("SelectedDay");
                }
            }
        }

        #endregion

        #region Days Property
        public ObservableCollection<int> Days
        {
            get;
            private set;
        }
        #endregion

        #region Channels property
        /// <summary>
        /// Maps a channel name to the instance held in Channels, so that parsed batches can be
        /// merged into existing placeholders. Update replaces the whole dictionary on each rebuild.
        /// </summary>
        private Dictionary<string, Channel> _nameChannels = new Dictionary<string, Channel>();
        #endregion

        public ProgramGuide(int day, Broadcasting broadcasting = Broadcasting.All)
        {
            if (Application.Current != null)
                _handlerDispatcher = Application.Current.Dispatcher;
            // Date is fixed here from the starting offset. For example, day 1 at any hour today
            // gives tomorrow at midnight.
            Date = DateTime.Now.Date.AddDays(day);

            Days = new ObservableCollection<int>();
            // 一週間分のデータを確保しておく。
            for (int i = 0; i < 8; i++)
                Days.Add(i);

            _selectedDay = day;
            _broadcasting = broadcasting;
            Update();
            // Any AddRecTaskSucceeded from the scheduler triggers a one-pass re-parse of the
            // current day and group.
            new ViewModelLocator().Scheduler.AddRecTaskSucceeded += recTask => { UpdateAsync(); };

        }

        ~ProgramGuide()
        {
        }

        private void Update()
        {
            _nameChannels = new Dictionary<string, Channel>();
            var channels = new ObservableCollection<IChannel>();
            int order = 0;
            // Placeholders come first: names from the stored lists for the selected group, in the
            // order terrestrial, BS, CS, each numbered by its position. For example, stored lists
            // [A, B] and [C] under All give A=0, B=1, C=2.
            var sortedChannelNames = new List<string>();
            if (_broadcasting == Broadcasting.All || _broadcasting == Broadcasting.なし) {
                var chijouhaNames = (string[])RactDB.Open("channels.xml").GetObject("地上波チャンネル", new string[0]);
                sortedChannelNames.AddRange(chijouhaNames);
            }
            if (_broadcasting == Broadcasting.All || _broadcasting == Broadcasting.BS) {
                var bsNames = (string[])RactDB.Open("channels.xml").GetObject("BSチャンネル", new string[0]);
                sortedChannelNames.AddRange(bsNames);
            }
            if (_broadcasting == Broadcasting.All || _broadcasting == Broadcasting.CS) {
                var csNames = (string[])RactDB.Open("channels.xml").GetObject("CSチャンネル", new string[0]);
                sortedChannelNames.AddRange(csNames);
            }

            // A name repeated across the lists yields two Channel objects, but only the last one
            // stays in _nameChannels, so later batches merge into that one.
            foreach (var name in sortedChannelNames) {
                var channel = new Channel(name);
                channel.Order = order++;
                channels.Add(channel);
                _nameChannels[name] = channel;
            }

            // Channels is a plain auto-property, so the replacement must be announced explicitly
            // for bindings to pick it up.
            Channels = channels;
            RaisePropertyChanged("Channels");

            var worker = new BackgroundWorker();
            _worker = worker;
            worker.WorkerReportsProgress = true;
            // Runs on a worker thread. Each ParseNext result is handed over through
            // ReportProgress, so merging happens on the thread that started the worker rather than
            // here.
            worker.DoWork += (sender, e) =>
            {
                var parser = new ProgramGuideParser(_selectedDay, _broadcasting);
                while (!parser.EndOfParse) {
                    var parsedChannels = parser.ParseNext();
                    worker.ReportProgress(0, parsedChannels);
                }
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null)
                    Views.Toast.MakeText(e.Error.Message).Show(4000);
                if (_selectedDay == 0)
                { //日付変更しても、情報表示を変更している訳ではないので何度もする必要はない。
                    if (_broadcasting == Broadcasting.All || _broadcasting == Broadcasting.なし) {
                        // Names are written back per type in their current Channels order, so a
                        // channel a batch appended at the end keeps that position on the next
                        // start.
                        var chijouhaNames = Channels.OfType<Channel>().Where(x => x.Type == "Normal").Select(x => x.Name).ToArray();
                        // An empty list is not written, so a type with no matching channels keeps
                        // its previously stored names.
                        if (chijouhaNames.Length > 0)
                            RactDB.Open("channels.xml").PutObject("地上波チャンネル", chijouhaNames);
                    }
                    if (_broadcasting == Broadcasting.All || _broadcasting == Broadcasting.BS) {
                        var bsNames = Channels.OfType<Channel>().Where(x => x.Type == "BS").Select(x => x.Name).ToArray();
                        if (bsNames.Length > 0)
                            RactDB.Open("channels.xml").PutObject("BSチャンネル", bsNames);
                    }
                    if (_broadcasting == Broadcasting.All || _broadcasting == Broadcasting.CS) {
                        var csNames = Channels.OfType<Channel>().Where(x => x.Type == "CS").Select(x => x.Name).ToArray();
                        if (csNames.Length > 0)
                            RactDB.Open("channels.xml").PutObject("CSチャンネル", csNames);
                    }

                    // Only a SerializationException from saving is caught and shown; other
                    // exceptions propagate.
                    try {
                        RactDB.Open("channels.xml").Save();
                    } catch (SerializationException ex) {
                        Views.Toast.MakeText(ex.Message).Show(4000);
                    }
                }
            };
            worker.ProgressChanged += (sender, e) =>
            {
                // UpdateAsync also replaces _worker, so a one-pass refresh silences an incremental
                // parse still running, and the reverse.
                if (worker != _worker)
                    return;
                var newChannels = (List<Channel>)e.UserState;

                // With no collection yet, the batch itself becomes Channels and is numbered from
                // 0.
                if (Channels == null) {
                    Channels = new ObservableCollection<IChannel>(newChannels);
                    int i = 0;
                    foreach (var newChannel in newChannels) {
                        newChannel.Order = i++;
                        _nameChannels[newChannel.Name] = newChannel;
                    }

                    RaisePropertyChanged("Channels");
                } else {
                    foreach (var newChannel in newChannels) {
                        // For a known name, the placeholder object stays in place and takes the
                        // parsed Type and Id. It gets the batch's programs and rec tasks appended,
                        // and nothing already there is removed.
                        if (_nameChannels.ContainsKey(newChannel.Name)) {
                            var channel = _nameChannels[newChannel.Name];
                            channel.Type = newChannel.Type;
                            channel.Id = newChannel.Id;

                            foreach (var program in newChannel.Programs.ToArray())
                                channel.Programs.Add(program);
                            foreach (var recTask in newChannel.RecTasks.ToArray())
                                channel.RecTasks.Add(recTask);
                        } else {
                            _nameChannels.Add(newChannel.Name, newChannel);
                            // An unknown name is appended at the end with Order equal to the
                            // current count. For example, a fourth channel after A, B and C gets
                            // 3.
                            newChannel.Order = Channels.Count;
                            Channels.Add(newChannel);
                        }
                    }

                }
            };

            worker.RunWorkerAsync();
        }

        #region Date Property
        public DateTime Date
        {
            get;
            set;
        }
        #endregion

        #region Channels property
        public ObservableCollection<IChannel> Channels
        {
            get;
            set;
        }
        #endregion

        #region AllChannels property
        public ObservableCollection<IChannel> AllChannels
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Refreshes the current day in a single ParseAll pass instead of in batches. The whole
        /// list goes to SetsHelper.TakeDifference together with Channels, with a callback that
        /// calls Reload on the old Channel with its new counterpart.
        /// </summary>
        public void UpdateAsync()
        {
            var worker = new BackgroundWorker();
            _worker = worker;
            worker.WorkerReportsProgress = true;
            worker.DoWork += (sender, e) =>
            {
                var parser = new ProgramGuideParser(_selectedDay, _broadcasting);
                var parsedChannels = parser.ParseAll();
                worker.ReportProgress(0, parsedChannels);
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                // Errors only produce a toast; unlike Update, nothing is written back to
                // channels.xml.
                if (e.Error != null)
                    Views.Toast.MakeText(e.Error.Message).Show(4000);
                return;
            };
            worker.ProgressChanged += (sender, e) =>
            {
                if (worker != _worker)
                    return;
                var newChannels = (List<Channel>)e.UserState;
                SetsHelper.TakeDifference<IChannel>(Channels, newChannels, (oldChannel, newChannel) =>
                {
                    ((Channel)oldChannel).Reload((Channel)newChannel);
                });
            };
            worker.RunWorkerAsync();
        }

        private void Reload()
        {
        }

    }
}
