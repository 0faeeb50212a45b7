/*
 * Sets which HUD element groups are visible from a display mode, and in one tutorial mode which
 * buttons can be clicked, then passes the same mode on to a shared UI. The notifications, chat,
 * army and tooltip members read straight from the ISharedGameUi given to Initialize, so they and
 * SetDisplayMode need Initialize to have run first.
 */
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public class BaseUiController : UnityUiController, ISharedGameUi
    {
        [Header("Hideable hud elements")]
        [SerializeField]
        private GameObject[] _hudElements;

        [Header("Hide if realm not created")]
        [SerializeField]
        private GameObject[] _hideIfRealNotCreated;

        [SerializeField, Header("Hide in Tutorial2 world")]
        private GameObject[] _hideInTutorial2World;

        [SerializeField, Header("Not interactable buttons in Tutorial2 world")]
        private Button[] _notInteractableButtonsInTutorial2World;

        [SerializeField, Header("Hide in Tutorial3 world")]
        private GameObject[] _hideInTutorial3World;

        [Header("Always elements panel")]
        [SerializeField]
        private GameObject _hud;

        [Header("Tooltip")]
        [SerializeField]
        private GameCanvasSharedUiData _tooltipHolder;

        private ISharedGameUi _sharedUi;

        /// <summary>
        /// Also gives the shared tooltip to the tooltip holder, so tooltips on this canvas use the
        /// shared instance.
        /// </summary>
        protected void Initialize(Camera mainCamera, ISharedGameUi sharedUi)
        {
            MainCamera = mainCamera;
            _sharedUi = sharedUi;

            _tooltipHolder.Tooltip = sharedUi.Tooltip;
        }

        #region ISharedGameUi implementation

        public INotificationService Notifications { get { return _sharedUi.Notifications; } }
        public IChatService Chat { get { return _sharedUi.Chat; } }
        public IUiUnitViewManager ArmyManager { get { return _sharedUi.ArmyManager; } }
        public IUiTooltip Tooltip { get { return _sharedUi.Tooltip; } }

        public void SetDisplayMode(UiDisplayMode displayMode)
        {
            // Each mode changes only its own group and never resets the others, so visibility
            // builds up over calls. For example, Tutorial3 hides its group, and the group stays
            // hidden until WorldTutorial shows it again.
            switch (displayMode)
            {
                case UiDisplayMode.Free:
                    {
                        ChangeUiVisibility(_hudElements, false);
                        break;
                    }
                case UiDisplayMode.World:
                    {
                        ChangeUiVisibility(_hudElements, true);
                        break;
                    }
                case UiDisplayMode.RealmCreated:
                    {
                        ChangeUiVisibility(_hideIfRealNotCreated, true);
                        break;
                    }
                case UiDisplayMode.RealmNotCreated:
                    {
                        ChangeUiVisibility(_hideIfRealNotCreated, false);
                        break;
                    }
                case UiDisplayMode.FullHide:
                    {
                        _hud.SetActive(false);
                        break;
                    }
                case UiDisplayMode.Tutorial2:
                    {
                        ChangeUiVisibility(_hideInTutorial2World, false);
                        ChangeButtonsInteractable(_notInteractableButtonsInTutorial2World, false);
                        break;
                    }
                case UiDisplayMode.Tutorial3:
                    {
                        ChangeUiVisibility(_hideInTutorial3World, false);
                        break;
                    }
                case UiDisplayMode.WorldTutorial:
                    {
                        ChangeUiVisibility(_hideIfRealNotCreated, true);
                        ChangeUiVisibility(_hideInTutorial3World, true);
                        break;
                    }
            }
            // The shared UI gets the mode after the local groups have changed.
            _sharedUi.SetDisplayMode(displayMode);

            // This runs for every mode, so any mode other than FullHide turns the always-present
            // panel back on, and FullHide turns it off a second time.
            if (_hud != null)
                _hud.SetActive(displayMode != UiDisplayMode.FullHide);
        }

        #endregion

        private void ChangeUiVisibility(GameObject[] array, bool isVisible)
        {
            // A null array is ignored, and an empty one changes nothing.
            if (array == null)
            {
                return;
            }

            for (var i = 0; i < array.Length; ++i)
            {
                array[i].SetActive(isVisible);
            }
        }

        private void ChangeButtonsInteractable(Button[] buttons, bool interactable)
        {
            // Same null handling as ChangeUiVisibility; only the interactable flag changes, and
            // the buttons stay visible.
            if (buttons == null)
            {
                return;
            }

            for (var i = 0; i < buttons.Length; ++i)
            {
                buttons[i].interactable = interactable;
            }
        }
    }
}
