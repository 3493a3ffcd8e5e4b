/*
 * Tests RactDB, which stores named objects such as a channel order in an XML file, and RockUrl,
 * which builds the server address of each page. Each file test uses a fresh temp path and deletes
 * it in finally, so runs share no state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using ValviRel.Models;
using Xunit;

namespace ValviRel.Tests
{
    /// <summary>
    /// 番組表のチャンネルの順番とサーバーのアドレス
    /// </summary>
    public class GuideTests
    {
        [Fact]
        public void チャンネルの順番_保存したファイルを読み直すと戻る()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                RactDB.Open(path).PutObject("地上波チャンネル", new[] { "テレビ東西", "さくらテレビ" }).Save();

                // The value is read back through deserialize on the path, not from the object Open
                // returned, so it must have gone through the file.
                var read = RactDB.deserialize(path);

                Assert.Equal(new[] { "テレビ東西", "さくらテレビ" }, (string[])read["地上波チャンネル"]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void チャンネルの順番_書けない値は例外で知らせファイルを閉じる()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                var 自分を含む一覧 = new List<object>();
                // A list that contains itself cannot be serialized, so Save is expected to throw
                // SerializationException.
                自分を含む一覧.Add(自分を含む一覧);

                Assert.Throws<SerializationException>(() => RactDB.Open(path).PutObject("壊れた値", 自分を含む一覧).Save());

                // Opening with FileShare.None throws IOException if Save left its handle open, so
                // this checks that the file was closed despite the exception.
                using (File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void チャンネルの順番_読めないファイルは空から始める()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                // Truncated XML, for which deserialize is expected to give an empty result instead
                // of throwing.
                File.WriteAllText(path, "<Dictionary>壊れた");

                Assert.Empty(RactDB.deserialize(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void サーバーのアドレス_機能ごとのページ()
        {
            var url = new RockUrl("http://localhost:8969/nobody/");
            // Select is lazy, so MainFunction is set and GetUri read one value at a time only when
            // Assert.Equal enumerates pages. The expected pages follow the enum order: now, list,
            // kws, kwl.
            var pages = Enum.GetValues(typeof(RockUrl.RockFunction)).Cast<RockUrl.RockFunction>().Select(f =>
            {
                url.MainFunction = f;
                return url.GetUri().ToString();
            });

            Assert.Equal(new[] { "now", "list", "kws", "kwl" }.Select(p => "http://localhost:8969/nobody/" + p), pages);
        }
    }
}
