/*
 * Tests the non-public methods of ControllerParser by calling them through reflection on HTML
 * built in the shape the parser reads. In the body table, the second row holds tuner cells, the
 * third the operation cell, and the fourth a nested table of programmes on air. The tests check
 * tuner Id, Number and busy flag, the recording flag, and the programmes' channel link, name,
 * title, description and times. They also check that a page without the table, or no page at all,
 * gives null.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using ValviRel.ViewModels;
using Xunit;

namespace ValviRel.Tests
{
    /// <summary>
    /// コントローラーのページ（cnt?d=0.5 とチューナーごとのページ）の読み取り
    /// </summary>
    public class ControllerParserTests
    {
        /// <summary>
        /// A name that matches no method makes GetMethod return null and this line throw
        /// NullReferenceException. An exception raised inside the method arrives wrapped in
        /// TargetInvocationException.
        /// </summary>
        static object Call(string method, string page)
        {
            return typeof(ControllerParser).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new ControllerParser(), new object[] { page });
        }

        /// <summary>
        /// body の table: 2 行目にチューナー、3 行目に操作、4 行目に放送中の番組の表
        /// </summary>
        static string Page(string tuners, string operation, params string[] programmes)
        {
            return "<html><body><table><tr><td>コントローラー</td></tr>"
                + "<tr><td>チューナー</td>" + tuners + "</tr>"
                + "<tr><td>操作</td><td><a href=\"cnt?bt=1\">再生</a></td><td>" + operation + "</td></tr>"
                + "<tr><td><table><tr><td>選局</td><td>局</td><td>時間</td><td>番組</td><td>内容</td></tr>" + string.Concat(programmes) + "</table></td></tr>"
                + "</table></body></html>";
        }

        /// <summary>
        /// The href, cnt?s= plus the name, is what the test below expects as the tuner's Id. The
        /// colour decides the busy flag.
        /// </summary>
        static string TunerCell(string name, string color)
        {
            return string.Format("<td bgcolor=\"{0}\"><a href=\"cnt?s={1}\"><font>{1}</font></a></td>", color, name);
        }

        [Fact]
        public void コントローラー_二行目のセルからチューナーを読む()
        {
            // 選んでいるチューナーはリンクにならない
            var selected = "<td bgcolor=\"#ffffff\"><font>S2</font></td>";
            // The expected values show the rules: #fed8c6 and #ce9886 mean playing or recording
            // and #ffffff does not. The unlinked S2 cell gets the bare Id cnt.
            var page = Page(TunerCell("T1", "#ffffff") + TunerCell("T2", "#fed8c6") + TunerCell("S1", "#ce9886") + selected, "<a href=\"cnt?bt=0\">停止</a>");

            var tuners = ((IEnumerable)Call("getTunerInfoList", page)).Cast<object>().ToList();

            // The parser returns a plain IEnumerable, so each property is read by reflection. The
            // results follow the cells from left to right.
            Func<string, object[]> values = name => tuners.Select(t => t.GetType().GetProperty(name).GetValue(t)).ToArray();
            Assert.Equal(new object[] { "cnt?s=T1", "cnt?s=T2", "cnt?s=S1", "cnt" }, values("Id"));
            Assert.Equal(new object[] { "T1", "T2", "S1", "S2" }, values("Number"));
            Assert.Equal(new object[] { false, true, true, false }, values("IsPlayingOrRecording"));
        }

        [Fact]
        public void コントローラー_録画中と放送中の番組を読む()
        {
            var row = "<tr><td><a href=\"cnt?ch={0}\">選局</a></td><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td></tr>";
            // With 録画中 in the operation cell IsRecording is expected to be true. The final
            // assertion shows that a 停止 link there gives false.
            var page = Page(TunerCell("T1", "#ce9886"), "録画中",
                string.Format(row, "c00", "テレビ東西", "20:00～21:54", "ドラマ", "刑事"),
                string.Format(row, "c01", "さくらテレビ", "21:30～22:00", "ニュース", "今日の出来事"));

            var tuner = (Tuner)Call("parseTuner", page);

            Assert.True(tuner.IsRecording);
            Assert.Equal(new[] { "cnt?ch=c00", "cnt?ch=c01" }, tuner.CurrentPrograms.Select(p => p.ChannelId));
            Assert.Equal(new[] { "テレビ東西", "さくらテレビ" }, tuner.CurrentPrograms.Select(p => p.Channel.Name));
            var drama = tuner.CurrentPrograms[0];
            Assert.Equal("ドラマ", drama.Title);
            Assert.Equal("刑事", drama.Description);
            // Only the time of day is compared, so whatever date the parser attaches does not
            // matter. 20:00～21:54 gives start 20:00 and end 21:54.
            Assert.Equal(new TimeSpan(20, 0, 0), drama.StartTime.TimeOfDay);
            Assert.Equal(new TimeSpan(21, 54, 0), drama.EndTime.TimeOfDay);
            Assert.False(((Tuner)Call("parseTuner", Page(TunerCell("T1", "#fed8c6"), "<a href=\"cnt?bt=0\">停止</a>"))).IsRecording);
        }

        [Fact]
        public void コントローラー_チューナーの表のないページはnull()
        {
            // With no table at all, both methods are expected to return null rather than throw.
            var page = "<html><body><p>エラー</p></body></html>";

            Assert.Null(Call("getSelectedTuner", page));
            Assert.Null(Call("parseTuner", page));
            // 取れなかったページ
            Assert.Null(Call("parseTuner", null));
        }
    }
}
