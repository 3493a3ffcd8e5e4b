/*
 * Tests the library side. It covers the watched-folder list round-tripping through its serialized
 * text and the size TsFile reports for a .ts file. It also covers how TakeDifference merges fresh
 * items into an observable collection, and which add and remove callbacks
 * ObservableCollectionWatcher makes. File tests use a temp path removed in finally.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using ValviRel.Helper;
using ValviRel.ViewModels;
using Xunit;

namespace ValviRel.Tests
{
    /// <summary>
    /// ライブラリ: 監視するフォルダと .ts ファイルの一覧
    /// </summary>
    public class LibraryTests
    {
        [Fact]
        public void 監視するフォルダ_保存して読み直すとパスとサブフォルダが戻る()
        {
            var folders = new[]
            {
                new TargetFolder { Path = @"D:\録画", IncludeSubdirectories = true },
                new TargetFolder { Path = "/rec", IncludeSubdirectories = false },
            };

            var read = TargetFolderList.Deserialize(TargetFolderList.Serialize(folders)).ToList();

            Assert.Equal(new[] { @"D:\録画", "/rec" }, read.Select(f => f.Path));
            Assert.Equal(new[] { true, false }, read.Select(f => f.IncludeSubdirectories));
            // Serialize is also given a lazy Where sequence, and only the folder with subfolders
            // comes back.
            var withSubfolders = TargetFolderList.Deserialize(TargetFolderList.Serialize(folders.Where(f => f.IncludeSubdirectories)));
            Assert.Equal(new[] { @"D:\録画" }, withSubfolders.Select(f => f.Path));
        }

        [Fact]
        public void 監視するフォルダ_フォルダの一覧でないデータは空の一覧()
        {
            // A Folder element with no data is expected to give an empty list rather than a folder
            // with default values.
            Assert.Empty(TargetFolderList.Deserialize("<Folders><Folder /></Folders>"));
        }

        [Fact]
        public void ライブラリの一覧_サイズはGBで長さが変わったときだけ知らせる()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ts");
            try
            {
                // The expected Size of 1.2 for 1,230,000,000 bytes, and of 2.0 later for
                // 2,000,000,000, fits bytes divided by 10^9 to one decimal place. Dividing by 2^30
                // would give 1.1 and 1.9.
                setLength(path, 1230000000);
                var file = new TsFile(path);
                var changed = new List<string>();
                file.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

                Assert.Equal(1.2, file.Size);
                // The length is unchanged, so Update must raise no notice.
                file.Update();
                Assert.Empty(changed);

                setLength(path, 2000000000);
                file.Update();
                // After the length changes, SizeMB is expected to be notified before Size.
                Assert.Equal(new[] { "SizeMB", "Size" }, changed);
                Assert.Equal(2.0, file.Size);
            }
            finally
            {
                File.Delete(path);
            }
        }

        static void setLength(string path, long length)
        {
            using (var stream = new FileStream(path, FileMode.OpenOrCreate))
            {
                stream.SetLength(length);
            }
        }

        [Fact]
        public void ライブラリの一覧_なくなったものを除き残るものを読み直し新しいものを足す()
        {
            var kept = "b";
            var target = new ObservableCollection<string> { "a", kept };
            var reloaded = new List<string>();

            // Items are matched by s.ToLower().GetHashCode(). "a" has no match and is removed, and
            // "b" matches "B", so the callback gets ("b", "B") and "b" stays the same object. "c"
            // is new and is added at the end.
            target.TakeDifference(new[] { "B", "c" }, (current, fresh) => reloaded.Add(current + fresh), s => s.ToLower().GetHashCode());

            Assert.Equal(new[] { "b", "c" }, target);
            Assert.Same(kept, target[0]);
            Assert.Equal(new[] { "bB" }, reloaded);
        }

        [Fact]
        public void 監視するフォルダ_あるもの足したもの変わったもので足す処理_除いたもので除く処理()
        {
            var present = new TargetFolder { Path = "/a" };
            var added = new TargetFolder { Path = "/b" };
            var folders = new ObservableCollection<TargetFolder> { present };
            var log = new List<string>();

            // The expected log traces the rules. Add is called for the item already present, for
            // each added item, and again when a contained folder's property changes. Removing
            // calls remove, and a change to a removed folder calls nothing. Clear calls remove for
            // each item, and changes after Clear call nothing.
            new ObservableCollectionWatcher<TargetFolder>().WatchObservableCollection(folders,
                f => log.Add("add " + f.Path), f => log.Add("remove " + f.Path));
            folders.Add(added);
            present.IncludeSubdirectories = true;
            folders.Remove(added);
            added.IncludeSubdirectories = true;
            folders.Clear();
            present.Path = "/c";

            Assert.Equal(new[] { "add /a", "add /b", "add /a", "remove /b", "remove /a" }, log);
        }
    }
}
