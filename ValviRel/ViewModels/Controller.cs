/*
 * Keeps an observable list of tuners in step with what ControllerParser reports, and tunes a free
 * tuner to a requested channel through HTTP requests to TvRockProgramsUrl. Update parses again and
 * merges by tuner Id, so the existing Tuner objects are reloaded in place instead of being
 * replaced. The constructor calls Update, so creating a Controller already runs one parse.
 * PlayChannel refreshes first, then sends the device selection, a start request when the tuner is
 * idle, and the channel change, in that order.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using ValviRel.Contracts.Services;
using ValviRel.Contracts.Models;

namespace ValviRel.ViewModels
{
    [Export(typeof(IControllerService))]
    public class Controller : IControllerService
    {
        public Controller()
        {
            Tuners = new ObservableCollection<Tuner>();
            Update();
        }

        public ObservableCollection<Tuner> Tuners { get; private set; }

        public void Update()
        {
            setTuners(new ControllerParser().Parse());
        }

        /// <summary>
        /// Merges the fresh list into Tuners: matching Ids reload the existing object, old tuners
        /// with no match are removed, and new ones with no match are appended with Controller set
        /// to this. For example, old A,B and new B,C leave B reloaded, A removed and C added.
        /// </summary>
        public void setTuners(IEnumerable<Tuner> tunerEnumerable)
        {
            var tuners = tunerEnumerable.ToList();
            // Starts with every new tuner and drops each one that matched, so what remains are the
            // tuners to add.
            List<Tuner> remainedTuners = new List<Tuner>(tuners);
            // The loop works on a snapshot because it removes from Tuners.
            foreach (var tuner in Tuners.ToArray())
            {
                bool isFound = false;
                foreach (var newTuner in tuners)
                {
                    // No break here, so if the new list holds one Id twice, the old tuner is
                    // reloaded from each copy in turn and the last copy wins.
                    if (newTuner.Id == tuner.Id)
                    {
                        tuner.Reload(newTuner);

                        remainedTuners.Remove(newTuner);

                        isFound = true;
                    }
                }
                if (!isFound)
                    Tuners.Remove(tuner);
            }

            foreach (var tuner in remainedTuners)
            {
                Tuners.Add(tuner);
                tuner.Controller = this;
            }
        }

        /// <summary>
        /// チャンネルを設定
        /// </summary>
        public bool PlayChannel(string channel)
        {
            // Refreshing first brings the recording and playing flags up to date before a tuner is
            // chosen.
            Update();
            // Only tuners that are not recording are tried. The first one with a current programme
            // on the named channel is used, and the method returns after it whatever the outcome.
            foreach (Tuner tuner in Tuners.Where(x => x.IsRecording == false))
            {
                foreach (var program in tuner.CurrentPrograms)
                {
                    if (program.Channel.Name == channel)
                    {
                        try
                        {
                            using (WebClient client = new WebClient())
                            {
                                if (tuner.Id != null)
                                {
                                    // The tuner Id is appended straight to the base URL to form
                                    // this request.
                                    string deviceUri = Properties.Settings.Default.TvRockProgramsUrl + tuner.Id;
                                    client.DownloadString(deviceUri);
                                }

                                if (tuner.IsPlaying == false)
                                {
                                    // This request is sent only when the tuner is not playing, and
                                    // before the channel change.
                                    client.DownloadString(Properties.Settings.Default.TvRockProgramsUrl + "cnt?bt=1");
                                }

                                if (program.ChannelId != null)
                                {
                                    if (tuner.IsPlaying)
                                    {
                                        changeProgram(program.ChannelId);
                                    }
                                    else
                                    {
                                        changeProgram(program.ChannelId);
                                    }
                                }
                            }

                        }
                        catch (WebException web)
                        {
                            // A failed device or start request shows a toast and returns false;
                            // failures inside changeProgram are handled there and still end in
                            // true.
                            Views.Toast.MakeText(web.Message).Show(4000);
                            return false;
                        }
                        return true;
                    }
                }
            }

            // Returns false when no free tuner carries the channel.
            return false;
        }

        public void Open() { }

        /// <summary>
        /// Builds the address from the base URL plus the channel id. Errors are logged and shown as
        /// a toast but not rethrown, so the caller cannot see them.
        /// </summary>
        private void changeProgram(string channelId)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    string channelUri = Properties.Settings.Default.TvRockProgramsUrl + channelId;
                    client.DownloadString(channelUri);
                }
            }
            catch (WebException web)
            {
                Log.Debug(web.Message);
                Views.Toast.MakeText(web.Message).Show(4000);
            }
        }

        public bool PlayCurrentProgram(IProgram program)
        {
            return false;
        }
    }
}
