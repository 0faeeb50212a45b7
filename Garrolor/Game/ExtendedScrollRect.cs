using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    /// <summary>A scroll rect told when the size of its content changed.</summary>
    public class ExtendedScrollRect : ScrollRect
    {
        /// <summary>Lays the content out again at once, so the scroll works with its new size.</summary>
        public void UpdateContent()
        {
            if (content != null)
            {
                // Rebuilds now rather than at the end of the frame, so scroll bounds read right
                // after this call fit the new content.
                LayoutRebuilder.ForceRebuildLayoutImmediate(content);
            }
        }
    }
}
