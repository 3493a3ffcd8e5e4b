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
    /// <summary>
    /// Builds Tuner objects from the controller pages served at TvRockProgramsUrl.
    /// </summary>
    class ControllerParser
    {
        private class InnerController
        {
            List<InnerTuner> Tunners { get; set; }
            InnerTuner SelectedTuner { get; set; }
        }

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
            var str0 = this.getControllerPage("cnt");
            if (str0 == null)
            {
                yield break;
            }

            this.getSelectedTuner(str0);

            // The "cnt?d=0.5" page supplies both the tuner list and the channel IDs used for all
            // tuners.
            var str1 = this.getControllerPage("cnt?d=0.5");
            var mainTuner = this.parseTuner(str1);
            if (mainTuner == null)
            {
                yield break;
            }

            // Maps channel name to channel ID. When the same channel name appears twice, the later
            // ID wins.
            var programIdDic = new Dictionary<string, string>();
            foreach (var program in mainTuner.CurrentPrograms)
            {
                if (!String.IsNullOrEmpty(program.ChannelId))
                {
                    programIdDic[program.Channel.Name] = program.ChannelId;
                }
            }

            foreach (var innerTuner in this.getTunerInfoList(str1))
            {
                var tuner = new Tuner();
                tuner.Name = innerTuner.Number;
                tuner.Id = innerTuner.Id;
                
                // Each tuner link's href is appended to the base URL to fetch that tuner's page.
                var parsedTuner = this.parseTuner(this.getControllerPage(innerTuner.Id));
                if (parsedTuner == null)
                {
                    continue;
                }
                // A tuner counts as playing only when its cell is highlighted and its own page
                // does not report recording, so the two flags never both hold.
                tuner.IsPlaying = innerTuner.IsPlayingOrRecording && !parsedTuner.IsRecording;
                tuner.IsRecording = parsedTuner.IsRecording;

                foreach (var program in parsedTuner.CurrentPrograms)
                {
                    // A channel ID from the main page fills in programmes whose own row gave none,
                    // or overwrites the ID they had.
                    if (programIdDic.ContainsKey(program.Channel.Name))
                    {
                        program.ChannelId = programIdDic[program.Channel.Name];                        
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
        /// Returns null on a WebException, so callers see a missing page as null rather than an
        /// exception.
        /// </summary>
        private string getControllerPage(string name = "cnt")
        {
            try
            {
                string url = Properties.Settings.Default.TvRockProgramsUrl + name;
                using (var webClient = new System.Net.WebClient())
                {
                    using (var stream = new StreamReader(webClient.OpenRead(url),
                        Encoding.GetEncoding("Shift_JIS")))
                    {
                        return stream.ReadToEnd();
                    }
                }
            }
            catch (WebException ex)
            {
                return null;
            }
        }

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

            // At least four rows are required because row 1 holds the tuner cells and row 3 holds
            // the current programmes.
            var tr_nodes = tableNode.Elements("tr").ToArray();
            if (tr_nodes.Length < 4)
            {
                return null;
            }

            var trTuners = tr_nodes[1];
            var fonts = trTuners.Descendants("font");

            HtmlNode aNode;
            // Returns the text of the first font element in the tuner row that is not inside a
            // link.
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

            var tr_nodes = tableNode.Elements("tr").ToArray();
            if (tr_nodes.Length < 4)
            {
                yield break;
            }

            var trTuners = tr_nodes[1];
            // The first cell of the tuner row is skipped. Each remaining cell is taken as one
            // tuner.
            var tds = trTuners.Descendants("td").Skip(1);

            foreach (var td in tds)
            {
                var font = td.Descendants("font").FirstOrDefault();
                var tunerLink = font.Ancestors("a").FirstOrDefault();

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

            var tr_nodes = tableNode.Elements("tr").ToArray();
            if (tr_nodes.Length < 4)
            {
                return null;
            }
            #endregion

            var trTuner = tr_nodes[2];
            var tds1 = trTuner.Descendants("td").Skip(1).ToList();

            var tuner = new Tuner();
            // Recording is inferred when the second cell of row 2 contains no link.
            tuner.IsRecording = !tds1[1].InnerHtml.Contains("<a");

            var trCurrent = tr_nodes[3];
            // The first nested row is skipped. Each row after it is read as one programme with at
            // least five cells.
            foreach (var tr in trCurrent.Descendants("tr").Skip(1))
            {
                var tds = tr.Descendants("td").ToArray();
                var pr = new CurrentProgram();

                var aNode = tds[0].Element("a");
                if (aNode != null)
                {
                    pr.ChannelId = aNode.GetAttributeValue("href", "");                    
                }

                pr.Channel = new ValviRel.Parser.Channel(tds[1].InnerText);

                // The time cell is expected to read "HH:MM～HH:MM". Both times are placed on
                // today's date, so a programme that crosses midnight ends before it starts.
                var times = tds[2].InnerText.Split('～');
                if (times.Length == 2)
                {
                    var ss = times[0].Split(':');
                    var es = times[1].Split(':');
                    if ((ss.Length == 2) && (es.Length == 2))
                    {
                        var d = DateTime.Now;
                        pr.StartTime = new DateTime(d.Year, d.Month, d.Day,
                            int.Parse(ss[0]), int.Parse(ss[1]), 0);
                        pr.EndTime = new DateTime(d.Year, d.Month, d.Day,
                            int.Parse(es[0]), int.Parse(es[1]), 0);
                    }
                }

                pr.Title = tds[3].InnerText;
                pr.Description = tds[4].InnerText;

                tuner.CurrentPrograms.Add(pr);
            }

            return tuner;
        }
        #endregion
    }
}
