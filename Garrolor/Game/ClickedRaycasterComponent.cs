/*
 * Exposes a parameterless click event backed by a private delegate. Callers raise it through
 * InvokeComponentClicked, which does nothing when no handler is attached, and OnDestroy drops
 * every handler.
 */
using UnityEngine;

namespace Garrolor.Game
{
    public class ClickedRaycasterComponent : MonoBehaviour
    {
        # region
        private System.Action _componentClicked;


        public event System.Action ComponentClicked
        {
            add
            {
                _componentClicked += value;
            }

            remove
            {
                _componentClicked -= value;
            }
        }


        /// <summary>
        /// Call this method instead of using ComponentClicked.Invoke()
        /// </summary>
        public void InvokeComponentClicked()
        {
            if (_componentClicked != null)
            {
                _componentClicked();
            }
        }

        #endregion

        void OnDestroy()
        {
            _componentClicked = null;
        }
    }

}
