/*
 * Checks that Reload on a reservation task and on a tuner copies a freshly read object into the
 * existing one, keeping the existing instances. Each test records the PropertyChanged names and
 * compares them, and the resulting state, with what Reload should announce.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValviRel.Parser;
using ValviRel.ViewModels;
using Xunit;

namespace ValviRel.Tests
{
    /// <summary>
    /// 予約リストとコントローラーの再読み込み: 今のものを残して、変わったところだけ知らせる
    /// </summary>
    public class ReloadTests
    {
        /// <summary>
        /// Set to 21:00 tomorrow when the class loads, so the program times are in the future
        /// whatever day the tests run.
        /// </summary>
        static readonly DateTime Tomorrow = DateTime.Now.Date.AddDays(1).AddHours(21);

        [Fact]
        public void 予約リストの再読み込み_変わったところだけ知らせる()
        {
            var device = new Device("PT2-T1");
            var program = new Program { Title = "ニュース", StartTime = Tomorrow, EndTime = Tomorrow.AddHours(1) };
            var task = new RecTask { Id = "1", Order = 1, Device = device, IsEnabled = true, Program = program };
            var changed = new List<string>();
            task.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // Device and Program are the same instances, yet Program is expected first among the
            // notifications, ahead of the changed IsEnabled and IsDuplicated.
            task.Reload(new RecTask { Id = "1", Order = 1, Device = device, IsEnabled = false, IsDuplicated = true, Program = program });

            Assert.Equal(new[] { "Program", "IsEnabled", "IsDuplicated" }, changed);
            Assert.False(task.IsEnabled);
        }

        static CurrentProgram onAir(string channel, string title)
        {
            return new CurrentProgram { Channel = new Channel(channel), Title = title, Description = "古い" };
        }

        [Fact]
        public void チューナーの再読み込み_同じ局の同じ番組は残し新しい番組を足す()
        {
            var tuner = new Tuner { IsPlaying = false };
            var kept = onAir("テレビ東西", "ニュース");
            tuner.CurrentPrograms.Add(kept);
            tuner.CurrentPrograms.Add(onAir("さくらテレビ", "ドラマ"));
            var changed = new List<string>();
            tuner.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            var fresh = new Tuner { IsPlaying = true };
            var freshProgram = onAir("テレビ東西", "ニュース");
            freshProgram.Description = "新しい";
            fresh.CurrentPrograms.Add(freshProgram);
            fresh.CurrentPrograms.Add(onAir("みなとテレビ", "映画"));

            // The テレビ東西 ニュース entry matches, so the same object stays and takes the new
            // Description; さくらテレビ is dropped, みなとテレビ appended, and only IsPlaying notifies.
            tuner.Reload(fresh);

            Assert.Equal(new[] { "IsPlaying" }, changed);
            Assert.Equal(new[] { "ニュース", "映画" }, tuner.CurrentPrograms.Select(p => p.Title));
            Assert.Same(kept, tuner.CurrentPrograms[0]);
            Assert.Equal("新しい", kept.Description);
        }
    }
}
