using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    /// <summary>
    /// The frame used for simple text indication near some element.
    /// </summary>
    public interface IUiSimpleTextFrame : IUnityUiFrame
    {
        void SetText(string text);

        /// <summary>
        /// Text and color are set by separate calls.
        /// </summary>
        void SetColor(Color color);
    }
}
