/*
 * Reads the reservation list page as Shift_JIS HTML and turns each data row of its reservation
 * table into a RecTask. The row's date text is passed to SetTime, which fills the start and end of
 * the row's Program. Parse returns a lazily evaluated sequence, so the stream is only read once
 * the result is enumerated, and it must stay open until then.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using HtmlAgilityPack;
using System.Text;
using ValviRel.ViewModels;
using System.Linq;

namespace ValviRel.Parsers
{
    public class RecTaskListParser
    {
        public IEnumerable<RecTask> Parse(Stream stream)
        {
            return parseRecTasks(stream);
        }

        public void SetTime(string str, Program program)
        {
            // Captures month, day, weekday, start hour and minute, and end hour and minute. For
            // example, 12月31日(火) 23:30～00:30 yields month 12, day 31, 23:30 and 00:30.
            Regex pattern = new Regex(@"([0-9]{1,2})月([0-9]{1,2})日\((.)\)\ ([0-9]{1,2}):([0-9]{2})～([0-9]{2}):([0-9]{2})");
            var match = pattern.Match(str);

            // When the text does not match, the program's times are left as they were.
            if (match.Success)
            {
                string month = match.Groups[1].Value;
                string day = match.Groups[2].Value;
                string startHour = match.Groups[4].Value;
                string startMinute = match.Groups[5].Value;
                string endHour = match.Groups[6].Value;
                string endMinute = match.Groups[7].Value;
                int year;

                year = DateTime.Now.Year;
                // A January date read in December is placed in the next year; every other date
                // gets the current year.
                if (DateTime.Now.Month == 12 && (int.Parse(month) == 1)) year++;

                var start = new DateTime(year, int.Parse(month), int.Parse(day), int.Parse(startHour), int.Parse(startMinute), 0);
                var end = new DateTime(year, int.Parse(month), int.Parse(day), int.Parse(endHour), int.Parse(endMinute), 0);

                // An end earlier than the start crosses midnight, so 23:30～00:30 on Dec 31 ends at
                // 00:30 on Jan 1.
                if (start > end)
                    end = end.AddDays(1);

                program.StartTime = start;
                program.EndTime = end;
            }
        }

        private IEnumerable<RecTask> parseRecTasks(Stream stream)
        {
            HtmlDocument doc = new HtmlDocument();
            doc.Load(stream, Encoding.GetEncoding("Shift_JIS"));

            // The absolute path selects the table nested in the third row of the page's first
            // table. If the page is laid out differently, SelectNodes gives null and the sequence
            // is empty.
            var nodes = doc.DocumentNode.SelectNodes("/html[1]/body[1]/table[1]/tr[3]/td[1]/table[1]");
            var table = nodes == null ? null : nodes.FirstOrDefault();
            if (table != null)
            {
                // Skip(1) drops the header row.
                foreach (var row in table.Elements("tr").Skip(1))
                {
                    HtmlNode[] cells = row.Elements("td").ToArray();

                    // Rows without a title cell or with an empty channel cell are skipped.
                    if (cells.Length > 10 && !string.IsNullOrEmpty(cells[9].InnerText.Trim()))
                    {
                        // The title is the first child node of cell 10, and the channel is built
                        // from the untrimmed text of cell 9.
                        Program program = new Program()
                        {
                            Title = cells[10].FirstChild.InnerText,// 番組タイトル
                            Channel = new ValviRel.Parser.Channel(cells[9].InnerText)
                        };

                        // The reservation id is the text after the last '=' in the link's href, so
                        // an href of x?i=7 gives 7.
                        var recTaskId = cells[10].Element("a").GetAttributeValue("href", "").Split('=').LastOrDefault();

                        if (recTaskId != null)
                        {
                            SetTime(cells[8].InnerText, program);
                            // Order must parse as an integer, or a FormatException ends the
                            // enumeration. A ○ in cell 1 marks the task as enabled, and the colour
                            // #f86878 in cell 8's markup marks it as a duplicate.
                            RecTask recTask = new RecTask()
                            {
                                Order = int.Parse(cells[0].InnerText.Trim()),//視聴予約順 
                                Program = program,
                                Device = new Device(cells[3].InnerText.Trim()), //デバイス
                                Id = recTaskId,
                                IsEnabled = cells[1].InnerText.Contains("○"), //有効かどうか
                                IsDuplicated = cells[8].InnerHtml.Contains("#f86878") //重複しているかどうか
                            };

                            // Each task is handed out as soon as its row has been parsed.
                            yield return recTask;
                        }
                    }
                }
            }
        }
    }
}
