/*
 * Places an auto-battle menu in world space between two anchors and passes its button click to the
 * map view controller. Initialize must run before any update or click, because it stores the
 * battle, the second anchor and the controller. On each frame update both anchors are raised by
 * the same height, and the menu is set at a point on the line between them. Once the battle's
 * preparation has ended, that point moves higher and further toward the second anchor.
 */
using Garrolor.Game;
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using Animation = PrineFen.Foundation.Unity.Animation;


namespace Garrolor.Game
{
    class GameAutoBattleFrame : UnityUiFrame
    {
        [SerializeField]
        private GameObject _menuFrame;

        private GameUiController_MapView _parentController;

        private UnitBattle _unitBattle;
        private Transform _secondAnchor;

        public void Initialize(GameUiController uiManager, Transform parent, Transform anchor, Transform secondAnchor, UnitBattle unitBattle)
        {
            Initialize(uiManager, parent, anchor);
            _unitBattle = unitBattle;
            this._secondAnchor = secondAnchor;
            // Holds a value only when the controller's MapView is a GameUiController_MapView; any
            // other type leaves this field null.
            _parentController = uiManager.MapView as GameUiController_MapView;
            // The last sibling is drawn after the others under the same parent, so the menu
            // renders above its siblings.
            this.transform.SetAsLastSibling();
        }



        public void OnAutoBattleButtonClicked()
        {
            // Clicks are ignored until the battle reports it is initialized.
            if (_unitBattle.IsInitialized)
            {
                _parentController.OnAutoBattleButtonClicked(_unitBattle.Id);
            }
        }

        protected override void OnUpdateFrame(Transform anchorTransform)
        {

            bool isPreparationEnded = _unitBattle.PreparationEnded;


            Transform anchorOne = anchorTransform;
            // Before preparation ends, each point sits 2.2 above its anchor; after it ends, 3.2
            // above.
            float yOffset = isPreparationEnded ? 1.2f : 0.2f;
            Vector3 pos1 = new Vector3(anchorOne.position.x, anchorOne.position.y + 2f + yOffset, anchorOne.position.z);
            Vector3 pos2 = new Vector3(_secondAnchor.position.x, _secondAnchor.position.y + 2f + yOffset, _secondAnchor.position.z);


            // The lerp factor picks the midpoint before preparation ends and three quarters of the
            // way toward the second anchor after; with anchors at x=0 and x=4, that gives x=2,
            // then x=3.
            float lerpedLen = isPreparationEnded ? 0.75f : 0.5f;
            Vector3 lerpedPos = Vector3.Lerp(pos1, pos2, lerpedLen);


            if (_menuFrame != null)
            {
                SetAnchorPosition(_menuFrame.transform, lerpedPos);
            }
        }
    }
}
