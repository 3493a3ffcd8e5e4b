/*
 * Scrapes a TV program guide served as Shift_JIS HTML from Settings.Default.TvRockProgramsUrl and
 * turns its rows into Channel objects that carry Program and RecTask entries. First, the page's
 * current setting links are read into a TvRockWebInnerStates. Then, for each genre, parseGenre
 * requests two consecutive 12-hour pages of each selected broadcasting type, and parseStream
 * merges their rows into _channelDictionary. When all genres are done, the saved settings are
 * requested again as query parameters. ParseAll runs all 12 genres in one call, while ParseNext
 * runs one genre per call and advances _genre until EndOfParse.
 */
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using ValviRel;
using ValviRel.Contracts.Models;
using ValviRel.Properties;
using ValviRel.ViewModels;
using ValviRel.Views;

namespace ValviRel.Parser
{
    public class ProgramGuideParser
    {
        /// <summary>
        /// Holds the channels found by the current ParseAll or ParseNext call, keyed by the channel
        /// name as written in the row. Each call replaces it, so no channel carries over from an
        /// earlier call.
        /// </summary>
        Dictionary<string, Channel> _channelDictionary = new Dictionary<string, Channel>();
        /// <summary>
        /// Holds the programs already placed on a channel. It lasts for the parser's lifetime
        /// across pages, genres and calls, so a row whose Program equals one seen before is
        /// skipped; equality is whatever Program defines.
        /// </summary>
        HashSet<Program> _programSets = new HashSet<Program>();
        /// <summary>
        /// Each day of offset adds 24 to the t hour parameter and one day to the parsed times.
        /// </summary>
        private int _day;
        /// <summary>
        /// The genre ParseNext fetches next, counting from 0.
        /// </summary>
        private int _genre = 0;
        private Broadcasting broadcasting;
        /// <summary>
        /// Holds the settings read from the guide page, as the integers its query parameters take.
        /// </summary>
        private class TvRockWebInnerStates
        {
            /// <summary>
            /// For example, DisplayMode 1, HourSpan 12 and every other value 0 give
            /// x=1&amp;z=0&amp;y=0&amp;w=0&amp;b=0&amp;os=0&amp;h=12.
            /// </summary>
            internal string generateQuery()
            {
                return string.Format("x={0}&z={1}&y={2}&w={3}&b={4}&os={5}&h={6}", DisplayMode, RecDisplayMode, ProgramDescriptionMode, ProgramDetailsMode, BroadcastingMode, OnesegMode, HourSpan);
            }

            internal int DisplayMode { get; set; }

            internal int RecDisplayMode { get; set; }

            internal int ProgramDescriptionMode { get; set; }

            internal int ProgramDetailsMode { get; set; }

            internal int BroadcastingMode { get; set; }

            internal int OnesegMode { get; set; }

            internal int HourSpan { get; set; }
        }

        private TvRockWebInnerStates _states;

        /// <summary>
        /// Becomes true once ParseNext has fetched genre 11. ParseAll never changes _genre.
        /// </summary>
        public bool EndOfParse { get { return _genre == 12; } }

        public ProgramGuideParser(int day, Broadcasting broadcasting)
        {
            this._day = day;
            this.broadcasting = broadcasting;
            this.saveTvRockWebInnerStates();
        }

        /// <summary>
        /// Loads the page with j=12 and takes an option label that is not wrapped in a link as the
        /// current choice of its setting. Returns null when the request fails with a WebException.
        /// Any other failure, such as a page without the expected table layout, reaches the caller.
        /// </summary>
        private TvRockWebInnerStates saveTvRockWebInnerStates()
        {

            string url = Settings.Default.TvRockProgramsUrl + "now?j=12";
            try
            {
                using (WebClient wc = new WebClient())
                using (System.IO.Stream stream = wc.OpenRead(url))
                using (var sr = new System.IO.StreamReader(stream, Encoding.GetEncoding("Shift_JIS")))
                {
                    HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
                    doc.LoadHtml(sr.ReadToEnd());

                    HtmlNode documentNode = doc.DocumentNode;
                    HtmlNode body = documentNode.Descendants("body").FirstOrDefault();
                    // The first table directly under body holds nested tables. The third of these
                    // carries the display settings and the fourth the hour-span choices.
                    List<HtmlNode> elements = body.Elements("table").ToList();
                    elements = elements[0].Descendants("table").ToList();
                    HtmlNode topStateTable = elements[2];

                    List<HtmlNode> stateList = topStateTable.Descendants("small").ToList();

                    TvRockWebInnerStates states = new TvRockWebInnerStates();

                    // With 10 or fewer labels, the mode fields keep 0.
                    if (stateList.Count > 10)
                    {
                        HtmlNode  displayMode = stateList[0];
                        states.DisplayMode = isDescendantOfAnchor(displayMode) ? 1 : 0;

                        states.RecDisplayMode = stateList[2].InnerText == "デバイス別予約" ? 1 : 0;

                        // The first listed text gives 0, the second gives 2, and any other text
                        // gives 1.
                        states.ProgramDescriptionMode = stateList[3].InnerText == "番組内容表示" ? 0 :
                            stateList[3].InnerText == "番組内容非表示" ? 2 : 1;
                        states.ProgramDetailsMode = stateList[4].InnerText == "番組詳細表示" ? 0 :
                            stateList[4].InnerText == "番組詳細非表示" ? 2 : 1;

                        // Labels 5 to 10 are broadcasting choices checked in order, so if several
                        // are unlinked the last one wins. Labels 6 and 9 both set Ground and
                        // differ only in OnesegMode.
                        if (!isDescendantOfAnchor(stateList[5])) states.BroadcastingMode = (int)Broadcasting.ALL;
                        if (!isDescendantOfAnchor(stateList[6]))
                        {
                            states.BroadcastingMode = (int)Broadcasting.Ground;
                            states.OnesegMode = 0;
                        }
                        if (!isDescendantOfAnchor(stateList[7])) states.BroadcastingMode = (int)Broadcasting.BS;
                        if (!isDescendantOfAnchor(stateList[8])) states.BroadcastingMode = (int)Broadcasting.CS;
                        if (!isDescendantOfAnchor(stateList[9]))
                        {
                            states.BroadcastingMode = (int)Broadcasting.Ground;
                            states.OnesegMode = 1;
                        }
                        if (!isDescendantOfAnchor(stateList[10])) states.BroadcastingMode = 3;
                    }

                    HtmlNode timeSpanTable = elements[3];
                    // Label i of this table stands for hourSpans[i]; for example, an unlinked
                    // fifth label sets HourSpan to 12. With fewer than six labels, HourSpan stays
                    // 0.
                    int[] hourSpans = new int[] { 3, 4, 6, 8, 12, 24 };
                    stateList = timeSpanTable.Descendants("small").ToList();
                    if (stateList.Count >= 6)
                        for (int i = 0; i < 6; i++)
                        {
                            if (!isDescendantOfAnchor(stateList[i]))
                                states.HourSpan = hourSpans[i];
                        }
                    return states;

                }
            }
            catch (WebException)
            { }

            return null;

        }
        /// <summary>
        /// Requests the guide page again with the saved settings as query parameters. The response
        /// is discarded, and a WebException is ignored.
        /// </summary>
        private void restoreTvRockWebInnerStates(TvRockWebInnerStates states)
        {
            try
            {
                string ext = states.generateQuery();

                string url = Settings.Default.TvRockProgramsUrl + "now?j=12&" + ext;

                using (WebClient wc = new WebClient())
                {
                    wc.DownloadString(url);
                }
            }
            catch (WebException)
            { }

        }
        /// <summary>
        /// Starts from the node's parent, so the node itself is never tested. Returns true as soon
        /// as any ancestor up to the root is an a element.
        /// </summary>
        private bool isDescendantOfAnchor(HtmlNode node)
        {
            while ((node = node.ParentNode) != null)
            {
                if (node.Name == "a") return true;
            }
            return false;
        }
        /// <summary>
        /// Fetches every genre of _day in one call; for example, day 2 gives hour offsets 48 and
        /// 60. Settings are restored only if they were read. The list follows dictionary
        /// enumeration order. Because _programSets persists, a second call on the same parser adds
        /// none of the programs it already took.
        /// </summary>
        public List<Channel> ParseAll()
        {

            _states = saveTvRockWebInnerStates();

            _channelDictionary = new Dictionary<string, Channel>();
            for (int i = 0; i < 12; i++)
            {
                parseGenre(24 * _day, i);
            }
            if (_states != null)
                restoreTvRockWebInnerStates(_states);

            List<Channel> retVal = new List<Channel>();
            foreach (var item in _channelDictionary)
            {
                retVal.Add(item.Value);
            }
            return retVal;
        }
        /// <summary>
        /// Fetches only genre _genre and returns the channels met in its pages. Settings are saved
        /// at genre 0 and restored after genre 11. A channel is listed even when all of its rows
        /// were seen in earlier genres, because it enters the dictionary before the duplicate
        /// check.
        /// </summary>
        internal List<Channel> ParseNext()
        {
            if (_genre == 0)
            {
                _states = saveTvRockWebInnerStates();
            }

            _channelDictionary = new Dictionary<string, Channel>();
            int hourOffset = 24 * _day;

            parseGenre(hourOffset, _genre);

            List<Channel> retVal = new List<Channel>();
            foreach (var item in _channelDictionary)
            {
                retVal.Add(item.Value);
            }

            _genre++;
            if (EndOfParse && _states != null)
            {
                restoreTvRockWebInnerStates(_states);
            }

            return retVal;
        }

        /// <summary>
        /// Each selected type needs two requests with h=12, the second starting 12 hours later, and
        /// b picks 0 Ground, 1 BS or 2 CS; ALL runs all three. A WebException from any request
        /// skips the remaining pages of this genre and only shows a toast, while rows from earlier
        /// pages stay.
        /// </summary>
        private void parseGenre(int hourOffset, int genre)
        {
            try
            {
                if (broadcasting == Broadcasting.Ground || broadcasting == Broadcasting.ALL)
                {
                    string url = Settings.Default.TvRockProgramsUrl + string.Format("now?x=1&t={0}&h=12&b=0&j={1}", hourOffset, genre);
                    using (WebClient wc = new WebClient())
                    using (System.IO.Stream stream = wc.OpenRead(url))
                    {
                        parseStream(stream, true, "Normal", genre);
                    }

                    url = Settings.Default.TvRockProgramsUrl + string.Format("now?x=1&t={0}&h=12&b=0&j={1}", hourOffset + 12, genre);
                    using (WebClient wc = new WebClient())
                    using (System.IO.Stream stream = wc.OpenRead(url))
                    {
                        parseStream(stream, false, "Normal", genre);
                    }
                }
                if (broadcasting == Broadcasting.BS || broadcasting == Broadcasting.ALL)
                {
                    string url = Settings.Default.TvRockProgramsUrl + string.Format("now?x=1&t={0}&h=12&b=1&j={1}", hourOffset, genre);
                    using (WebClient wc = new WebClient())
                    using (System.IO.Stream stream = wc.OpenRead(url))
                    {
                        parseStream(stream, true, "BS", genre);
                    }

                    url = Settings.Default.TvRockProgramsUrl + string.Format("now?x=1&t={0}&h=12&b=1&j={1}", hourOffset + 12, genre);
                    using (WebClient wc = new WebClient())
                    using (System.IO.Stream stream = wc.OpenRead(url))
                    {
                        parseStream(stream, false, "BS", genre);
                    }
                }
                if (broadcasting == Broadcasting.CS || broadcasting == Broadcasting.ALL)
                {
                    string url = Settings.Default.TvRockProgramsUrl + string.Format("now?x=1&t={0}&h=12&b=2&j={1}", hourOffset, genre);
                    using (WebClient wc = new WebClient())
                    using (System.IO.Stream stream = wc.OpenRead(url))
                    {
                        parseStream(stream, true, "CS", genre);
                    }

                    url = Settings.Default.TvRockProgramsUrl + string.Format("now?x=1&t={0}&h=12&b=2&j={1}", hourOffset + 12, genre);
                    using (WebClient wc = new WebClient())
                    using (System.IO.Stream stream = wc.OpenRead(url))
                    {
                        parseStream(stream, false, "CS", genre);
                    }
                }
            }
            catch (WebException ee)
            {
                Toast.MakeText(ee.Message).Show(4000);
            }

        }


        /// <summary>
        /// Reads the second-to-last table directly under body. It handles two row layouts: one td
        /// holding nested cells for channel, title, link and description plus small time elements,
        /// or more than four tds holding time, channel, title, links and description. Rows with
        /// zero or two to four tds, or with no channel name, add nothing.
        /// </summary>
        private void parseStream(System.IO.Stream stream, bool isBefore, string type, int genre)
        {
            using (var sr = new System.IO.StreamReader(stream, Encoding.GetEncoding("Shift_JIS")))
            {
                HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
                doc.LoadHtml(sr.ReadToEnd());

                HtmlNode documentNode = doc.DocumentNode;
                HtmlNode body = documentNode.Descendants("body").FirstOrDefault();
                List<HtmlNode> elements = body.Elements("table").ToList();
                HtmlNode node = elements[elements.Count - 2];

                IEnumerable<HtmlNode> ltrs = node.Elements("tr");
                foreach (var tr in ltrs)
                {
                    List<HtmlNode> ltds = tr.Elements("td").ToList();
                    Program program = null;
                    RecTask recTask = null;
                    string channelName = null;
                    string channelId = null;

                    if (ltds.Count == 1)
                    {
                        HtmlNode ltd = ltds.FirstOrDefault();
                        program = new Program();

                        List<HtmlNode> innerCells = ltd.Elements("td").ToList();
                        List<HtmlNode> stimes = ltd.Elements("small").ToList();
                        foreach (var stime in stimes)
                        {
                            // Every small element is tried as a time range. Elements without
                            // exactly one separator change nothing, and a later match overwrites
                            // an earlier one.
                            setTime(stime.InnerText, program, isBefore);

                        }
                        program.Title = escape(innerCells[1].InnerText);
                        channelName = innerCells[0].InnerText.Trim();
                        HtmlNode a = innerCells[2].Descendants("a").FirstOrDefault();
                        if (a != null)
                        {
                            var url = a.GetAttributeValue("href", "");
                            // The link's c argument identifies the channel and e the program.
                            channelId = getArgument(url, "c");
                            program.Id = getArgument(url, "e");

                        }
                        program.Description = escape(innerCells[3].InnerText);
                    }
                    else if (ltds.Count > 4)
                    {
                        channelName = ltds[1].InnerText;
                        string title = escape(ltds[2].InnerText);
                        // Reservation rows flag duplicates with a trailing marker; it is cut off
                        // with the space before it.
                        bool isDuplicated = title.EndsWith("重複");
                        if (isDuplicated)
                        {
                            title = title.Substring(0, title.Length - 2).TrimEnd();
                        }

                        program = new Program()
                        {
                            Title = title,
                            Description = escape(ltds[4].InnerText)
                        };

                        HtmlNode a = ltds[2].Descendants("a").FirstOrDefault();
                        if (a != null)
                        {
                            // A link in the title cell makes the row a reservation; its id is the
                            // text after the last '='.
                            string programId = a.GetAttributeValue("href", "a").Split('=').LastOrDefault();
                            recTask = new RecTask();
                            recTask.Id = programId;
                            recTask.Program = program;
                            recTask.IsDuplicated = isDuplicated;
                        }
                        // The last link in the fourth cell carries the c and e arguments.
                        HtmlNode aboutRec = ltds[3].Descendants("a").LastOrDefault();
                        if (aboutRec != null)
                        {
                            var url = aboutRec.GetAttributeValue("href", "");
                            channelId = getArgument(url, "c");
                            program.Id = getArgument(url, "e");
                        }

                        setTime(ltds[0].InnerText, program, isBefore);
                    }
                    if (program != null && !string.IsNullOrEmpty(channelName))
                    {
                        program.Genre = genre;
                        Channel channel = null;
                        // When a channel was created from a row without a link, it takes its Id
                        // from a later row that has one. Its Type stays that of the page that
                        // first created it in this call.
                        if (_channelDictionary.ContainsKey(channelName))
                        {
                            channel = _channelDictionary[channelName];
                            if (channel.Id == null && channelId != null)
                            {
                                channel.Id = channelId;
                            }
                        }
                        else
                        {
                            channel = _channelDictionary[channelName] = new Channel(channelName);
                            channel.Type = type;
                            if(channelId!=null)
                            {
                                channel.Id = channelId;
                            }
                        }
                        program.Channel = channel;

                        // add program
                        if (!_programSets.Contains(program))
                        {
                            _programSets.Add(program);

                            channel.Programs.Add(program);
                            // A RecTask is attached only together with a program not seen before,
                            // so a reservation row for a known program adds nothing.
                            if (recTask != null)
                            {
                                channel.RecTasks.Add(recTask);
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Splits on '?' and '&amp;' and returns the value of the first pair named argName; for
        /// example, "page?c=5&amp;e=100" with "e" gives "100". Returns null when the name is absent
        /// or its part holds more than one '='.
        /// </summary>
        public string getArgument(string query, string argName)
        {
            foreach (var parameter in query.Split('?', '&'))
            {
                string[] pair = parameter.Split('=');
                if (pair.Length == 2 && pair[0] == argName)
                    return pair[1];

            }

            return null;
        }

        /// <summary>
        /// Trims, then replaces a fixed set of entity references in the order listed. A null source
        /// throws InvalidOperationException.
        /// </summary>
        public string escape(string source)
        {
            if (source == null) throw new InvalidOperationException();
            return source
                .Trim()
                .Replace("&#32;", " ")
                .Replace("&amp;", "&")
                .Replace("&#47;", "/")
                .Replace("&lt;", "<")
                .Replace("&gt;", ">")
                .Replace("&quot;", "\"");

        }

        /// <summary>
        /// DateTime.Parse puts a time-only text on today's date, and _day days are added to it.
        /// Text without exactly one separator changes nothing, and an unparsable time throws
        /// FormatException up to the caller.
        /// </summary>
        private void setTime(string timeString, Program target, bool isFirstPart)
        {
            var times = timeString.Split('～');
            if (times.Length == 2)
            {
                target.StartTime = DateTime.Parse(times[0]).AddDays(_day);
                target.EndTime = DateTime.Parse(times[1]).AddDays(_day);

                {
                    // Before 4 a.m. both times move back one day, so the hours past midnight count
                    // as the previous day. For example, at 02:00 on the 10th, a 20:00 entry for
                    // day 0 lands on the 9th.
                    var now = DateTime.Now;
                    if (now.Hour < 4)
                    {
                        target.StartTime = target.StartTime.AddDays(-1);
                        target.EndTime = target.EndTime.AddDays(-1);
                    }

                    // In the later 12-hour page, times before 4 a.m. belong to the next morning,
                    // e.g. 01:30 moves to the following day, and so does an end before its start
                    // (3:30～4:00).
                    if (!isFirstPart)
                    {
                        target.IsFormer = false;
                        if (target.StartTime.Hour < 4)
                            target.StartTime = target.StartTime.AddDays(1);
                        if (target.EndTime < target.StartTime)
                            target.EndTime = target.EndTime.AddDays(1);
                    }
                    else
                    {
                        // IsFormer records which of the two 12-hour pages the program came from.
                        target.IsFormer = true;
                    }

                }
            }
        }

    }
}
