/*
 * Checks that RecTaskListParser reads reservation tasks from a Shift_JIS list page. ListPage wraps
 * rows made by Row in the nested-table layout the parser walks, with a header row first. Each test
 * passes that stream to Parse and checks the tasks it yields.
 */
using System.IO;
using System.Linq;
using System.Text;
using ValviRel.Parsers;
using Xunit;

namespace ValviRel.Tests
{
    /// <summary>
    /// 予約リスト（list ページ）の読み取り
    /// </summary>
    public class RecTaskListParserTests
    {
        /// <summary>
        /// list ページの形: body の最初の table の3行目のセルの中に予約の表がある
        /// </summary>
        internal static Stream ListPage(params string[] rows)
        {
            // The header row has eleven cells, matching where Row puts its values: order, enabled,
            // device at index 3, time at 8, channel at 9 and the linked title at 10.
            var html = "<html><body><table><tr><td>ヘッダー</td></tr><tr><td>メニュー</td></tr><tr><td><table>"
                + "<tr><td>順</td><td>有効</td><td></td><td>デバイス</td><td></td><td></td><td></td><td></td><td>日時</td><td>局</td><td>番組</td></tr>"
                + string.Concat(rows)
                + "</table></td></tr></table></body></html>";
            // The page is handed over as Shift_JIS bytes, so the Japanese assertions hold only if
            // Parse decodes it that way.
            return new MemoryStream(Encoding.GetEncoding("Shift_JIS").GetBytes(html));
        }

        internal static string Row(string order, string enabled, string device, string time, string channel, string title, string id)
        {
            // The id appears only in the title link's query (now?i=), so the tests show Id comes
            // from the href; the blank cells keep the other values under their header columns.
            return string.Format("<tr><td>{0}</td><td>{1}</td><td></td><td>{2}</td><td></td><td></td><td></td><td></td><td>{3}</td><td>{4}</td><td><a href=\"now?i={6}\">{5}</a></td></tr>",
                order, enabled, device, time, channel, title, id);
        }

        [Fact]
        public void 予約リスト_ShiftJISのページから予約を読む()
        {
            var page = ListPage(
                Row("1", "○", "PT2-S1", "12月14日(月) 21:00～21:54", "ＮＨＫ総合", "ニュース９", "123"),
                Row("2", "×", "PT2-T1", "12月15日(火) 9:30～10:00", "ＢＳ日テレ", "朝の番組", "124"));

            var tasks = new RecTaskListParser().Parse(page).ToList();

            Assert.Equal(2, tasks.Count);
            var first = tasks[0];
            Assert.Equal("123", first.Id);
            Assert.Equal(1, first.Order);
            Assert.True(first.IsEnabled);
            Assert.Equal("PT2-S1", first.Device.Name);
            Assert.Equal("ニュース９", first.Program.Title);
            Assert.Equal("ＮＨＫ総合", first.Program.Channel.Name);
            Assert.Equal(new System.TimeSpan(21, 0, 0), first.Program.StartTime.TimeOfDay);
            Assert.Equal(new System.TimeSpan(21, 54, 0), first.Program.EndTime.TimeOfDay);
            Assert.Equal(14, first.Program.StartTime.Day);
            Assert.False(tasks[1].IsEnabled);
            Assert.Equal("124", tasks[1].Id);
        }

        [Fact]
        public void 予約リスト_日付をまたぐ番組と重複の印と局のない行()
        {
            // The span 23:30～00:30 ends before it starts, so the end is expected on the 15th with
            // a one-hour length; the font tag around the time is expected to set IsDuplicated.
            var page = ListPage(
                Row("1", "○", "PT2-T1", "<font color=\"#f86878\">12月14日(月) 23:30～00:30</font>", "テレビ東西", "深夜の番組", "5"),
                Row("2", "○", "PT2-T1", "12月15日(火) 9:30～10:00", "", "局のない行", "6"));

            // The second row has an empty channel cell and is expected to be left out, so only one
            // task comes back.
            var task = Assert.Single(new RecTaskListParser().Parse(page));

            Assert.Equal(new System.TimeSpan(1, 0, 0), task.Program.EndTime - task.Program.StartTime);
            Assert.Equal(15, task.Program.EndTime.Day);
            Assert.True(task.IsDuplicated);
        }

        [Fact]
        public void 予約リスト_表のないページからは何も読まない()
        {
            // With no nested table, Parse is expected to yield nothing rather than throw.
            var page = new MemoryStream(Encoding.GetEncoding("Shift_JIS").GetBytes("<html><body><p>エラー</p></body></html>"));

            Assert.Empty(new RecTaskListParser().Parse(page));
        }
    }
}
