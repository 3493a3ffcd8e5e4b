/*
 * Tests Channel.Reload, which merges a freshly parsed channel into the current one. A program with
 * the same title and times is expected to stay the same object and keep its selection, while
 * taking the fresh values. A program whose times differ is expected to be replaced. Reservations
 * are matched by Id: the existing task object survives with fresh values, and one missing from the
 * fresh data is dropped.
 */
using System;
using System.Collections.Generic;
using ValviRel.Parser;
using ValviRel.ViewModels;
using Xunit;

namespace ValviRel.Tests
{
    /// <summary>
    /// 番組表の再読み込み: 新しく読んだチャンネルで、今のチャンネルを置き換えずに更新する
    /// </summary>
    public class ChannelTests
    {
        static readonly DateTime Start = new DateTime(2026, 12, 14, 21, 0, 0);

        static Program NewProgram(string title, int hours, string description)
        {
            return new Program { Title = title, StartTime = Start, EndTime = Start.AddHours(hours), Description = description };
        }

        [Fact]
        public void 番組表の再読み込み_同じ番組は残して新しい内容を受け取る()
        {
            var current = new Channel("ＮＨＫ総合");
            var kept = NewProgram("ニュース", 1, "古い説明");
            kept.IsSelected = true;
            current.Programs.Add(kept);
            var changed = new List<string>();
            // IsSelected was set before subscribing, so it is not recorded. Title and times are
            // unchanged, and the expected list shows that only Id, Description and Genre raise
            // notices, in that order.
            kept.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            var fresh = new Channel("ＮＨＫ総合");
            var parsed = NewProgram("ニュース", 1, "新しい説明");
            parsed.Id = "42";
            parsed.Genre = 3;
            fresh.Programs.Add(parsed);

            current.Reload(fresh);

            Assert.Same(kept, Assert.Single(current.Programs));
            Assert.Equal("新しい説明", kept.Description);
            Assert.Equal("42", kept.Id);
            Assert.Equal(3, kept.Genre);
            Assert.True(kept.IsSelected);
            Assert.Equal(new[] { "Id", "Description", "Genre" }, changed);
        }

        [Fact]
        public void 番組表の再読み込み_時間の違う番組は入れ替え予約はIdで合わせる()
        {
            var current = new Channel("ＮＨＫ総合");
            current.Programs.Add(NewProgram("ニュース", 1, null));
            var task = new RecTask { Id = "7", Order = 1, Program = NewProgram("ニュース", 1, null) };
            current.RecTasks.Add(task);
            // Id 8 has no match in the fresh channel, so it is expected to be gone after Reload.
            current.RecTasks.Add(new RecTask { Id = "8" });

            var fresh = new Channel("ＮＨＫ総合");
            // Two hours instead of one, so this counts as a different program rather than an
            // update of the current one.
            var longer = NewProgram("ニュース", 2, null);
            fresh.Programs.Add(longer);
            var freshTask = new RecTask { Id = "7", Order = 2, Program = longer };
            fresh.RecTasks.Add(freshTask);

            current.Reload(fresh);

            Assert.Same(longer, Assert.Single(current.Programs));
            Assert.Same(task, Assert.Single(current.RecTasks));
            Assert.Equal(2, task.Order);
        }
    }
}
