/*
 * One flying purchase icon. Initialize converts the target into an anchored position on the
 * canvas, with aspect-dependent offsets when the canvas scaler matches width and height equally.
 * It then sets up a Bezier move from the current position, through a control point, to that
 * target. Play starts the move. Update waits for it to finish, then plays the target's
 * ScaleUiAnimation if there is one and hides the item, restoring its start position so it can play
 * again.
 */
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation.Unity;

// ReSharper disable once CheckNamespace
namespace Garrolor.Game
{
    [RequireComponent(typeof(BezierCurveMoveUiAnimation), typeof(RectTransform))]
    class StorePurchaseAnimationItem : MonoBehaviour
    {
        [SerializeField]
        [ReadOnlyField]
        private Vector2 _startPosition;

        [SerializeField] private BezierCurveMoveUiAnimation _moveAnimation;
        [SerializeField]
        [ReadOnlyField]
        private ScaleUiAnimation _scaleAnimation;
        [SerializeField] private RectTransform _rectTransorm;

        private float _delay;
        private float _delayTimer;
        private bool _isPlaying;

        public float Duration { get { return _moveAnimation.Duration; } }

        public void Initialize(Transform targetTransform, Canvas canvas, float delay)
        {
            Vector2 anchored0 = _rectTransorm.anchoredPosition;

            // Calculate targetTransform on canvas anchored position
            RectTransform cubeTarget = targetTransform.GetComponent<RectTransform>();
            Vector3[] worldCorners = new Vector3[4];

            CanvasScaler canvasScaler = canvas.gameObject.GetComponent<CanvasScaler>();

            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 0 is
            // the target's bottom-left corner.
            cubeTarget.GetWorldCorners(worldCorners);

            Vector2 cubeTargetPosition = UnityUiHelper.GetUiAnchorPosition(canvas.worldCamera, canvas, worldCorners[0]);


            //if reference resolution match mode is width and height            
            if (canvasScaler.matchWidthOrHeight == 0.5f)
            {
                cubeTargetPosition = UnityUiHelper.GetUiAnchorPosition(canvas.worldCamera, canvas, targetTransform.position);
                if (Camera.main.aspect < 1.4f)
                {
                    cubeTargetPosition = new Vector2(cubeTargetPosition.x - cubeTarget.sizeDelta.x * 0.5f, cubeTargetPosition.y - cubeTarget.sizeDelta.y * 0.5f);
                }
                else if (Camera.main.aspect < 1.65f)
                {
                    cubeTargetPosition = new Vector2(cubeTargetPosition.x - 100, cubeTargetPosition.y + 89.794f);
                }
                else
                {
                    cubeTargetPosition = new Vector2(cubeTargetPosition.x, cubeTargetPosition.y + 140.376f);
                }
            }

            // Calculate anchored2 position
            Vector2 anchored2 = new Vector2(cubeTargetPosition.x,
                anchored0.y + (cubeTargetPosition.y - anchored0.y) / 8.0f);

            // Null when the target has no ScaleUiAnimation; Update then only hides the item.
            _scaleAnimation = targetTransform.GetComponent<ScaleUiAnimation>();

            _delay = delay;

            _moveAnimation.Initialize(anchored0, anchored2, cubeTargetPosition);

            _startPosition = anchored0;
        }

        public void Play()
        {
            _isPlaying = true;
            _moveAnimation.Play();
        }

        private void Update()
        {
            if (!_isPlaying)
            {
                return;
            }

            // Finished moves trigger the scale and hide. An unstarted move starts once the delay
            // has passed. Otherwise time keeps accumulating.
            if (_moveAnimation.IsFinished)
            {
                if (_scaleAnimation != null)
                {
                    _scaleAnimation.Play();
                }
                
                Hide();
            }
            else if (!_moveAnimation.IsStarted && _delayTimer >= _delay)
            {
                _moveAnimation.Play();
            }
            else
            {
                _delayTimer += Time.deltaTime;
            }
        }

        /// <summary>
        /// Unity editor callback that fills the references from this object's own components.
        /// </summary>
        private void Reset()
        {
            _rectTransorm = GetComponent<RectTransform>();
            _moveAnimation = GetComponent<BezierCurveMoveUiAnimation>();
        }

        private void Hide()
        {
            _moveAnimation.Stop();
            _isPlaying = false;
            // Restores the start position so the next Play begins from the same point.
            _rectTransorm.anchoredPosition = _startPosition;
            gameObject.SetActive(false);
        }
    }
}
