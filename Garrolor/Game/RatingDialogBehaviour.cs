/*
 * Fills and controls a scrolling rating table of player rows and reward panels. The owning state
 * adds rows and reward panels in display order. A running count of reward panels is passed to each
 * row, and panels pick their chest icon by that count. A separate player view, one for world mode
 * and one for global mode, is pinned to the top or bottom of the viewport whenever the player's
 * own row in the list is scrolled out of sight, and hidden when that row is visible. Scrolling to
 * the bottom raises RatingScrollReachedBottom.
 */
using System;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class RatingDialogBehaviour : GarrolorBehaviour<RatingDialogState>
    {
        [SerializeField, Header("Top players")]
        private RatingTableCaptionBehaviour _worldRatingCaption;
        [SerializeField]
        private RatingTableCaptionBehaviour _globalRatingCaption;
        [SerializeField]
        private Text _subcation;
        [SerializeField, Header("Content")]
        private ExtendedScrollRect _scrollRect;
        [SerializeField]
        private Transform _contentRoot;
        [SerializeField]
        private UserRatingInfoBehaviour _worldRatingContentPrefab;
        [SerializeField]
        private UserRatingInfoBehaviour _globalRatingContentPrefab;
        [SerializeField]
        private UserRatingInfoBehaviour _playerRatingViewWorld;
        [SerializeField]
        private UserRatingInfoBehaviour _playerRatingViewGlobal;
        [SerializeField]
        private RatingRewardsBehaviour _rewardPrefab;
        [SerializeField]
        private Scrollbar _ratingTableScroll;
        [SerializeField]
        private GameObject _waitLoadingAnimation;
        [SerializeField, Header("Chest Icons")]
        private Sprite[] _chestIcons;
        [SerializeField, Header("Localization")]
        private Text _captionText;
        [SerializeField]
        private Text _noContentText;
        
        /// <summary>
        /// Backing delegate behind the explicit event accessors, invoked directly when the
        /// scrollbar value reaches 0.
        /// </summary>
        private Action _ratingScrollReachedBottom;

        public event Action RatingScrollReachedBottom
        {
            add { _ratingScrollReachedBottom += value; }
            remove { _ratingScrollReachedBottom -= value; }
        }

        /// <summary>
        /// Number of reward panels created so far; rows added afterwards receive it, so a row added
        /// after the second panel is passed 2.
        /// </summary>
        private int _rewardPanelsAdded;
        private UserRatingInfoBehaviour _playerRatingInstance;
        /// <summary>
        /// Pinned player view chosen by AddPlayerRatingInfo. It must be set before a player row is
        /// added, or before the table is scrolled with content present, since both paths
        /// dereference it.
        /// </summary>
        private UserRatingInfoBehaviour _playerRatingView;
        private float _contentLayoutTopOffset;
        private float _contentTopBorder;
        private float _prefabHalfHeight;

        public void AddPlayerRatingInfo(RatingDialogViewModeId viewMode, int place, UserRankInfo rankInfo, Sprite avatar)
        {
            _playerRatingView = viewMode == RatingDialogViewModeId.GlobalRating ? _playerRatingViewGlobal : _playerRatingViewWorld;
            _playerRatingView.Initialize(rankInfo.Name, rankInfo.Level, place, rankInfo.PvpRating, rankInfo.Rating, avatar, _rewardPanelsAdded, true);
        }

        public void AddUserRatingInfo(RatingDialogViewModeId viewMode, int place, UserRankInfo rankInfo, Sprite avatar, bool isPlayer)
        {
            // The default value of the mode enum selects the world prefab, and any other value
            // selects the global one.
            var prefab = viewMode == default(RatingDialogViewModeId) ? _worldRatingContentPrefab : _globalRatingContentPrefab;
            var contentItem = Instantiate(prefab);
            _scrollRect.UpdateContent();
            contentItem.Initialize(rankInfo.Name, rankInfo.Level, place, rankInfo.PvpRating, rankInfo.Rating, avatar, _rewardPanelsAdded, isPlayer);
            contentItem.transform.SetParent(_contentRoot, false);
            contentItem.gameObject.SetActive(true);

            // The player's own row is remembered so its position can be compared with the
            // viewport, and the pinned view is refreshed with the same data.
            if (isPlayer)
            {
                _playerRatingInstance = contentItem;
                _playerRatingView.Initialize(rankInfo.Name, rankInfo.Level, place, rankInfo.PvpRating, rankInfo.Rating, avatar, _rewardPanelsAdded, true);
                UpdatePlayerViewPosition();
            }

            _noContentText.gameObject.SetActive(false);
        }

        public RatingRewardsBehaviour AddRewardPanel()
        {
            var contentItem = Instantiate(_rewardPrefab);
            // The index is clamped to the last icon, so with 3 icons the fourth and later panels
            // reuse icon 2; the array must not be empty.
            var icon = _chestIcons[Mathf.Clamp(_rewardPanelsAdded, 0, _chestIcons.Length - 1)];
            _scrollRect.UpdateContent();
            contentItem.SetChestIcon(icon);
            contentItem.transform.SetParent(_contentRoot, false);
            contentItem.gameObject.SetActive(true);
            _rewardPanelsAdded++;
            return contentItem;
        }

        public void SetupTableCaption(RatingDialogViewModeId viewMode)
        {
            _worldRatingCaption.gameObject.SetActive(viewMode == RatingDialogViewModeId.RealmRating);
            _globalRatingCaption.gameObject.SetActive(viewMode == RatingDialogViewModeId.GlobalRating);
        }

        public void SetTableSubcaption(string text)
        {
            _subcation.text = text;
        }

        public void SetWaitingAnimationActive(bool isActive)
        {
            _waitLoadingAnimation.SetActive(isActive);
            // The scroll rect is disabled while loading, so the table cannot be scrolled until
            // loading ends.
            _scrollRect.enabled = !isActive;
        }

        public void SetCaption(string captionText)
        {
            _captionText.text = captionText;
        }

        private void Awake()
        {
            VerticalLayoutGroup layout = _contentRoot.gameObject.GetComponent<VerticalLayoutGroup>();
            // The half height is taken from the global pinned view and used for both views; the
            // top border threshold is fixed at 1.
            var prefabRectTransform = _playerRatingViewGlobal.transform as RectTransform;
            _contentLayoutTopOffset = layout.padding.top;
            _prefabHalfHeight = prefabRectTransform.rect.height * 0.5f;
            _contentTopBorder = 1f;
        }

        private void Start()
        {
            _ratingTableScroll.onValueChanged.AddListener(OnRatingTableScrollValueChanged);
            _noContentText.text = "rating_dialog.no_content_text".Localized();
        }

        private void OnRatingTableScrollValueChanged(float value)
        {
            // An exact value of 0 is treated as the bottom of the table.
            if (value == 0 && _ratingScrollReachedBottom != null)
            {
                _ratingScrollReachedBottom();
            }
            
            UpdatePlayerViewPosition();
        }

        private void UpdatePlayerViewPosition()
        {
            // Does nothing until at least one row or panel is in the content.
            if (_contentRoot.childCount > 0)
            {
                RectTransform contentRectTransform = _contentRoot as RectTransform;
                var prefabRectTransform = _playerRatingView.transform as RectTransform;

                RectTransform contentParentRectTransform = contentRectTransform.parent as RectTransform;
                // Position of the pinned view when docked at the bottom; for example, a viewport
                // height of 600 and a half height of 40 give -560.
                var bottomBorderPosition = -(contentParentRectTransform.rect.height - _prefabHalfHeight);

                RectTransform instanceRectTransform = _playerRatingInstance == null ? null : _playerRatingInstance.transform as RectTransform;
                // Vertical position of the player's row relative to the viewport top; with no
                // player row it equals the bottom border, which pins the view at the bottom. For
                // example, content y 300, row y -200, half height 40 and padding 10 give 150,
                // which is above the top border of 1, so the view is pinned at the top.
                var isVisiblePosition = instanceRectTransform == null ? bottomBorderPosition : contentRectTransform.anchoredPosition.y + instanceRectTransform.anchoredPosition.y + _prefabHalfHeight + _contentLayoutTopOffset;
                if (isVisiblePosition > _contentTopBorder)
                {
                    _playerRatingView.gameObject.SetActive(true);
                    var viewTransform = _playerRatingView.transform as RectTransform;
                    // The view keeps its x and is docked half a row below the viewport top.
                    viewTransform.anchoredPosition = new Vector2(prefabRectTransform.anchoredPosition.x, -_prefabHalfHeight);
                }
                else if (isVisiblePosition < bottomBorderPosition + _prefabHalfHeight)
                {
                    // Below the bottom border plus half a row, for example under -520 with the
                    // numbers above, the row is off the bottom edge and the view is docked at
                    // -560.
                    _playerRatingView.gameObject.SetActive(true);
                    var viewTransform = _playerRatingView.transform as RectTransform;
                    viewTransform.anchoredPosition = new Vector2(prefabRectTransform.anchoredPosition.x, bottomBorderPosition);
                }
                else
                {
                    // Between the two borders the list row itself is visible, so the pinned copy
                    // is hidden.
                    _playerRatingView.gameObject.SetActive(false);
                }
            }
        }
    }
}
