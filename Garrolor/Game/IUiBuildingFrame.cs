using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    /// <summary>
    /// Interface of the UI frame that shows current task of building.
    /// </summary>
    public interface IUiBuildingFrame : IUnityUiFrame
    {
        /// <summary>
        /// Refreshes the frame from the given building task.
        /// </summary>
        void UpdateFrame(Task task);
    }
}
