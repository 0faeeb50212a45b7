/*
 * Runs a collapsible panel that lists the local player's unit groups as UnitUiGroupView rows.
 * Initialize(GameInfo, IGameResources) binds the base manager to the unit manager and subscribes
 * to group and user events, and each event rebuilds the views through UpdateView. UpdateViews adds
 * or updates rows only for visible groups, and OnChanged then animates the container to a height
 * that fits them. Opening and closing follow a small state machine: OnClick starts an animation
 * only from Closed or Opened, and Update completes the transition once that animation finishes.
 * Initialize(IMapNavigationTools) must run before a row click reaches MoveCameraToGroup.
 */
using System;
using JetBrains.Annotations;
using PrineFen.Foundation;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game {
    public class UnitUiGroupViewManager : UnitViewManager, IHideablePanel, IUiUnitViewManager
    {
        public event Action<ButtonClickId> ButtonClickEvent;

        [Header("GroupViewPrefab")]
        [SerializeField] private UnitUiGroupView _unitGroupVeiewPrefab;
        
        [SerializeField]
        [Header("Container")]
        private RectTransform _canvasRect;
        [SerializeField] private RectTransform _rectTransform;
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private Transform _containerTransform;
        [SerializeField] private Transform _unitsPoolRoot;
        
        [Header("Button")]
        [SerializeField] private Button _openCloseButton;
        [SerializeField] private ClickedRaycasterComponent _openCloseBackgroundButton;
        [SerializeField] private GameObject _closePanel;
        
        [Header("Animation")] 
        [SerializeField] private MoveUIAnimation _openAnimation;
        [SerializeField] private MoveUIAnimation _closeAnimation;
        [SerializeField] private SizeUiAnimation _sizeAnimation;

        [Header("External")]
        [SerializeField] private ChatManager _chatManager;
        
        
        private GameInfo _gameInfo;
        private IMapNavigationTools _mapNavigationTools;
        private IGameResources _gameResources;

        /// <summary>
        /// Moves Closed → Opening → Opened → Closing → Closed. OnClick starts each transition and
        /// Update completes it.
        /// </summary>
        private ContainerStateId _currentState;
        private float _spacing;
        /// <summary>
        /// Anchored position captured in Initialize and restored when there are no rows.
        /// </summary>
        private Vector2 _defaultPosition;

        public void Initialize(IMapNavigationTools mapNavigationTools) {
            _mapNavigationTools = mapNavigationTools;
        }

        public void Initialize(GameInfo gameInfo, IGameResources gameResources) {
            var unitManager = gameInfo.UnitManager;
            var groupsManager = unitManager.Groups;
            // The container's layout spacing is read once and used in the height calculation in
            // UpdateContainer.
            var verticalLayoutGroup = _containerTransform.GetComponent<VerticalLayoutGroup>();
            
            base.Initialize(unitManager);
            
            _gameInfo = gameInfo;
            _gameResources = gameResources;
            _spacing = verticalLayoutGroup.spacing;
            
            _defaultPosition = _rectTransform.anchoredPosition;
            
            groupsManager.ObjectAdded += OnGroupsObjectAdded;
            groupsManager.ObjectChanged += OnGroupsObjectChanged;
            groupsManager.ObjectRemoved += OnGroupsObjectRemoved;
            groupsManager.CollectionSynced += OnGroupsCollectionSynced;

            _gameInfo.Users.ObjectChanged += OnUserChanged;
        }

        /// <summary>
        /// A click during Opening or Closing leaves the state as it is, yet still hides the close
        /// panel and raises the event. That event reports BoxOpen for Opening or Opened and
        /// BoxClose otherwise.
        /// </summary>
        public void OnClick() {
            if (_currentState == ContainerStateId.Closed) {
                _currentState = ContainerStateId.Opening;
                _openAnimation.Play();
                
                if (_chatManager != null) {
                    _chatManager.Hide();
                }
            }
            else if (_currentState == ContainerStateId.Opened) {
                _currentState = ContainerStateId.Closing;
                _closeAnimation.Play();
            }

            // The close panel stays hidden during a transition; Update turns it on again once
            // opening finishes.
            _closePanel.SetActive(false);

            if (ButtonClickEvent != null) {
                ButtonClickEvent(_currentState == ContainerStateId.Opened || _currentState == ContainerStateId.Opening
                    ? ButtonClickId.BoxOpen
                    : ButtonClickId.BoxClose);
            }
        }

        public void MoveCameraToGroup(UnitGroup group) {
            _mapNavigationTools.FocusOnGroup(group, 0.5f);
        }

        public ContainerStateId Stat { get { return _currentState; } }

        /// <summary>
        /// Show and Hide act only from the matching stable state, so calls made mid-animation are
        /// ignored.
        /// </summary>
        public void Show() {
            if (_currentState == ContainerStateId.Closed) {
                OnClick();
            }
        }

        public void Hide() {
            if (_currentState == ContainerStateId.Opened) {
                OnClick();
            }
        }

        protected override Transform CreateViewsRoot() {
            return _containerTransform;
        }
        
        protected override Transform CreateViewsPool() {
            return _unitsPoolRoot;
        }

        /// <summary>
        /// Only groups passing IsGroupVisible are added or updated here.
        /// </summary>
        protected override bool UpdateViews() {
            foreach (var group in Model.Groups) {
                if (IsGroupVisible(group)) {
                    AddOrUpdateView(group);
                }
            }

            return true;
        }

        protected override GameObject CreateViewGameObject() {
            var scriptableView = Instantiate(_unitGroupVeiewPrefab);
            return scriptableView.gameObject;
        }

        protected override GameView CreateView(GameObject go)
        {
            var view = go.GetComponent<UnitUiGroupView>();
            view.Initialize(_gameInfo, _gameResources);
            view.gameObject.SetActive(true);
            return view;
        }

        protected override bool CanReleaseViewsIfDisabled() {
            return false;
        }

        protected override void OnChanged() {
            base.OnChanged();
            UpdateContainer();
        }

        private void Awake() {
            _openCloseBackgroundButton.ComponentClicked += OnClick;
        }

        /// <summary>
        /// The open/close button is usable only while at least one row exists.
        /// </summary>
        private void Update() {
            var count = GetViews().Count;
            _openCloseButton.interactable = count > 0;
            
            if (_currentState == ContainerStateId.Closing && _closeAnimation.IsFinished) {
                _currentState = ContainerStateId.Closed;
            }
            else if (_currentState == ContainerStateId.Opening && _openAnimation.IsFinished) {
                _currentState = ContainerStateId.Opened;
                _closePanel.SetActive(true);
            }
        }

        private void OnDestroy() {
            var unitManager = Model;
            var groupsManager = unitManager.Groups;
            groupsManager.ObjectAdded -= OnGroupsObjectAdded;
            groupsManager.ObjectChanged -= OnGroupsObjectChanged;
            groupsManager.ObjectRemoved -= OnGroupsObjectRemoved;
            groupsManager.CollectionSynced -= OnGroupsCollectionSynced;
            
            _openCloseBackgroundButton.ComponentClicked -= OnClick;
            if (_gameInfo != null) {
                _gameInfo.Users.ObjectChanged -= OnUserChanged;
                _gameInfo = null;
            }

            _gameResources = null;
            _mapNavigationTools = null;
        }

        /// <summary>
        /// A group is listed only if it belongs to the player and is neither disposed nor empty.
        /// </summary>
        private bool IsGroupVisible(UnitGroup group) {
            var playerId = _gameInfo.Player.Id;
            return group.UserId == playerId && !group.IsDisposed && !group.IsEmpty;
        }
        
        /// <summary>
        /// With spacing 10, a row takes 235. A canvas height of 1000 gives floor(1000/235) − 1 = 3
        /// rows of room. Five views then give 3 − 0.5 = 2.5 rows, a height of 2.5·215 + 2.5·10 + 10
        /// = 572.5 and vertical scrolling. Two views give 460, no scrolling, and the list snaps
        /// back to the top.
        /// </summary>
        private void UpdateContainer() {
            var views = GetViews();
            
            if (views.Count > 0) {
                var groupHeight = UnitUiGroupView.Heigth + 2 * _spacing;
                var freeSpaceY = Mathf.FloorToInt(_canvasRect.sizeDelta.y / groupHeight) - 1;
                float groupsPerhight = Math.Min(views.Count, freeSpaceY);

                if (views.Count >= freeSpaceY) {
                    groupsPerhight -= 0.5f;
                }

                var height = (groupsPerhight * UnitUiGroupView.Heigth + (groupsPerhight * _spacing + _spacing));
                var currentSize = _rectTransform.sizeDelta;
                _scrollRect.vertical = views.Count >= freeSpaceY;                

                if (views.Count < freeSpaceY) {
                    _scrollRect.verticalNormalizedPosition = 1;
                }

                _sizeAnimation.Initialize(currentSize, new Vector2(currentSize.x, height));
                // The panel object is activated before the size animation plays.
                gameObject.SetActive(true);
                _sizeAnimation.Play();
            }
            else {
                // With no rows only the position is reset; the size stays as it was.
                _rectTransform.anchoredPosition = _defaultPosition;
            }
        }

        /// <summary>
        /// Each of the four group handlers ignores its arguments and rebuilds the whole view.
        /// </summary>
        private void OnGroupsCollectionSynced([NotNull] object sender, [NotNull] EventArgs e) {
            UpdateView();
        }
        
        private void OnGroupsObjectRemoved([NotNull] object sender, [NotNull] RemoteObjectEventArgs<UnitGroup> e) {
            UpdateView();
        }

        private void OnGroupsObjectChanged([NotNull] object sender, [NotNull] RemoteObjectEventArgs<UnitGroup> e) {
            UpdateView();
        }

        private void OnGroupsObjectAdded([NotNull] object sender, [NotNull] RemoteObjectEventArgs<UnitGroup> e) {
            UpdateView();
        }
        
        private void OnUserChanged([NotNull] object sender, [NotNull] RemoteObjectEventArgs<IUserInfo> e) {
            // Only changes to the local player's own user record trigger a rebuild.
            if (e.Object.Id == _gameInfo.Player.Id) {
                UpdateView();
            }
        }
    }
}
