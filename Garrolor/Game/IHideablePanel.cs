/*
 * A panel that can be shown and hidden and reports its container state.
 */
using UnityEngine;

namespace Garrolor.Game
{
    public interface IHideablePanel
    {
        void Show();
        void Hide();
        ContainerStateId Stat { get; }
    }
}
