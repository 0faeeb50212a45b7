/*
 * Base for UI elements tied to a UnityUiController: visibility maps to the GameObject's own active
 * flag, and disposing unregisters the element and destroys its GameObject.
 */
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    public abstract class UnityUiControl : UnityDisposableBehaviour, IUnityUiControl
    {
        [SerializeField, ReadOnlyField] private UnityUiController _uiManager;

        public bool Visible
        {
            // this != null uses Unity's null check, which holds for a destroyed component, so a
            // destroyed control reads as hidden and ignores writes.
            get { return this != null && gameObject.activeSelf; }
            set { if (this != null) gameObject.SetActive(value); }
        }

        protected void Initialize(UnityUiController manager)
        {
            _uiManager = manager;
        }

        // UnityDisposableBehaviour

        protected override void Dispose(bool disposing)
        {
            // Clearing the reference makes a second Dispose skip the controller.
            if (_uiManager != null)
            {
                _uiManager.ReleaseControl(this);
                _uiManager = null;
            }

            if (this != null)
            {
                // Destroy takes effect at the end of the frame, so deactivating first hides the
                // object at once.
                gameObject.SetActive(false);
                Destroy(gameObject);
            }
        }
    }
}
