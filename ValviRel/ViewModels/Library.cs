/*
 * Keeps a live list of .ts video files found in the user's target folders and launches an external
 * player for them, exported through MEF as ILibraryService. The constructor loads the folders from
 * settings and calls StartWatch, which rescans every folder into TsFiles on the UI dispatcher and
 * then rebuilds one FileSystemWatcher per existing folder. Changes reported for TargetFolders
 * repeat that step. Watcher events either refresh a single known file through the path map or
 * trigger a full rescan. Playback passes either one file or a written m3u playlist, and the
 * finalizer saves the folders back to settings and deletes those playlists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.IO;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.ComponentModel.Composition;
using ValviRel.Contracts.Services;
using ValviRel.Contracts.Models;
using ValviRel.Helper;
using System.Windows.Threading;

namespace ValviRel.ViewModels
{
    [Export(typeof(ILibraryService))]
    public class Library : ViewModelBase, ILibraryService
    {
        /// <summary>
        /// UI dispatcher captured at construction. Rescans run through it because TsFiles backs the
        /// bound list and watcher events arrive on other threads.
        /// </summary>
        Dispatcher _handlerDispatcher;
        List<FileSystemWatcher> _watchers;
        /// <summary>
        /// Full path to TsFile, used by watcher_Changed to find the instance a change event refers
        /// to.
        /// </summary>
        Dictionary<string, TsFile> _tsFileMap;
        /// <summary>
        /// Backing list for VideoFiles, changed only inside reloadTsFiles on the dispatcher thread.
        /// </summary>
        ObservableCollection<IVideoFile> TsFiles;

        public ObservableCollection<TargetFolder> TargetFolders { get; private set; }

        public Library()
        {
            _watchers = new List<FileSystemWatcher>();
            _tsFileMap = new Dictionary<string, TsFile>();
            _autoList = new List<string>();
            TsFiles = new ObservableCollection<IVideoFile>();
            VideoFiles = new ReadOnlyObservableCollection<IVideoFile>(TsFiles);
            // Application.Current is dereferenced directly, so this needs a running WPF
            // application.
            _handlerDispatcher = System.Windows.Application.Current.Dispatcher;
            TargetFolders = new ObservableCollection<TargetFolder>();
            var xml = ValviRel.Properties.Settings.Default.TargetFolders;
            if (!String.IsNullOrEmpty(xml))
            {
                var items = TargetFolderList.Deserialize(xml);
                foreach (var item in items) TargetFolders.Add(item);
            }
            // When nothing is saved, or the saved list is empty, one default TargetFolder is
            // added, so the list starts with at least one entry.
            if (TargetFolders.Count == 0) TargetFolders.Add(new TargetFolder());

            // Both callbacks call StartWatch, so any change reported for TargetFolders leads to a
            // full rescan and new watchers.
            new ObservableCollectionWatcher<TargetFolder>().WatchObservableCollection(TargetFolders,
                item => { StartWatch(); },
                item => { StartWatch(); }
            );
            StartWatch();
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the object, so the moment folders are
        /// saved and playlists removed is not fixed. Playlists that cannot be deleted are left in
        /// place without notice.
        /// </summary>
        ~Library()
        {
            var xml = TargetFolderList.Serialize(TargetFolders);
            ValviRel.Properties.Settings.Default.TargetFolders = xml;
            ValviRel.Properties.Settings.Default.Save();

            foreach (var autoPath in _autoList)
            {
                if (File.Exists(autoPath))
                {
                    try
                    {
                        File.Delete(autoPath);
                    }
                    catch (Exception)
                    { }
                }
            }
        }

        /// <summary>
        /// Rescans first, then disposes all old watchers before creating new ones, so no watcher
        /// for a removed folder keeps firing. A folder whose path does not exist at this moment
        /// gets no watcher and is not picked up until StartWatch runs again.
        /// </summary>
        void StartWatch()
        {
            reloadTsFiles();
            _watchers.ForEach(w => { w.Dispose(); });
            _watchers.Clear();
            foreach (var folder in TargetFolders)
            {
                if (Directory.Exists(folder.Path))
                {
                    var watcher = createWatcher();
                    watcher.Path = folder.Path;
                    watcher.IncludeSubdirectories = folder.IncludeSubdirectories;
                    _watchers.Add(watcher);
                    // Enabled only after Path and IncludeSubdirectories are set, so it starts on
                    // the intended tree.
                    watcher.EnableRaisingEvents = true;
                }
            }
        }
        
        FileSystemWatcher createWatcher()
        {
            var watcher = new FileSystemWatcher();
            watcher.NotifyFilter =
                NotifyFilters.FileName |
                NotifyFilters.DirectoryName |
                NotifyFilters.Size |
                NotifyFilters.LastWrite |
                NotifyFilters.LastAccess;
            watcher.Filter = "";

            // Changed, Created and Deleted share one handler; watcher_Changed tells them apart by
            // ChangeType.
            watcher.Changed += watcher_Changed;
            watcher.Created += watcher_Changed;
            watcher.Deleted += watcher_Changed;
            watcher.Renamed += watcher_Renamed;
            return watcher;
        }

        private void reloadTsFiles()
        {
            // Invoke blocks a calling watcher thread until the scan finishes on the UI thread;
            // called from the UI thread it runs inline.
            _handlerDispatcher.Invoke(new Action(() =>
            {
                List<TsFile> files = new List<TsFile>();
                foreach (var folder in TargetFolders)
                {
                    if (Directory.Exists(folder.Path))
                    {
                        // The enumeration is lazy, so the folder is actually read during AddRange.
                        var folderFiles = EnumerateSubDirFiles(folder.Path, folder.IncludeSubdirectories);
                        files.AddRange(folderFiles);
                    }
                }

                // TsFiles is reconciled against the fresh scan here; TsFile equality by full path
                // lets an instance from this scan match one already in the list.
                SetsHelper.TakeDifference<IVideoFile>(TsFiles, files,
                    (oldFile, newFile) => { /* Nothing */ },
                    null
                    );
                // Map entries are added or replaced here but never removed. Watcher threads read
                // the map, so it is written under its lock.
                lock (_tsFileMap)
                {
                    foreach (var file in TsFiles.OfType<TsFile>())
                    {
                        _tsFileMap[file.FullName] = file;
                    }
                }

            }));
        }

        public event Action<TsFile> FileAdded;

        public void Play(TsFile tsFile)
        {
            Play(tsFile, false);
        }

        public void Play(TsFile tsFile, bool onNewWindow = false)
        {
            // Returns without doing anything when the configured player executable does not exist.
            var exec = new FileInfo(ValviRel.Properties.Settings.Default.TVTestExecPath);
            if (exec == null || !exec.Exists) return;

            if (ValviRel.Properties.Settings.Default.AutoListPlay)
            {
                var laterFiles = new List<IVideoFile>();
                // Only files created strictly later than the chosen one are queued, so the chosen
                // file itself and files with the same creation time are left out.
                foreach (var current in TsFiles.Where(t => t.CreationTime > tsFile.CreationTime))
                {
                    laterFiles.Add(current);
                }
                var sortedList = laterFiles.ToArray();

                // Oldest first. For example, with the chosen file at 10:00 and others at 09:00,
                // 11:00 and 10:30, the playlist is the chosen file, then 10:30, then 11:00.
                Array.Sort(sortedList, (ts1, ts2) => ts1.CreationTime.CompareTo(ts2.CreationTime));
                PlayVideoFiles(new TsFile[] { tsFile }.Concat(sortedList), onNewWindow);
            }
            else
            {
                playFile(tsFile.FullName, onNewWindow);
            }
        }

        public void PlayVideoFiles(IEnumerable<IVideoFile> tsFiles, bool onNewWindow = false)
        {
            // The playlist goes in the current working directory under a new GUID name, so two
            // plays never share a file.
            var autoListPath = Directory.GetCurrentDirectory() + "\\AutoList" + Guid.NewGuid() + ".m3u";
            // Recorded before the file is written, so the finalizer also tries to remove a
            // playlist whose write failed.
            _autoList.Add(autoListPath);
            var autoListFileInfo = new FileInfo(autoListPath);

            try
            {
                using (var file = autoListFileInfo.CreateText())
                {
                    file.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
                    foreach (var ts in tsFiles)
                    {
                        file.WriteLine(ts.FullName);
                    }
                }
                playFile(autoListPath, onNewWindow);
            }
            catch (System.IO.IOException)
            {
                Views.Toast.MakeText("プレイリスト用のファイルを作成できません").Show(4000);
            }
        }

        /// <summary>
        /// Most recently started player process, shared by the background tasks under _processLock.
        /// </summary>
        Process _process;
        readonly object _processLock = new object();

        /// <summary>
        /// Paths of playlists written by PlayVideoFiles, deleted in the finalizer.
        /// </summary>
        List<string> _autoList;

        private void playFile(string filePath, bool onNewWindow = false)
        {
            var exec = new FileInfo(ValviRel.Properties.Settings.Default.TVTestExecPath);
            // Does nothing when either the file or the player is missing, and callers get no
            // feedback.
            if (File.Exists(filePath) && exec != null && exec.Exists)
            {
                var execParams = onNewWindow ? ValviRel.Properties.Settings.Default.TVTestExecParamsNew : ValviRel.Properties.Settings.Default.TVTestExecParams;

                // Arguments are the configured parameters followed by the path in double quotes,
                // so a path with spaces stays one argument.
                var processStartInfo = new ProcessStartInfo(exec.FullName, execParams + " \"" + filePath + "\"");
                Task.Factory.StartNew(() =>
                    {
                        // One play at a time, so two quick plays cannot both start a player.
                        lock (_processLock)
                        {
                            // Unless a new window is wanted, a previous player that is still
                            // running is asked to close its main window and given up to 2 seconds
                            // before the next one starts. With onNewWindow the old player keeps
                            // running and only the reference is replaced.
                            if (!onNewWindow && _process != null && !_process.HasExited)
                            {
                                _process.CloseMainWindow();
                                _process.WaitForExit(2000);
                            }
                            _process = Process.Start(processStartInfo);
                        }
                    });
            }
        }

        /// <summary>
        /// Each file is deleted on its own; a failure shows its message as a toast and the loop
        /// continues. The list is not edited here: for files in watched folders, the Deleted event
        /// triggers a rescan.
        /// </summary>
        public void DeleteVideoFiles(IEnumerable<IVideoFile> tsFiles)
        {
            // Takes a snapshot so the input is fully read before any file is removed.
            foreach (var file in tsFiles.ToArray())
            {
                if (File.Exists(file.FullName))
                {
                    try
                    {
                        File.Delete(file.FullName);
                    }
                    catch (Exception ex)
                    {
                        Views.Toast.MakeText(ex.Message).Show(4000);
                    }
                }
            }
        }

        /// <summary>
        /// Lazy enumeration of files ending in ".ts" (case-sensitive), recursing into subfolders
        /// when includeSubs is set. A folder that may not be read is skipped.
        /// </summary>
        public IEnumerable<TsFile> EnumerateSubDirFiles(string dirPath, bool includeSubs)
        {
            FileInfo[] files;
            try
            {
                files = new DirectoryInfo(dirPath).GetFiles();
            }
            catch (UnauthorizedAccessException)
            {
                System.Console.WriteLine("Catch unauthorized access to a folder");
                // Ends only this folder's enumeration; when reached through recursion, the parent
                // goes on with its next subfolder.
                yield break;
            }
            foreach (var file in files)
            {
                string filePath = null;
                try
                {
                    if (file.FullName.EndsWith(".ts")) filePath = file.FullName;
                }
                catch (UnauthorizedAccessException)
                {
                    System.Console.WriteLine("Catch unauthorized access to a file");
                }
                if (filePath == null) continue;
                yield return new TsFile(file.FullName);
            }
            if (includeSubs)
            {
                foreach (var subDir in new DirectoryInfo(dirPath).EnumerateDirectories())
                {
                    string subPath = null;
                    try
                    {
                        subPath = subDir.FullName;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        System.Console.WriteLine("Catch unauthorized access to a file");
                    }
                    if (subPath == null) continue;
                    // The recursive call passes includeSubs through, so the whole tree below is
                    // searched.
                    foreach (var childFile in EnumerateSubDirFiles(subPath, includeSubs))
                    {
                        yield return childFile;
                    }
                }
            }
        }

        private void watcher_Renamed(object sender, RenamedEventArgs e)
        {
            reloadTsFiles();
        }

        /// <summary>
        /// A Changed event for a listed file only refreshes that file's size notifications, without
        /// a rescan. Created and Deleted events, and changes to unlisted paths such as directories
        /// or new files, rebuild the whole list.
        /// </summary>
        private void watcher_Changed(object sender, FileSystemEventArgs e)
        {
            TsFile file = null;
            // Read under the same lock reloadTsFiles writes with, since this runs on a watcher
            // thread.
            lock (_tsFileMap)
            {
                _tsFileMap.TryGetValue(e.FullPath, out file);
            }
            if (e.ChangeType == WatcherChangeTypes.Changed)
            {
                if (file != null)
                {
                    file.Update();
                }
                else
                {
                    reloadTsFiles();
                }
            }
            else
            {
                reloadTsFiles();
            }
        }

        /// <summary>
        /// Same as Play, but keeps any running player and uses the new-window parameters.
        /// </summary>
        public void PlayWithNewWindow(TsFile tsFile)
        {
            Play(tsFile, true);
        }

        /// <summary>
        /// Read-only view over TsFiles, so consumers see rescans but cannot edit the list.
        /// </summary>
        public ReadOnlyObservableCollection<IVideoFile> VideoFiles { get; private set; }

        /// <summary>
        /// Exposes the same collection to the interface as ITargetFolder items.
        /// </summary>
        IEnumerable<ITargetFolder> ILibraryService.TargetFolders
        {
            get { return TargetFolders; }
        }
    }
}
