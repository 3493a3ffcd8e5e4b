/*
 * Tests ProgramGuideParser.parseStream on Shift_JIS bytes of a guide page built in the shape it
 * reads. The parser is created without its constructor and given the fields parseStream needs.
 * After parsing, the private channel dictionary is read back to see the channels and programmes
 * that were made. The tests cover channel names, ids and types, and program ids, decoded
 * descriptions, genre and times. They also cover reservations with the duplicate mark, and how a
 * later-half page moves early-morning times to the next day.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using ValviRel.Parser;
using ValviRel.ViewModels;
using Xunit;

namespace ValviRel.Tests
{
    /// <summary>
    /// 番組表の 12 時間分のページの読み取り（ProgramGuideParser.parseStream）
    /// </summary>
    public class ProgramGuideParserTests
    {
        /// <summary>
        /// コンストラクターは Settings.Default を読むので、フィールドの初期化とコンストラクターがすることだけをする
        /// </summary>
        static ProgramGuideParser NewParser()
        {
            // GetUninitializedObject runs neither the constructor nor the field initializers, so
            // every field stays null or zero until set below.
            var parser = (ProgramGuideParser)FormatterServices.GetUninitializedObject(typeof(ProgramGuideParser));
            setField(parser, "_channelDictionary", new Dictionary<string, Channel>());
            setField(parser, "_programSets", new HashSet<Program>());
            setField(parser, "_day", 1);
            return parser;
        }

        static void setField(ProgramGuideParser parser, string name, object value)
        {
            typeof(ProgramGuideParser).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(parser, value);
        }

        /// <summary>
        /// now ページの形: body の最後から二つ目の table に五つのセルの行
        /// </summary>
        static List<Channel> Parse(bool isBefore, string type, int genre, params string[] rows)
        {
            // The first table is filler and the last holds a link, so the rows sit in the
            // second-to-last table, where the parser is expected to look.
            var html = "<html><body><table><tr><td>表示の状態</td></tr></table><table>"
                + string.Concat(rows)
                + "</table><table><tr><td><a href=\"list\">予約リスト</a></td></tr></table></body></html>";
            var parser = NewParser();
            // Invoke wraps any exception from parseStream in TargetInvocationException, so a parse
            // error surfaces as that type.
            typeof(ProgramGuideParser).GetMethod("parseStream", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(parser, new object[] { new MemoryStream(Encoding.GetEncoding("Shift_JIS").GetBytes(html)), isBefore, type, genre });
            // The assertions expect the channels in order of their first appearance in the rows.
            var channels = (Dictionary<string, Channel>)typeof(ProgramGuideParser).GetField("_channelDictionary", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(parser);
            return channels.Values.ToList();
        }

        /// <summary>
        /// 予約した番組は四つ目のセルの最初に取消のリンクがあり、予約のリンクが最後
        /// </summary>
        static string Row(string time, string channel, string title, string channelId, string programId, string description, string reservationId = null)
        {
            var cancel = reservationId == null ? "" : string.Format("<a href=\"now?r=2&i={0}\">取消</a> ", reservationId);
            // The cells are time, channel name, title, links and description. Channel id and
            // program id come only from the reserve link's c and e values, for example c10 and 25
            // in the first test.
            return string.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}<a href=\"now?r=1&c={4}&e={5}\">予約</a></td><td>{6}</td></tr>",
                time, channel, title, cancel, channelId, programId, description);
        }

        static Program Find(List<Channel> channels, string title)
        {
            // Single throws if no programme, or more than one, has the title, so each test's
            // titles must be distinct.
            return channels.SelectMany(c => c.Programs).Cast<Program>().Single(p => p.Title == title);
        }

        [Fact]
        public void 番組表_行から番組とチャンネルを読む()
        {
            // The first two rows share a channel name and id c10, so they are expected to land in
            // one channel with two programs. The entity &amp; is expected to be decoded to &.
            var channels = Parse(true, "BS", 3,
                Row("21:00～21:54", "ＢＳひかり", "ドラマ", "c10", "25", "刑事 &amp; 探偵"),
                Row("21:54～23:00", "ＢＳひかり", "映画", "c10", "26", "洋画"),
                Row("22:00～22:30", "ＢＳそら", "ニュース", "c11", "40", "今日の出来事"));

            Assert.Equal(new[] { "ＢＳひかり", "ＢＳそら" }, channels.Select(c => c.Name));
            Assert.Equal(new[] { "c10", "c11" }, channels.Select(c => c.Id));
            Assert.All(channels, c => Assert.Equal("BS", c.Type));
            Assert.Equal(2, channels[0].Programs.Count);
            var drama = Find(channels, "ドラマ");
            Assert.Equal("25", drama.Id);
            Assert.Equal("刑事 & 探偵", drama.Description);
            Assert.Equal(3, drama.Genre);
            Assert.Same(channels[0], drama.Channel);
            Assert.Equal(new TimeSpan(21, 0, 0), drama.StartTime.TimeOfDay);
            Assert.Equal(TimeSpan.FromMinutes(54), drama.EndTime - drama.StartTime);
            // No row has a cancel link, so no recording tasks are expected.
            Assert.Empty(channels[0].RecTasks);
        }

        [Fact]
        public void 番組表_予約した番組と重複の印()
        {
            // The title cell links to now?i= and the cancel link carries the same id. The text 重複
            // after the first title is what marks task 7 as duplicated and not task 8.
            var channels = Parse(true, "Normal", 0,
                Row("21:00～22:00", "テレビ東西", "<a href=\"now?i=7\">ドラマ</a> 重複", "c00", "25", "", "7"),
                Row("22:00～23:00", "テレビ東西", "<a href=\"now?i=8\">映画</a>", "c00", "26", "", "8"));

            var tasks = channels.Single().RecTasks.Cast<RecTask>().ToList();
            Assert.Equal(new[] { "7", "8" }, tasks.Select(t => t.Id));
            Assert.Equal(new[] { true, false }, tasks.Select(t => t.IsDuplicated));
            Assert.Same(Find(channels, "ドラマ"), tasks[0].Program);
            Assert.Equal("c00", channels.Single().Id);
        }

        [Fact]
        public void 番組表_後半のページは4時より前を翌日にし終わりを始まりの後にする()
        {
            // With isBefore false, 23:30～0:30 must end an hour after it starts, so 0:30 moves to
            // the next day. 1:30 lands two hours after 23:30, so starts before 4:00 move too.
            // 3:30～4:00 ends 4.5 hours after 23:30, and 3:45～4:15 crosses 4:00 yet still lasts 30
            // minutes.
            var channels = Parse(false, "Normal", 0,
                Row("23:30～0:30", "テレビ東西", "深夜", "c00", "1", ""),
                Row("1:30～2:00", "テレビ東西", "未明", "c00", "2", ""),
                Row("3:30～4:00", "テレビ東西", "明け方", "c00", "3", ""),
                Row("3:45～4:15", "さくらテレビ", "朝", "c01", "4", ""));

            var night = Find(channels, "深夜");
            Assert.Equal(TimeSpan.FromHours(1), night.EndTime - night.StartTime);
            Assert.Equal(TimeSpan.FromHours(2), Find(channels, "未明").StartTime - night.StartTime);
            var dawn = Find(channels, "明け方");
            Assert.Equal(TimeSpan.FromMinutes(30), dawn.EndTime - dawn.StartTime);
            Assert.Equal(TimeSpan.FromHours(4.5), dawn.EndTime - night.StartTime);
            var morning = Find(channels, "朝");
            Assert.Equal(TimeSpan.FromMinutes(30), morning.EndTime - morning.StartTime);
            // A page parsed with isBefore false is expected to give programmes whose IsFormer is
            // false.
            Assert.False(night.IsFormer);
        }
    }
}
