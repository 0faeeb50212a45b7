/*
 * Runs the diplomacy screen's three tabs of user lists (neutral, ally and enemy) and keeps one
 * content view per user id in _views. AddOrUpdateView creates a view under the list matching the
 * user's relation or moves an existing one there. RemoveView unsubscribes and destroys a view, and
 * ClearAllContacts does that for every child of the three lists. Button events from each view are
 * forwarded to ParentState actions. Update refreshes the per-tab count badges every frame, and the
 * search box filters the active tab by name prefix, reset whenever the tab changes.
 */
using System;
using System.Collections.Generic;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

using Transform = UnityEngine.Transform;

namespace Garrolor.Game
{
    public class DiplomacyBehaviour : TabControlBehaviour<DiplomacyState>
    {
        /// <summary>
        /// Count badge for one tab; its root is shown only when that tab's list has entries.
        /// </summary>
        [Serializable]
        public class NotificationCounterUiData
        {
            public GameObject Root;
            public Text CountText;
        }

        [Header("Counters"), SerializeField]
        private NotificationCounterUiData[] _contentCounters;

        /// <summary>
        /// Indexed by tab index, in step with _contentCounters, _noContentHolder and _menus; Update
        /// reads _contentCounters at every index of this array.
        /// </summary>
        [SerializeField]
        private Transform[] _contentRoots;
        [SerializeField]
        private Text[] _noContentHolder;    //Нейтрал, Союзник, Враг - порядок важен

        [Header("Content"), SerializeField]
        private DiplomacyContentBehaviour _contentPrefab;

        [Header("Tabs"), SerializeField]
        private Transform _neutralRoot;
        [SerializeField]
        private Transform _allyRoot;
        [SerializeField]
        private Transform _enemyRoot;

        [SerializeField]
        private InputField _searchInput;
        [SerializeField]
        private Text _searchPlaceholderText;

        [SerializeField]

        private Text _IvaiteButtonText;

        private IGameResources _gameResources;

        /// <summary>
        /// Keyed by user id, so a user has at most one view; RemoveView takes entries out.
        /// </summary>
        private Dictionary<int, DiplomacyContentBehaviour> _views
            = new Dictionary<int, DiplomacyContentBehaviour>(64);

        public void Initialize(IGameResources gameResources)
        {
            // Only the dictionary is emptied; views already in the hierarchy are not destroyed
            // here.
            _views.Clear();
            _gameResources = gameResources;
        }

        public void AddOrUpdateView(IUserInfo user, IDiplomacyOffer offer)
        {
            DiplomacyContentBehaviour view = null;

            // An existing view is reparented to the list for the user's current relation, so a
            // relation change moves it between tabs; this SetParent keeps world position, unlike
            // the one in CreateView.
            if (_views.ContainsKey(user.Id)) {
                Transform listRoot = GetListRoot(user.Relation);
                view = _views[user.Id];
                view.transform.SetParent(listRoot);
            }
            else {
                view = CreateView(user, offer);
            }

            // For a new view these two calls repeat what CreateView already did.
            view.SetDiplomacyOffer(offer);
            view.UpdateView();
        }

        public void RemoveView(IUserInfo user)
        {
            if (_views.ContainsKey(user.Id)) {
                DiplomacyContentBehaviour view = _views[user.Id];
                // Handlers are detached before Destroy; an unknown user id is ignored.
                UnsubscribeForViewEvents(view);
                _views.Remove(user.Id);
                Destroy(view.gameObject);
            }
        }

        public void ClearAllContacts()
        {
            ClearAllChildrenOfTransform(_neutralRoot);
            ClearAllChildrenOfTransform(_allyRoot);
            ClearAllChildrenOfTransform(_enemyRoot);
        }

        public void OnSearchTextChange()
        {
            // Case-insensitive prefix match on the trimmed name: "ka" matches "Kalar" but not
            // "Okar".
            string searchString = _searchInput.text.Trim().ToLower();

            // Only children of the active tab's list are filtered; children without a content
            // view, and every child when the search is empty, are shown.
            for(int i = 0; i < _contentRoots[ActiveTabIndex].childCount; i++) {
                Transform contentTransform = _contentRoots[ActiveTabIndex].GetChild(i);

                if (!string.IsNullOrEmpty(searchString)) {
                    DiplomacyContentBehaviour userInfo = contentTransform.GetComponent<DiplomacyContentBehaviour>();

                    if (userInfo != null) {
                        string userName = userInfo.Model.Name.ToLower().Trim();
                        contentTransform.gameObject.SetActive(userName.StartsWith(searchString));
                    }
                    else {
                        contentTransform.gameObject.SetActive(true);
                    }
                }
                else {
                    contentTransform.gameObject.SetActive(true);
                }
            }
        }

        protected override void Start()
        {
            base.Start();

            _menus[0].Caption.text = "user_relation_type.neutral".Localized().ToUpper();
            _menus[1].Caption.text = "user_relation_type.ally".Localized().ToUpper();
            _menus[2].Caption.text = "user_relation_type.enemy".Localized().ToUpper();

            _noContentHolder[0].text = "diplomacy_state.no_neutral_text".Localized();
            _noContentHolder[1].text = "diplomacy_state.no_allay_text".Localized();
            _noContentHolder[2].text = "diplomacy_state.no_enemy_text".Localized();

            _searchPlaceholderText.text = "diplomacy_state.search_placeholder_text".Localized();
            _IvaiteButtonText.text = "buttons.invite".Localized().ToUpper();
        }

        /// <summary>
        /// Counts are recomputed every frame from child counts, so badges follow added, moved and
        /// removed views without any explicit notification.
        /// </summary>
        private void Update()
        {
            for (int i = 0; i < _contentRoots.Length; i++) {
                int count = _contentRoots[i].childCount;
                _contentCounters[i].Root.SetActive(count > 0);
                _contentCounters[i].CountText.text = MessageHelpers.NotificationsCountToString(count);
            }
        }

        protected override void OnTabIndexChanged(int tabIndex)
        {
            base.OnTabIndexChanged(tabIndex);
            // Clearing the search and re-running the filter shows every entry of the newly active
            // tab.
            _searchInput.text = string.Empty;
            OnSearchTextChange();
        }

        private void ClearAllChildrenOfTransform(Transform target)
        {
            // childCount is read once, and indexing stays valid because Destroy in RemoveView is
            // deferred until the end of the frame; every child must carry a
            // DiplomacyContentBehaviour whose Model identifies the user.
            int childCount = target.childCount;

            for (int i = 0; i < childCount; i++) {
                Transform child = target.GetChild(i);
                DiplomacyContentBehaviour view = child.GetComponent<DiplomacyContentBehaviour>();

                RemoveView(view.Model);
            }
        }

        private Transform GetListRoot(UserRelationTypeId relation)
        {
            // Relations other than the three listed fall back to the neutral list.
            switch (relation) {
                case UserRelationTypeId.Ally:
                    return _allyRoot;

                case UserRelationTypeId.Enemy:
                    return _enemyRoot;

                case UserRelationTypeId.Neutral:
                    return _neutralRoot;

                default:
                    return _neutralRoot;
            }
        }

        private DiplomacyContentBehaviour CreateView(IUserInfo userInfo, IDiplomacyOffer offer)
        {
            DiplomacyContentBehaviour view = Instantiate(_contentPrefab);
            Transform listRoot = GetListRoot(userInfo.Relation);

            view.Initialize(_gameResources, userInfo);
            view.SetDiplomacyOffer(offer);
            // Offer and model are set before parenting with worldPositionStays false, and the view
            // is registered and subscribed only after its first UpdateView.
            view.transform.SetParent(listRoot, false);
            view.gameObject.SetActive(true);

            view.UpdateView();

            _views.Add(userInfo.Id, view);
            SubscribeForViewEvents(view);

            return view;
        }

        private void SubscribeForViewEvents(DiplomacyContentBehaviour view)
        {
            view.DeclareWarClicked += OnDeclareWarClicked;
            view.OfferPeaceClicked += OnOfferPeaceClicked;
            view.OfferAllianceClicked += OnOfferAllianceClicked;
            view.CancelOfferClicked += OnCancelOfferClicked;
            view.InfoClicked += OnShowUserInfoClicked;
            view.VisitCapitalClicked += OnVisitCapitalClicked;
            view.DissolveAllianceClicked += OnDissolveAllianceClicked;
            view.OpenChatClicked += OnOpenChatClicked;
            view.HelpRequstClicked += OnHelpRequstClicked;
        }

        private void UnsubscribeForViewEvents(DiplomacyContentBehaviour view)
        {
            view.DeclareWarClicked -= OnDeclareWarClicked;
            view.OfferPeaceClicked -= OnOfferPeaceClicked;
            view.OfferAllianceClicked -= OnOfferAllianceClicked;
            view.DissolveAllianceClicked -= OnDissolveAllianceClicked;
            view.CancelOfferClicked -= OnCancelOfferClicked;
            view.InfoClicked -= OnShowUserInfoClicked;
            view.VisitCapitalClicked -= OnVisitCapitalClicked;
            view.OpenChatClicked -= OnOpenChatClicked;
            view.HelpRequstClicked -= OnHelpRequstClicked;
        }

        /// <summary>
        /// Each handler below only forwards the clicked user or offer to the matching ParentState
        /// action; cancel clicks go to CancelPeaceOffer.
        /// </summary>
        public void OnDeclareWarClicked(IUserInfo user)
        {
            ParentState.DeclareWar(user);
        }

        public void OnVisitCapitalClicked(IUserInfo user) {
            ParentState.VisitCapital(user);
        }

        public void OnCancelOfferClicked(IDiplomacyOffer offer)
        {
            ParentState.CancelPeaceOffer(offer);
        }

        public void OnOfferPeaceClicked(IUserInfo user)
        {
            ParentState.OfferPeace(user);
        }

        public void OnOfferAllianceClicked(IUserInfo user)
        {
            ParentState.OfferAlliance(user);
        }

        private void OnDissolveAllianceClicked(IUserInfo user)
        {
            ParentState.DissolveAlliance(user);
        }

        public void OnShowUserInfoClicked(IUserInfo user)
        {
            ParentState.OpenUserInfoDialog(user);
        }

        public void OnOpenChatClicked(IUserInfo user)
        {
            ParentState.OpenChat(user);
        }

        private void OnHelpRequstClicked(IUserInfo user)
        {
            ParentState.AskForHelp(user);
        }
    }
}
