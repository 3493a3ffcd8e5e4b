/*
 * Scrapes the tuner controller pages served under the TvRockProgramsUrl setting and turns them
 * into Tuner objects carrying their current programs. Parse fetches the "cnt" page and then the
 * "cnt?d=0.5" page. The program rows of that second page supply a channel-name-to-ChannelId map,
 * and its tuner row lists the tuners. Each tuner's own page is then fetched and read by
 * parseTuner, and its programs get the mapped ChannelId and a reference back to the Tuner. Every
 * HTML reader expects html > body > table with at least four direct tr rows: row 1 holds the tuner
 * cells, row 2 the status cells and row 3 a nested program table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;

using HtmlAgilityPack;
using ValviRel.Parser;

namespace ValviRel.ViewModels
{
    class ControllerParser
    {
        private class InnerController
        {
            List<InnerTuner> Tuners { get; set; }
            InnerTuner SelectedTuner { get; set; }
        }

        /// <summary>
        /// Tuner facts read from the tuner row of a controller page before that tuner's own page is
        /// fetched; Id is the relative page name later passed to getControllerPage.
        /// </summary>
        private class InnerTuner
        {
            public bool IsSelected { get; set; }
            public bool IsPlayingOrRecording { get; set; }
            public string Number { get; set; }
            public string Id { get; set; }
        }

        #region public

        /// <summary>
        /// This is a lazy iterator, so every page is downloaded only as the caller enumerates.
        /// Nothing is yielded when the first or second page cannot be fetched or read, and a tuner
        /// whose page cannot be is left out.
        /// </summary>
        public IEnumerable<Tuner> Parse()
        {
            var controllerPage = this.getControllerPage("cnt");
            if (controllerPage == null)
            {
                yield break;
            }

            this.getSelectedTuner(controllerPage);

            var mainTunerPage = this.getControllerPage("cnt?d=0.5");
            var mainTuner = this.parseTuner(mainTunerPage);
            if (mainTuner == null)
            {
                yield break;
            }

            // Rows without a ChannelId are skipped so they cannot erase a known id; for a repeated
            // channel name the last ChannelId seen wins.
            var channelIdDictionary = new Dictionary<string, string>();
            foreach (var program in mainTuner.CurrentPrograms)
            {
                if (!String.IsNullOrEmpty(program.ChannelId))
                {
                    channelIdDictionary[program.Channel.Name] = program.ChannelId;
                }
            }

            foreach (var innerTuner in this.getTunerInfoList(mainTunerPage))
            {
                var tuner = new Tuner();
                tuner.Name = innerTuner.Number;
                tuner.Id = innerTuner.Id;
                
                // Id is appended to the base URL, so a tuner's href must be relative to it; the
                // selected tuner's Id is "cnt", which refetches the controller page.
                var parsedTuner = this.parseTuner(this.getControllerPage(innerTuner.Id));
                if (parsedTuner == null)
                {
                    continue;
                }
                // Playing means the tuner cell is marked busy but its own page does not report
                // recording; for example, a busy cell with a recording page gives IsPlaying false
                // and IsRecording true.
                tuner.IsPlaying = innerTuner.IsPlayingOrRecording && !parsedTuner.IsRecording;
                tuner.IsRecording = parsedTuner.IsRecording;

                foreach (var program in parsedTuner.CurrentPrograms)
                {
                    // Programs whose row had no link get the ChannelId found for the same channel
                    // name on the main page; an unknown name leaves ChannelId as parsed.
                    if (channelIdDictionary.ContainsKey(program.Channel.Name))
                    {
                        program.ChannelId = channelIdDictionary[program.Channel.Name];                        
                    }
                    
                    program.Tuner = tuner;
                    tuner.CurrentPrograms.Add(program);
                }

                yield return tuner;
            }
        }

        #endregion
        
        #region private

        /// <summary>
        /// Returns the whole page as text decoded as Shift_JIS, or null when the request fails with
        /// a WebException; other exceptions propagate. The name is appended to the base URL with no
        /// separator, so the base URL must end with a slash.
        /// </summary>
        private string getControllerPage(string name = "cnt")
        {
            try
            {
                string url = Properties.Settings.Default.TvRockProgramsUrl + name;
                using (var webClient = new WebClient())
                {
                    using (var reader = new StreamReader(webClient.OpenRead(url),
                        Encoding.GetEncoding("Shift_JIS")))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (WebException)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the text of the first font element in the tuner row that is not inside a link.
        /// Returns null when the page lacks the expected layout or when every font is linked.
        /// </summary>
        private string getSelectedTuner(string str)
        {
            HtmlDocument html = new HtmlDocument();
            html.LoadHtml(str);
            var htmlNode = html.DocumentNode.Element("html");
            if (null == htmlNode)
            {
                return null;
            }

            var bodyNode = htmlNode.Element("body");
            if (null == bodyNode)
            {
                return null;
            }

            var tableNode = bodyNode.Element("table");
            if (null == tableNode)
            {
                return null;
            }

            // Elements returns only direct tr children, so rows of nested tables do not count
            // toward the four required rows.
            var trNodes = tableNode.Elements("tr").ToArray();
            if (trNodes.Length < 4)
            {
                return null;
            }

            var trTuners = trNodes[1];
            var fonts = trTuners.Descendants("font");

            HtmlNode aNode;
            foreach (var font in fonts)
            {
                aNode = font.Ancestors("a").FirstOrDefault();
                if (null == aNode)
                {
                    return font.InnerText;
                }
            }

            return null;
        }

        private IEnumerable<InnerTuner> getTunerInfoList(string str)
        {
            HtmlDocument html = new HtmlDocument();
            html.LoadHtml(str);
            var htmlNode = html.DocumentNode.Element("html");
            if (null == htmlNode)
            {
                yield break;
            }

            var bodyNode = htmlNode.Element("body");
            if (null == bodyNode)
            {
                yield break;
            }

            var tableNode = bodyNode.Element("table");
            if (null == tableNode)
            {
                yield break;
            }

            var trNodes = tableNode.Elements("tr").ToArray();
            if (trNodes.Length < 4)
            {
                yield break;
            }

            var trTuners = trNodes[1];
            // Skip(1) drops the row's first td. Every following td, including any inside nested
            // tables, is taken as one tuner.
            var tds = trTuners.Descendants("td").Skip(1);

            foreach (var td in tds)
            {
                var font = td.Descendants("font").FirstOrDefault();
                var tunerLink = font.Ancestors("a").FirstOrDefault();

                // IsPlayingOrRecording is true only when the cell's bgcolor equals one of the two
                // values checked; a missing bgcolor gives false.
                yield return new InnerTuner
                {
                    // The selected tuner has no link; its page is the controller page itself.
                    Id = tunerLink != null ? tunerLink.GetAttributeValue("href", "") : "cnt",
                    Number = font.InnerText,
                    IsPlayingOrRecording = td.GetAttributeValue("bgcolor", "") == "#fed8c6"
                                        || td.GetAttributeValue("bgcolor","") == "#ce9886"
                };
            }
        }

        /// <summary>
        /// Returns null for a null string or for a page without the html/body/table layout and four
        /// rows. Otherwise it returns a Tuner whose only filled fields are IsRecording and
        /// CurrentPrograms.
        /// </summary>
        private Tuner parseTuner(string htmlStr)
        {
            #region preamble, check if valid
            if (null == htmlStr)
            {
                return null;
            }
            HtmlDocument html = new HtmlDocument();
            html.LoadHtml(htmlStr);
            var htmlNode = html.DocumentNode.Element("html");
            if (null == htmlNode)
            {
                return null;
            }

            var bodyNode = htmlNode.Element("body");
            if (null == bodyNode)
            {
                return null;
            }

            var tableNode = bodyNode.Element("table");
            if (null == tableNode)
            {
                return null;
            }

            var trNodes = tableNode.Elements("tr").ToArray();
            if (trNodes.Length < 4)
            {
                return null;
            }
            #endregion

            var trTuner = trNodes[2];
            var tunerCells = trTuner.Descendants("td").Skip(1).ToList();

            var tuner = new Tuner();
            // Recording is read from the second status cell after the skipped one: a cell without
            // an anchor means recording, and a cell with one means not.
            tuner.IsRecording = !tunerCells[1].InnerHtml.Contains("<a");

            var trCurrent = trNodes[3];
            // The first row of the nested program table is skipped. Each remaining row is read by
            // position as link, channel name, time range, title and description.
            foreach (var tr in trCurrent.Descendants("tr").Skip(1))
            {
                var tds = tr.Descendants("td").ToArray();
                var program = new CurrentProgram();

                var aNode = tds[0].Element("a");
                if (aNode != null)
                {
                    program.ChannelId = aNode.GetAttributeValue("href", "");                    
                }

                program.Channel = new Channel(tds[1].InnerText);

                // The time cell is split on the full-width tilde and then on colons, and both
                // times are dated today; for example, "21:00～21:54" gives 21:00 to 21:54. Any
                // other shape leaves both times unset.
                var times = tds[2].InnerText.Split('～');
                if (times.Length == 2)
                {
                    var start = times[0].Split(':');
                    var end = times[1].Split(':');
                    if ((start.Length == 2) && (end.Length == 2))
                    {
                        var now = DateTime.Now;
                        program.StartTime = new DateTime(now.Year, now.Month, now.Day,
                            int.Parse(start[0]), int.Parse(start[1]), 0);
                        program.EndTime = new DateTime(now.Year, now.Month, now.Day,
                            int.Parse(end[0]), int.Parse(end[1]), 0);
                    }
                }

                program.Title = tds[3].InnerText;
                program.Description = tds[4].InnerText;

                tuner.CurrentPrograms.Add(program);
            }

            return tuner;
        }
        #endregion
    }
}
