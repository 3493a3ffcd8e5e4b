// 動画プレイヤーの代役（stand-in）。本物のプレイヤーは手に入らないので、設定 TVTestExecPath でこれを指すと、
// ValviRel が渡すプレイヤーの引数とファイル（.m3u のプレイリストでもよい）を受け取り、再生するはずのファイルを
// 順に標準出力と、この実行ファイルの横の VideoPlayer.log に書いて終わる。
// 起動: dotnet run --project stubs/VideoPlayer -- [引数...] ファイル
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VideoPlayer
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("再生するファイルがありません");
                return 1;
            }
            var path = args[args.Length - 1];
            var lines = new List<string>();
            lines.Add(DateTime.Now + " 引数: " + string.Join(" ", args.Take(args.Length - 1)));
            var files = new List<string>();
            if (Path.GetExtension(path).Equals(".m3u", StringComparison.OrdinalIgnoreCase) && File.Exists(path))
            {
                // 空の行と # で始まる行は飛ばす。相対パスはプレイリストのフォルダから
                foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
                {
                    files.Add(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), line));
                }
            }
            else
            {
                files.Add(path);
            }
            for (var i = 0; i < files.Count; i++)
            {
                lines.Add(string.Format("{0}: {1}{2}", i + 1, files[i], File.Exists(files[i]) ? "" : "（見つからない）"));
            }
            // Nothing is played: the files are only listed here and in the log, whereas a real
            // player would open and play them.
            foreach (var line in lines)
            {
                Console.WriteLine(line);
            }
            File.AppendAllLines(Path.Combine(AppContext.BaseDirectory, "VideoPlayer.log"), lines);
            return 0;
        }
    }
}
