/*
 * Declares the service contracts. They cover playing and deleting video files and listing the
 * watched folders, and refreshing and removing recording reservations, with an event for changes
 * the user makes. They also cover tuning the controller to a channel. IWorkspace describes the
 * documents the main window shows, each with a WPF view, a title and a preferences element.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ValviRel.Contracts.Models;

namespace ValviRel.Contracts.Services
{
    public interface ILibraryService
    {
        void PlayVideoFiles(IEnumerable<IVideoFile> files, bool onNewWindow = false);
        void DeleteVideoFiles(IEnumerable<IVideoFile> files);
        /// <summary>
        /// 監視するフォルダ
        /// </summary>
        IEnumerable<ITargetFolder> TargetFolders { get; }
    }

    public interface ISchedulerService
    {
        /// <summary>
        /// Returns nothing to await, so a caller learns the update has finished only through the
        /// finished callback, which may be left null.
        /// </summary>
        void UpdateAsync(Action finished = null);
        void RemoveRecTask(IRecTask recTask);
        /// <summary>
        /// 利用者の操作のあとで、予約が増えたり減ったりしたとき
        /// </summary>
        event Action<IRecTask> AddRecTaskSucceeded;
    }

    public interface IControllerService
    {
        void Update();
        bool PlayChannel(string channel);
    }

    public interface IProgramGuideService
    {
    }

    /// <summary>
    /// メインウィンドウのドキュメントになるもの
    /// </summary>
    public interface IWorkspace
    {
        FrameworkElement View { get; }
        string Title { get; }
        bool HasView { get; }
        FrameworkElement PreferencesElement { get; }
        void Update();
        void OnClose();
    }
}
