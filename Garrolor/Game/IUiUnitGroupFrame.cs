/*
 * Frame shown for a group of units. SetGroupInfo is paired with the read-only GroupId and
 * GroupHeight. Other setters push count, task, progress, remaining time, debug data and user name.
 */
using System;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    /// <summary>
    /// The frame for a group of units with specific information.
    /// </summary>
    public interface IUiUnitGroupFrame : IUnityUiFrame
    {
        int GroupId { get; }

        float GroupHeight { get; }

        void SetGroupInfo(int groupId, float groupHeight);

        /// <summary>
        /// Takes a UnitGroupFrameModeId.
        /// </summary>
        UnitGroupFrameModeId Mode { get; set; }

        void SetUnitCount(int count);

        void SetUnitTask(UnitTaskTypeId task);

        void SetProgress(float progress);

        void SetProgressTime(TimeSpan timeLeft);

        void SetDebugInfo(UnitGroup group);

        void SetUserName(string name);
    }
}
