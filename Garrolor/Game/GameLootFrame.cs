/*
 * Flies a looted resource from its spawn point to a target UI element along a Bezier curve, after
 * an optional delay. When it arrives, it plays the target's scale animation and disposes itself.
 * The full Initialize places the base frame at the anchor, then builds the path in canvas space.
 * OnUpdate waits out the delay, then shows the resource and starts the move once.
 */
using Garrolor.Game;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using Animation = PrineFen.Foundation.Unity.Animation;

namespace Garrolor.Game
{
    public class GameLootFrame : GameMapLootFrame
    {
        [SerializeField]
        private BezierCurveMoveUiAnimation _moveAnimation;

        [ReadOnlyField]
        [SerializeField]
        private ScaleUiAnimation _scaleAnimation;

        private float _delay;
        private float _delayTimer;

        public override float Duration
        {
            get { return _moveAnimation.Duration; }
        }

        public void Initialize(GameUiController uiManager, Transform parent, Transform anchor, Transform targetTransform, Sprite resourceImage, int resourceCount, float delay) 
        {
            base.Initialize(uiManager, parent, anchor, resourceImage, resourceCount);
            Initialize(targetTransform, resourceImage, resourceCount, delay);
        }

        public override void Initialize(Transform targetTransform, Sprite resourceImage, int resourceCount, float delay)
        {
            base.Initialize(targetTransform, resourceImage, resourceCount, delay);

            // Requires a parent Canvas; its size turns the target's viewport coordinates into
            // canvas units.
            RectTransform currentRectTransform = GetComponent<RectTransform>();
            Canvas canvas = GetComponentInParent<Canvas>();
            RectTransform parentRect = canvas.GetComponent<RectTransform>();

            Vector2 startVScreenPoint = currentRectTransform.anchoredPosition;
            RectTransform endTransform = targetTransform.GetComponent<RectTransform>();
            Vector2 endVScreenPointSize, endVScreenPoint;
            UnityUiHelper.GetVieportCoordinates(endTransform, out endVScreenPointSize, out endVScreenPoint);

            // Half of this frame's height is always subtracted from the landing point. Half its
            // width is subtracted only when the target's width and height differ by more than 50,
            // so a 300×60 target gets the x offset and a 60×60 one does not.
            float offsetSizeY = currentRectTransform.sizeDelta.y * 0.5f;
            float offsetSizeX = Mathf.Abs(endTransform.sizeDelta.x - endTransform.sizeDelta.y) > 50 ? currentRectTransform.sizeDelta.x * 0.5f : 0;

            // For example, a viewport x of 0.9 on a canvas 1080 wide gives 972, minus any x
            // offset.
            Vector2 screenDestination = new Vector2(endVScreenPointSize.x * parentRect.sizeDelta.x - offsetSizeX,
                endVScreenPointSize.y * parentRect.sizeDelta.y - offsetSizeY);

            // The control point shares the destination's x and lies one eighth of the way up from
            // the start; a start at y=100 and a destination at y=900 put it at y=200.
            Vector2 serdingP1 = new Vector2(screenDestination.x , startVScreenPoint.y + (screenDestination.y - startVScreenPoint.y) / 8);

            // Stays null when the target has no ScaleUiAnimation, and then nothing plays on
            // arrival.
            _scaleAnimation = targetTransform.GetComponent<ScaleUiAnimation>();
            _delay = delay;

            _moveAnimation.Initialize(startVScreenPoint, serdingP1, screenDestination);
            // With a nonzero delay the resource stays hidden until OnUpdate starts the move.
            _lootedResource.gameObject.SetActive(delay == 0);
        }

        protected override void OnUpdate()
        {
            if (_moveAnimation.IsFinished)
            {
                if (_scaleAnimation != null)
                    _scaleAnimation.Play();
                Dispose();
                return;
            }

            // This branch returns every frame while the delay runs and after the move has begun,
            // so Play and the show step run only once. With a zero delay, the move starts on the
            // first update.
            if (_moveAnimation.IsStarted || _delayTimer < _delay)
            {
                _delayTimer += Time.deltaTime;
                return;
            }

            _lootedResource.gameObject.SetActive(true);
            _moveAnimation.Play();
        }

        protected override void OnUpdateFrame(Transform anchorTransform)
        {
        }
    }
}
