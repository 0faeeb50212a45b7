/*
 * Defines UnityUiFrameBase, which raises a static ButtonClickEvent, and the frame for a capital
 * tile. The tile frame keeps a menu above the building roof and a user info panel on whichever
 * side of the tile is nearest the camera. It refreshes the name, emblem and shield icon on every
 * update. Awake wires the info and chat buttons to the map view controller with the user's id, and
 * also raises the click event. The handlers read their fields only at click time, so they use
 * values that Initialize sets after Awake.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine.Events;
using Animation = PrineFen.Foundation.Unity.Animation;

namespace Garrolor.Game
{
    abstract class UnityUiFrameBase : UnityUiFrame
    {
        /// <summary>
        /// Static, so one event is shared by all frames: a subscriber hears clicks from every
        /// instance, and always with the Default id.
        /// </summary>
        public static event Action<ButtonClickId> ButtonClickEvent;

        protected void OnButtonClick()
        {
            // With no subscribers the event is null, and invoking it would throw, hence the check.
            if (ButtonClickEvent != null)
            {
                ButtonClickEvent(ButtonClickId.Default);
            }
        }
    }

    class GameStrongholdTileFrame : UnityUiFrameBase, IUnityUiFrameCapital
    {
        [SerializeField]
        private GameObject _menuFrame;

        [SerializeField]
        private GameObject _userInfoFrame;

        [SerializeField]
        private Image _userEmblem;

        [SerializeField]
        private Text _userName;

        [SerializeField]
        private Button _userInfoButton;

        [SerializeField]
        private GameObject _realmShieldIcon;

        [SerializeField]
        private Button _chatButton;

        private IUserInfo _user;

        private IReadOnlyList<Sprite> _userEmblems;


        private GameUiController_MapView _parentController;
        Camera _uiCamera;
        RealmBuffInfo _realmShieldBuffInfo;
        float _buildingRoofOffsetY;
        

        public void Initialize(GameUiController uiManager, Transform parent, Transform anchor, IUserInfo user, IReadOnlyList<Sprite> emblems, float buildingRoofOffsetY)
        {
            Initialize(uiManager, parent, anchor);
            _user = user;
            _userEmblems = emblems;
            // The camera's position is used in OnUpdateFrame to pick the side of the tile nearest
            // the viewer.
            _uiCamera = uiManager.MainCamera;
            _parentController = uiManager.MapView as GameUiController_MapView;
            _buildingRoofOffsetY = buildingRoofOffsetY;
            // If the realm has no shield buff, the out value is whatever TryGetBuff assigns on
            // failure.
            user.Realm.TryGetBuff(RealmBuffId.RealmShield, out _realmShieldBuffInfo);
        }

        void Awake()
        {
            // Each lambda captures the frame, not the values, so the controller and user id are
            // read when the button is clicked.
            _userInfoButton.onClick.AddListener(() => _parentController.OnCapitalTileButtonClicked(_user.Id));
            _userInfoButton.onClick.AddListener(OnButtonClick);

            _chatButton.onClick.AddListener(() => _parentController.OnCapitalChatButtonClicked(_user.Id));
            _chatButton.onClick.AddListener(OnButtonClick);
        }

        void Destroy()
        {
            _userInfoButton.onClick.RemoveAllListeners();
            _chatButton.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// Set from outside and added to the menu height on every update.
        /// </summary>
        public float AdditionalOffsetY { get; set; }

        public float RoofTopY
        {
            get { return _buildingRoofOffsetY; }
        }

        protected override void OnUpdateFrame(Transform anchorTransform)
        {
            var anchorOne = anchorTransform;
            var camPos = _uiCamera.transform.position;
            if (_menuFrame != null)
            {
                // For example, a roof offset of 1.5 and no additional offset put the menu 3.7
                // above the anchor.
                Vector3 pos1 = new Vector3(anchorOne.position.x, anchorOne.position.y + 2f + _buildingRoofOffsetY + AdditionalOffsetY + 0.2f, anchorOne.position.z);
                SetAnchorPosition(_menuFrame.transform, pos1);
            }




            if (_userInfoFrame != null)
            {
                // The four candidate points sit 2 units up and 1 unit out along plus and minus x
                // and z.
                Vector3 pos1 = anchorOne.position + new Vector3(1f, 2f, 0);

                Vector3 pos2 = anchorOne.position + new Vector3(-1f, 2f, 0);

                Vector3 pos3 = anchorOne.position + new Vector3(0, 2f, 1f);

                Vector3 pos4 = anchorOne.position + new Vector3(0, 2f, -1f);

                var poses = new[] { pos1, pos2, pos3, pos4 };

                var distances = new[] { Vector3.Distance(camPos, pos1), Vector3.Distance(camPos, pos2), Vector3.Distance(camPos, pos3), Vector3.Distance(camPos, pos4) };

                var minDistance = float.MaxValue;
                int index = 0;
                // The strict less-than keeps the first candidate on a tie, so equal distances
                // favour +x.
                for (int i = 0; i < distances.Length; i++)
                {
                    if (distances[i] < minDistance)
                    {
                        minDistance = distances[i];
                        index = i;
                    }
                }

                SetAnchorPosition
                    (
                        _userInfoFrame.transform,
                        poses[index]
                    );
                if (_userName != null)
                {
                    _userName.text = _user.Name;
                }
                if (_userEmblem != null)
                {
                    // EmblemId is used directly as an index, so it must fall within the emblem
                    // list.
                    _userEmblem.sprite = _userEmblems[_user.EmblemId];
                }

                // The buff is looked up again on every update, so the shield icon appears when a
                // shield is added and disappears once its remaining time reaches zero.
                _user.Realm.TryGetBuff(RealmBuffId.RealmShield, out _realmShieldBuffInfo);
                _realmShieldIcon.SetActive(GameHelpers.GetTimeToEndOfRealmBuff(_realmShieldBuffInfo) > 0);
            }
        }
    }
}
