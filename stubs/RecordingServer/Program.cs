// 録画サーバーの代役（stand-in）。本物の録画サーバーは手に入らないので、ValviRel の ProgramGuideParser,
// RecTaskListParser, ControllerParser, TvRockWebClient, Controller が読み書きするページだけを、
// それらが読む形の Shift_JIS の HTML で出す。チャンネル、今日の 4:00 からの八日分の番組、予約、チューナーを
// メモリに持ち、予約の追加・削除やチューナーの操作で次に出すページが変わる。
// 起動: dotnet run --project stubs/RecordingServer [-- プレフィックス]（既定 http://localhost:8969/nobody/）
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace RecordingServer
{
    class Channel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// 番組表ページの b= の値。0 地上波, 1 BS, 2 CS
        /// </summary>
        public int Broadcasting { get; set; }
    }

    class Programme
    {
        public string Id { get; set; }
        public Channel Channel { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int Genre { get; set; }
    }

    class Reservation
    {
        public string Id { get; set; }
        public Programme Programme { get; set; }
        public Tuner Device { get; set; }
    }

    class Tuner
    {
        public string Name { get; set; }
        /// <summary>
        /// BS と CS を受けるチューナー。そうでなければ地上波
        /// </summary>
        public bool IsSatellite { get; set; }
        public bool IsPlaying { get; set; }
        public Channel Channel { get; set; }
    }

    class Server
    {
        static readonly string[] Genres = { "ニュース／報道", "スポーツ", "情報／ワイドショー", "ドラマ", "音楽", "バラエティ", "映画", "アニメ／特撮", "ドキュメンタリー／教養", "劇場／公演", "趣味／教育", "福祉" };
        static readonly int[] Lengths = { 30, 60, 45, 90, 60, 120, 30 };
        static readonly int[] HourSpans = { 3, 4, 6, 8, 12, 24 };
        static readonly string[] StateNames = { "x", "z", "y", "w", "b", "os", "h" };

        readonly Encoding _shiftJis = Encoding.GetEncoding("Shift_JIS");
        readonly string _basePath;
        readonly List<Channel> _channels = new List<Channel>();
        readonly List<Tuner> _tuners = new List<Tuner>();
        readonly List<Programme> _programmes = new List<Programme>();
        readonly List<Reservation> _reservations = new List<Reservation>();
        /// <summary>
        /// 番組表ページの表示の状態。引数を持つ now のリクエストで変わる
        /// </summary>
        readonly Dictionary<string, int> _states = new Dictionary<string, int> { { "x", 0 }, { "z", 0 }, { "y", 0 }, { "w", 0 }, { "b", 4 }, { "os", 0 }, { "h", 12 } };
        Tuner _selectedTuner;
        DateTime _day;
        int _lastProgrammeId;
        int _lastReservationId;

        public Server(string basePath)
        {
            _basePath = basePath;
            var names = new[] { new[] { "テレビ東西", "さくらテレビ", "みなとテレビ" }, new[] { "ＢＳひかり", "ＢＳそら", "ＢＳうみ" }, new[] { "ＣＳえいが", "ＣＳすぽーつ", "ＣＳおんがく" } };
            for (var b = 0; b < names.Length; b++)
            {
                for (var i = 0; i < names[b].Length; i++)
                {
                    _channels.Add(new Channel { Id = "c" + b + i, Name = names[b][i], Broadcasting = b });
                }
            }
            foreach (var name in new[] { "T1", "T2", "S1", "S2" })
            {
                var tuner = new Tuner { Name = name, IsSatellite = name.StartsWith("S") };
                tuner.Channel = _channels.First(c => (c.Broadcasting != 0) == tuner.IsSatellite);
                _tuners.Add(tuner);
            }
            _selectedTuner = _tuners[0];
        }

        /// <summary>
        /// 番組表の一日は 4:00 から翌 4:00。日が変わったら、その日から八日分の番組を作り直す。
        /// </summary>
        void makeProgrammes()
        {
            var now = DateTime.Now;
            var day = now.Date.AddHours(now.Hour < 4 ? -20 : 4);
            if (day == _day)
            {
                return;
            }
            _day = day;
            _programmes.Clear();
            for (var c = 0; c < _channels.Count; c++)
            {
                var start = day;
                for (var n = c; start < day.AddDays(8); n++)
                {
                    var end = start.AddMinutes(Lengths[n % Lengths.Length]);
                    if (end > day.AddDays(8))
                    {
                        end = day.AddDays(8);
                    }
                    var genre = n % Genres.Length;
                    // Listings here are generated from the Lengths and Genres tables and repeat in
                    // a fixed cycle, so titles and descriptions are made up, unlike a real
                    // recording server, whose listings come from the broadcast guide data it
                    // receives.
                    _programmes.Add(new Programme
                    {
                        Id = (++_lastProgrammeId).ToString(),
                        Channel = _channels[c],
                        StartTime = start,
                        EndTime = end,
                        Genre = genre,
                        Title = Genres[genre] + "の時間 " + (n - c + 1),
                        Description = string.Format("{0}で{1:H:mm}から{2}分の{3}の番組", _channels[c].Name, start, (end - start).TotalMinutes, Genres[genre]),
                    });
                    start = end;
                }
            }
        }

        public void Handle(HttpListenerContext context)
        {
            makeProgrammes();
            var path = context.Request.Url.AbsolutePath.Substring(_basePath.Length);
            var query = HttpUtility.ParseQueryString(context.Request.Url.Query);
            string html;
            if (path == "")
            {
                html = guidePage("番組表", query, false);
            }
            else if (path == "now")
            {
                html = now(query);
            }
            else if (path == "list")
            {
                html = listPage();
            }
            else if (path == "cnt")
            {
                html = controller(query);
            }
            else
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                return;
            }
            var bytes = _shiftJis.GetBytes(html);
            context.Response.ContentType = "text/html; charset=Shift_JIS";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        #region 番組表（now）

        string now(NameValueCollection query)
        {
            if (query["r"] == "1")
            {
                addReservation(query["c"], query["e"]);
            }
            else if (query["r"] == "2")
            {
                _reservations.RemoveAll(r => r.Id == query["i"]);
            }
            foreach (var name in StateNames)
            {
                int value;
                if (int.TryParse(query[name], out value))
                {
                    _states[name] = value;
                }
            }
            return guidePage("番組表", query, true);
        }

        void addReservation(string channelId, string programmeId)
        {
            var programme = _programmes.FirstOrDefault(p => p.Id == programmeId && p.Channel.Id == channelId);
            if (programme == null || _reservations.Any(r => r.Programme == programme))
            {
                return;
            }
            // 時間の重ならないデバイスを選ぶ。なければ最初のデバイスに重ねる（重複）
            var devices = _tuners.Where(t => t.IsSatellite == (programme.Channel.Broadcasting != 0)).ToList();
            var device = devices.FirstOrDefault(d => !_reservations.Any(r => r.Device == d && overlaps(r.Programme, programme))) ?? devices[0];
            // A reservation here is only an entry in this in-memory list and nothing is recorded
            // when its time comes, unlike a real recording server.
            _reservations.Add(new Reservation { Id = (++_lastReservationId).ToString(), Programme = programme, Device = device });
        }

        static bool overlaps(Programme a, Programme b)
        {
            return a.StartTime < b.EndTime && b.StartTime < a.EndTime;
        }

        bool isDuplicated(Reservation reservation)
        {
            return _reservations.Any(r => r != reservation && r.Device == reservation.Device && overlaps(r.Programme, reservation.Programme));
        }

        /// <summary>
        /// body の一つ目の table に表示の状態、最後から二つ目の table に番組の行。
        /// t があれば t 時から h 時間のうちに始まる番組、なければ今日の番組。j が 0 から 11 ならそのジャンルの番組だけ。
        /// byBroadcasting なら、表示の状態の b の放送（4 は全て）の番組だけ。
        /// </summary>
        string guidePage(string title, NameValueCollection query, bool byBroadcasting)
        {
            var programmes = _programmes.AsEnumerable();
            int genre;
            if (int.TryParse(query["j"], out genre) && genre < Genres.Length)
            {
                programmes = programmes.Where(p => p.Genre == genre);
            }
            int hour;
            if (int.TryParse(query["t"], out hour))
            {
                var from = _day.AddHours(hour);
                programmes = programmes.Where(p => from <= p.StartTime && p.StartTime < from.AddHours(_states["h"]));
            }
            else
            {
                programmes = programmes.Where(p => p.StartTime < _day.AddDays(1));
            }
            if (byBroadcasting)
            {
                programmes = programmes.Where(p => _states["b"] == 4 || p.Channel.Broadcasting == _states["b"]);
            }

            var html = new StringBuilder();
            html.Append("<html><head><title>").Append(title).Append("</title></head><body>");
            html.Append("<table><tr><td><table><tr><td>").Append(title).Append("（録画サーバーの代役）</td></tr></table></td>");
            html.AppendFormat("<td><table><tr><td>{0:M月d日}</td></tr></table></td>", _day);
            html.Append("<td><table><tr><td>");
            html.Append(option("番組表表示", "x=0", _states["x"] == 0));
            html.Append(option("リスト表示", "x=1", _states["x"] == 1));
            html.Append(option(_states["z"] == 1 ? "デバイス別予約" : "予約順", "z=" + (1 - _states["z"]), false));
            html.Append(option(new[] { "番組内容表示", "番組内容一部表示", "番組内容非表示" }[_states["y"] % 3], "y=" + (_states["y"] + 1) % 3, false));
            html.Append(option(new[] { "番組詳細表示", "番組詳細一部表示", "番組詳細非表示" }[_states["w"] % 3], "w=" + (_states["w"] + 1) % 3, false));
            html.Append(option("全て", "b=4", _states["b"] == 4));
            html.Append(option("地上波", "b=0&os=0", _states["b"] == 0 && _states["os"] == 0));
            html.Append(option("BS", "b=1", _states["b"] == 1));
            html.Append(option("CS", "b=2", _states["b"] == 2));
            html.Append(option("ワンセグ", "b=0&os=1", _states["b"] == 0 && _states["os"] == 1));
            html.Append(option("その他", "b=3", _states["b"] == 3));
            html.Append("</td></tr></table></td><td><table><tr><td>");
            foreach (var span in HourSpans)
            {
                html.Append(option(span + "時間", "h=" + span, _states["h"] == span));
            }
            html.Append("</td></tr></table></td></tr></table>");

            html.Append("<table>");
            foreach (var p in programmes.OrderBy(p => p.StartTime).ThenBy(p => _channels.IndexOf(p.Channel)))
            {
                var reservation = _reservations.FirstOrDefault(r => r.Programme == p);
                html.AppendFormat("<tr><td>{0:H:mm}～{1:H:mm}</td><td>{2}</td><td>", p.StartTime, p.EndTime, encode(p.Channel.Name));
                if (reservation == null)
                {
                    html.Append(encode(p.Title));
                }
                else
                {
                    html.AppendFormat("<a href=\"now?i={0}\">{1}</a>{2}", reservation.Id, encode(p.Title), isDuplicated(reservation) ? " 重複" : "");
                }
                html.Append("</td><td>");
                if (reservation != null)
                {
                    html.AppendFormat("<a href=\"now?r=2&i={0}\">取消</a> ", reservation.Id);
                }
                html.AppendFormat("<a href=\"now?r=1&c={0}&e={1}\">予約</a></td><td>{2}</td></tr>", p.Channel.Id, p.Id, encode(p.Description));
            }
            html.Append("</table>");
            html.Append("<table><tr><td><a href=\"list\">予約リスト</a> <a href=\"cnt\">コントローラー</a></td></tr></table>");
            html.Append("</body></html>");
            return html.ToString();
        }

        /// <summary>
        /// 今の状態の項目はリンクにしない
        /// </summary>
        static string option(string text, string argument, bool isActive)
        {
            return isActive ? "<small>" + text + "</small>" : "<a href=\"now?j=12&" + argument + "\"><small>" + text + "</small></a>";
        }

        #endregion

        #region 予約リスト（list）

        /// <summary>
        /// /html/body/table[1]/tr[3]/td[1]/table[1] に予約の表。一行目は見出し
        /// </summary>
        string listPage()
        {
            var html = new StringBuilder();
            html.Append("<html><head><title>予約リスト</title></head><body><table>");
            html.Append("<tr><td>予約リスト（録画サーバーの代役）</td></tr><tr><td><a href=\"now\">番組表</a></td></tr><tr><td><table>");
            html.Append("<tr><td>順</td><td>有効</td><td></td><td>デバイス</td><td></td><td></td><td></td><td></td><td>日時</td><td>局</td><td>番組</td></tr>");
            var order = 0;
            foreach (var r in _reservations.OrderBy(r => r.Programme.StartTime))
            {
                var p = r.Programme;
                var time = string.Format("{0}月{1}日({2}) {3:H:mm}～{4:HH:mm}", p.StartTime.Month, p.StartTime.Day, "日月火水木金土"[(int)p.StartTime.DayOfWeek], p.StartTime, p.EndTime);
                if (isDuplicated(r))
                {
                    time = "<font color=\"#f86878\">" + time + "</font>";
                }
                html.AppendFormat("<tr><td>{0}</td><td>○</td><td></td><td>{1}</td><td></td><td></td><td></td><td></td><td>{2}</td><td>{3}</td><td><a href=\"now?i={4}\">{5}</a></td></tr>",
                    ++order, r.Device.Name, time, encode(p.Channel.Name), r.Id, encode(p.Title));
            }
            html.Append("</table></td></tr></table></body></html>");
            return html.ToString();
        }

        #endregion

        #region コントローラー（cnt）

        /// <summary>
        /// チューナーがいま録画している予約。なければ null
        /// </summary>
        Reservation recording(Tuner tuner)
        {
            var now = DateTime.Now;
            // Recording is judged only from the clock and the reservation's times, and no tuner
            // captures anything, unlike a real recording server, where a tuner records the
            // broadcast.
            return _reservations.FirstOrDefault(r => r.Device == tuner && r.Programme.StartTime <= now && now < r.Programme.EndTime);
        }

        bool isRecording(Tuner tuner)
        {
            return recording(tuner) != null;
        }

        /// <summary>
        /// s= でチューナーを選び、bt=1 と bt=0 で選んだチューナーを再生・停止し、ch= でそのチャンネルに切り替える。
        /// 録画中のチューナーは切り替えない。
        /// </summary>
        string controller(NameValueCollection query)
        {
            var tuner = _tuners.FirstOrDefault(t => t.Name == query["s"]);
            if (tuner != null)
            {
                _selectedTuner = tuner;
            }
            if (query["bt"] != null)
            {
                // Play and stop only set this flag, and no video is received or sent anywhere,
                // unlike a real tuner.
                _selectedTuner.IsPlaying = query["bt"] == "1";
            }
            var channel = _channels.FirstOrDefault(c => c.Id == query["ch"]);
            if (channel != null && (channel.Broadcasting != 0) == _selectedTuner.IsSatellite && !isRecording(_selectedTuner))
            {
                _selectedTuner.Channel = channel;
            }

            var html = new StringBuilder();
            html.Append("<html><head><title>コントローラー</title></head><body><table>");
            var onAir = recording(_selectedTuner);
            html.AppendFormat("<tr><td>コントローラー（録画サーバーの代役） {0}: {1}{2}</td></tr>", _selectedTuner.Name,
                encode(onAir != null ? onAir.Programme.Channel.Name : _selectedTuner.Channel.Name), onAir != null ? " 録画中" : _selectedTuner.IsPlaying ? " 再生中" : "");
            // 2 行目: チューナー。使用中は色を付ける。選んだチューナーはリンクにしないが、d= の一覧では全部リンクにする
            html.Append("<tr><td>チューナー</td>");
            foreach (var t in _tuners)
            {
                var color = isRecording(t) ? "#ce9886" : t.IsPlaying ? "#fed8c6" : "#ffffff";
                var name = "<font>" + t.Name + "</font>";
                if (t != _selectedTuner || query["d"] != null)
                {
                    name = "<a href=\"cnt?s=" + t.Name + "\">" + name + "</a>";
                }
                html.AppendFormat("<td bgcolor=\"{0}\">{1}</td>", color, name);
            }
            html.Append("</tr>");
            // 3 行目: 選んだチューナーの操作。録画中は停止のリンクがない
            html.Append("<tr><td>操作</td><td><a href=\"cnt?bt=1\">再生</a></td><td>");
            html.Append(isRecording(_selectedTuner) ? "録画中" : "<a href=\"cnt?bt=0\">停止</a>");
            html.Append("</td></tr>");
            // 4 行目: 選んだチューナーで見られるチャンネルと、いま放送中の番組
            html.Append("<tr><td><table><tr><td>選局</td><td>局</td><td>時間</td><td>番組</td><td>内容</td></tr>");
            var now = DateTime.Now;
            foreach (var p in _programmes.Where(p => (p.Channel.Broadcasting != 0) == _selectedTuner.IsSatellite && p.StartTime <= now && now < p.EndTime))
            {
                html.AppendFormat("<tr><td><a href=\"cnt?ch={0}\">選局</a></td><td>{1}</td><td>{2:H:mm}～{3:H:mm}</td><td>{4}</td><td>{5}</td></tr>",
                    p.Channel.Id, encode(p.Channel.Name), p.StartTime, p.EndTime, encode(p.Title), encode(p.Description));
            }
            html.Append("</table></td></tr></table></body></html>");
            return html.ToString();
        }

        #endregion

        static string encode(string text)
        {
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }
    }

    class Program
    {
        static void Main(string[] args)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var prefix = args.Length > 0 ? args[0] : "http://localhost:8969/nobody/";
            var server = new Server(new Uri(prefix).AbsolutePath);
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("録画サーバーの代役: " + prefix);
            while (true)
            {
                var context = listener.GetContext();
                Console.WriteLine(context.Request.RawUrl);
                try
                {
                    server.Handle(context);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
            }
        }
    }
}
