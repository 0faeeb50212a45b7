/*
 * Base for loot popups. It shows a signed resource amount with its icon, and calls the subclass's
 * OnUpdate from Unity's Update only after the value-setting Initialize has run. The first
 * Initialize places the frame at its anchor; the second fills in the value and enables the
 * updates.
 */
using Garrolor.Game;
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation.Unity;
using Animation = PrineFen.Foundation.Unity.Animation;

namespace Garrolor.Game
{
    public abstract class GameMapLootFrame : UnityUiFrame, IUiLootFrame
    {
        [SerializeField]
        protected ResourceValueBehaviour _lootedResource;

        bool _isInitialized;

        public abstract float Duration { get; }

        public virtual void Initialize(GameUiController uiManager, Transform parent, Transform anchor, Sprite resourceImage, int resourceCount)
        {
            Initialize(uiManager, parent, anchor);
            SetAnchorPosition(anchor.position);
        }

        public virtual void Initialize(Transform targetTransform, Sprite resourceImage, int resourceCount, float delay)
        {
            // Mathf.Sign returns 1 for zero, so a zero amount is treated as a gain.
            float resourceSign = Mathf.Sign(resourceCount);
            bool isPlus = resourceSign > 0;
            // The format gives "+5" for 5, "-3" for -3 and "0" for zero.
            _lootedResource.SetValue(string.Format("{0}", resourceCount.ToString("+#;-#;0")), isPlus);
            _lootedResource.Icon.sprite = resourceImage;
            _isInitialized = true;
        }

        protected abstract void OnUpdate();

        #region Unity
        /// <summary>
        /// Update runs every frame, but it does nothing before initialization, so subclasses never
        /// see unset fields.
        /// </summary>
        private void Update()
        {
            if (_isInitialized)
            {
                OnUpdate();
            }
        }
        #endregion
    }
}
