/*
 * View for the cancel/destroy popup: it holds a received and a lost resource grid, captions and
 * confirm/close buttons, and forwards button clicks through the ConfirButtonClciked and
 * CloseButtonClicked actions. The owning state adds resource icons one at a time and then calls
 * UpdateSize. UpdateSize sets the height from whether anything is lost and the width from how many
 * items the larger grid holds, clamped between the minimum and maximum width. A grid that grows
 * past _resourcesPerRow items switches to a two-column vertical layout.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class CancelOrDestroyDialogBehaviour : GarrolorBehaviour<CancelOrDestroyDialog>
    {
        public event Action ConfirButtonClciked
        {
            add { _confirmButtonClicked += value; }
            remove { _confirmButtonClicked -= value; }
        }

        public event Action CloseButtonClicked
        {
            add { _closeButtonClicked += value; }
            remove { _closeButtonClicked -= value; }
        }

        [Header("Root")]
        [SerializeField]
        private RectTransform _dialogRootTransform;

        /// <summary>
        /// Item threshold for switching a grid to two columns and for halving the count in
        /// UpdateSize; the current width is also divided by it to get one item's width.
        /// </summary>
        [SerializeField]
        private int _resourcesPerRow = 5;

        [SerializeField]
        private GameObject _lostResourcesRoot;

        [SerializeField]
        private float _minDialogWidth = 1140;

        [SerializeField]
        private float _maxDialogWidth = 1835;

        /// <summary>
        /// Heights used by UpdateSize: _bigSize when the lost grid has items, _smallSize when it is
        /// empty.
        /// </summary>
        [SerializeField]
        private int _bigSize;

        [SerializeField]
        private int _smallSize;

        [Header("Caption")]
        [SerializeField]
        private Text _caption;

        [SerializeField]
        private Text _upperCation;

        [SerializeField]
        private Text _bottomCaption;

        [Header("Resources")]
        [SerializeField]
        private ResourceValueBehaviour _resourcePrefab;

        [SerializeField]
        private GridLayoutGroup _receivedResources;

        [SerializeField]
        private GridLayoutGroup _lostResources;

        [Header("Buttons")]
        [SerializeField]
        private Button _confirmButton;

        [SerializeField]
        private Text _confirmButtonText;

        [SerializeField]
        private Button _closeButton;

        private Action _confirmButtonClicked;
        private Action _closeButtonClicked;

        public void SetCaption(String caption)
        {
            _caption.text = caption;
        }

        public void SetUpperCaption(String caption)
        {
            _upperCation.text = caption;
        }

        public void SetBottomCaption(String caption)
        {
            _bottomCaption.text = caption;
        }

        public void SetConfirmButtonText(String confirmButtonText)
        {
            _confirmButtonText.text = confirmButtonText;
        }

        public void EnableConfirmButton(bool isEnabled)
        {
            _confirmButton.interactable = isEnabled;
        }

        public void AddReceivedResource(Sprite icon, int value)
        {
            AddResource (_receivedResources, icon, value);
        }

        public void AddLostResource(Sprite icon, int value)
        {
            AddResource (_lostResources, icon, value);
        }

        /// <summary>
        /// Must run after all resources are added, because it reads the child counts of both grids.
        /// </summary>
        public void UpdateSize()
        {
            Vector2 sizeDelta = _dialogRootTransform.sizeDelta;

            // Derived from the width before this call, so the result depends on the size the
            // dialog already has.
            float itemWidth = sizeDelta.x / _resourcesPerRow;

            bool isLostResourcesEmpty = _lostResources.transform.childCount == 0;

            int height = isLostResourcesEmpty ? _smallSize : _bigSize;

            float receivedResourcesRows = _receivedResources.transform.childCount;
            float lostResourcesRows = _lostResources.transform.childCount;

            // A grid over the threshold lays out in two columns, so its count is halved.
            if(receivedResourcesRows > _resourcesPerRow)
            {
                receivedResourcesRows = receivedResourcesRows * 0.5f;
            }

            if(lostResourcesRows > _resourcesPerRow)
            {
                lostResourcesRows = lostResourcesRows * 0.5f;
            }

            // Example with the field defaults and a current width of 1140: the item width is 228.
            // Seven received items halve to 3.5 and there are no lost items, so maxRows is 4 and
            // the width is 2 * spacing.x + 912. That value is clamped up to 1140 while spacing.x
            // is below 114.
            int maxRows = Mathf.CeilToInt(Mathf.Max(receivedResourcesRows, lostResourcesRows));

            float width = Mathf.Clamp((2f * _receivedResources.spacing.x) + (itemWidth * maxRows), _minDialogWidth,  _maxDialogWidth);

            sizeDelta.y = height;
            sizeDelta.x = width;

            _dialogRootTransform.sizeDelta = sizeDelta;

            // The lost grid and its root are hidden together when nothing is lost.
            _lostResources.gameObject.SetActive (!isLostResourcesEmpty);
            _lostResourcesRoot.SetActive (!isLostResourcesEmpty);
        }

        private void Start()
        {
            _confirmButton.onClick.AddListener(OnConfirmButtonClicked);
            _closeButton.onClick.AddListener(OnCloseButtonClicked);
        }

        /// <summary>
        /// Removes only the two listeners added in Start, then drops all subscribers of both
        /// actions.
        /// </summary>
        private void OnDestroy()
        {
            _confirmButton.onClick.RemoveListener(OnConfirmButtonClicked);
            _closeButton.onClick.RemoveListener(OnCloseButtonClicked);
            _confirmButtonClicked = null;
            _closeButtonClicked = null;
        }

        /// <summary>
        /// Each item is a new prefab copy; the second SetValue argument is always true here.
        /// </summary>
        private void AddResource(GridLayoutGroup root, Sprite icon, int value)
        {
            var resourceBig = Instantiate(_resourcePrefab);
            resourceBig.SetValue(value, true);
            resourceBig.Icon.sprite = icon;
            resourceBig.transform.SetParent(root.transform, false);
            resourceBig.gameObject.SetActive(true);

            // Once the grid holds more than _resourcesPerRow items, it switches to a vertical
            // start axis with two fixed columns. Nothing here switches it back, so a reused grid
            // keeps that layout.
            if (root.transform.childCount > _resourcesPerRow)
            {
                root.startAxis = GridLayoutGroup.Axis.Vertical;
                root.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                root.constraintCount = 2;
            }
        }

        /// <summary>
        /// Invoked only when there is a subscriber; the owning state subscribes in OnLevelLoaded.
        /// </summary>
        private void OnCloseButtonClicked()
        {
            if (_closeButtonClicked != null)
            {
                _closeButtonClicked();
            }
        }

        private void OnConfirmButtonClicked()
        {
            if (_confirmButtonClicked != null)
            {
                _confirmButtonClicked();
            }
        }
    }
}
