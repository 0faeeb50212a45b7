using System;

namespace Garrolor.Game
{
    /// <summary>
    /// Event arguments for an event connected with group frame actions.
    /// </summary>
    public class GroupFrameEventArgs : EventArgs
    {
        public int GroupId { get; set; }

        /// <summary>
        /// The frame action taken on the group identified by GroupId.
        /// </summary>
        public UnitGroupFrameActionId Action { get; set; }
    }
}
