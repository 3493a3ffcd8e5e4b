/*
 * Declares the broadcast-type enum and the read-only model interfaces passed between services and
 * views. A program carries its title, start and end times and channel, and a recording task points
 * to one program. A video file exposes its name, full path and creation time. ITargetFolder and
 * IProgramGuide have no members.
 */
using System;

namespace ValviRel.Contracts.Models
{
    /// <summary>
    /// 放送の種類。Ground, BS, CS の値は番組表ページの b= の値。
    /// </summary>
    public enum Broadcasting
    {
        Ground = 0,
        BS = 1,
        CS = 2,
        /// <summary>
        /// デジタル放送の全て
        /// </summary>
        ALL = 4,
        /// <summary>
        /// All and Digital are other names for ALL. ALL is 4 rather than 3, so it is not Ground, BS
        /// and CS OR'd together (0 | 1 | 2 = 3).
        /// </summary>
        All = ALL,
        Digital = ALL,
        /// <summary>
        /// 地上波だけ
        /// </summary>
        なし = Ground,
    }

    public interface IChannel
    {
        string Name { get; }
    }

    public interface IProgram
    {
        string Title { get; }
        DateTime StartTime { get; }
        DateTime EndTime { get; }
        IChannel Channel { get; }
    }

    public interface IRecTask
    {
        string Id { get; }
        IProgram Program { get; }
    }

    public interface IDevice
    {
        string Name { get; }
    }

    public interface IVideoFile
    {
        string Name { get; }
        string FullName { get; }
        DateTime CreationTime { get; }
    }

    public interface ITargetFolder
    {
    }

    public interface IProgramGuide
    {
    }
}
