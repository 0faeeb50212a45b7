/*
 * Drives the map sign dialog in one of two modes: write mode when the tile has no sign, and read
 * mode showing an existing sign with its author's level and avatar. The owning MapSignsDialogState
 * calls Initialize, which fixes the mode and fills the view. Posting hands the text and the
 * checked recipient group back to that state and then calls OnClose. Each recipient toggle is
 * linked to a UserGroupId in the inspector, and the toggles map checked state to and from that id.
 */
using UnityEngine;
using UnityEngine.UI;
using Garrolor.Game;
using PrineFen.Foundation.Unity;
using PrineFen.Foundation;
using System;

namespace Garrolor.Game
{
    public class MapSignsDialogBehaviour : GarrolorBehaviour<MapSignsDialogState>
    {
        /// <summary>
        /// The dialog background is resized to one of these two sizes, depending on the mode.
        /// </summary>
        [SerializeField]
        [Header("State sizes")]
        private Vector2 _writeDialogSize;

        [SerializeField]
        private Vector2 _readDialogSize;

        [SerializeField]
        [Header("Alwes")]
        private Text _headerText;

        [SerializeField]
        private RectTransform _dialogBG;

        [SerializeField]
        private Text _messageText;

        [Header("Read message")]
        [SerializeField]
        private GameObject _writerDataGo;

        [SerializeField]
        private Image _writerAvatar;

        [SerializeField]
        private Text _writerLevel;

        [Header("Write message")]
        [SerializeField]
        private InputField _textInput;

        [SerializeField]
        private GameObject _writePropetisGo;

        [SerializeField]
        private ToggleUserGroupIdData[] _userGroupToggles;

        [Serializable]
        private class ToggleUserGroupIdData
        {
            public Toggle Toggle;
            public UserGroupId TargetGroup;
            public Text ToogleText;
        }

        [SerializeField]
        private Text _signsCountText;

        [SerializeField]
        [Header("Localization")]
        private Text _placeHolderText;

        [SerializeField]
        private Text _toggleDescriptionText;

        [SerializeField]
        private Button _sendButton;

        [SerializeField]
        private Text _buttonText;


        /// <summary>
        /// True only when Initialize received no sign.
        /// </summary>
        private bool _isWritable;
        private IMapSign _data;

        public void Initialize(IMapSign data)
        {
            _isWritable = data == null;
            _data = data;
            UpdateData();
        }

        /// <summary>
        /// The text is sent exactly as typed, together with the first checked group, or Self when
        /// no toggle is checked.
        /// </summary>
        public void OnPostClicked()
        {
            ParentState.SaveMapSign(_textInput.text, GetTargetUserGroupId());
            OnClose();
        }
        // private methods
        private void Start()
        {
            // Each toggle label is filled from its TargetGroup, so the labels follow the
            // inspector's mapping.
            _toggleDescriptionText.text = "map_signs.toggle_header".Localized();
            _buttonText.text = "buttons.post".Localized().ToUpper();

            foreach (var toggle in _userGroupToggles)
            {
                toggle.ToogleText.text = MessageHelpers.GetLocalizedUserGroupId(toggle.TargetGroup);
            }
        }

        private void UpdateData()
        {
            var gameInfo = GameInfo.Instance;
            // Switching mode turns on exactly one of the write block and the author block.
            _textInput.enabled = _isWritable;

            _writePropetisGo.SetActive(_isWritable);
            _writerDataGo.SetActive(!_isWritable);

            //Cahnges sizes
            var newDialogSize = _isWritable ? _writeDialogSize : _readDialogSize;
            _dialogBG.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newDialogSize.x);
            _dialogBG.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newDialogSize.y);

            //Set States
            if (_isWritable)
            {
                // Write mode happens only with null _data, so the input starts empty and
                // UpdateTargetUserGroupId preselects Allys.
                _textInput.text = _data != null ? _data.Text : string.Empty;
                _headerText.text = "map_signs.header".Localized();

                var realmStats = gameInfo.RealmStats;
                // The number of signs left is MaxMapSigns minus the signs already sent. Example:
                // with a maximum of 5 and 5 sent, 0 remain, so the placeholder is blank and both
                // input and send are disabled.
                var remainsWrites = realmStats.MaxMapSigns - realmStats.MapSignsSended;

                _signsCountText.text = string.Format("map_signs.signs_count".Localized(), remainsWrites);
                _placeHolderText.text = remainsWrites > 0 ? "map_signs.text_place_holder".Localized() : string.Empty; 
                _textInput.interactable = remainsWrites > 0;
                _sendButton.interactable = remainsWrites > 0;

                UpdateTargetUserGroupId();
            }
            else
            {
                IUserInfo userInfo;
                var isLevelAvailable = gameInfo.Users.TryGetValue(_data.OwnerUserId, out userInfo);

                // The player's own signs always show the player's level and avatar, whether or not
                // the Users lookup found them.
                if (_data.OwnerUserId == gameInfo.Player.Id)
                {
                    isLevelAvailable = true;
                    userInfo = gameInfo.Player;
                }            

                _messageText.text = _data != null ? _data.Text : string.Empty;
                _writerLevel.text = isLevelAvailable ? userInfo.Level.ToString() : "users.no_level".Localized();
                // When the author is unknown, avatar index 0 is used along with the "no level"
                // text.
                _writerAvatar.sprite = ParentState.GameResources.UserAvatars[isLevelAvailable ? userInfo.AvatarId : 0 ];
                _headerText.text = "users.none_name".Localized();
            }
        }

        private UserGroupId GetTargetUserGroupId()
        {
            foreach (var toggle in _userGroupToggles)
            {
                if (toggle.Toggle.isOn)
                {
                    return toggle.TargetGroup;
                }
            }

            return UserGroupId.Self;
        }
        
        private void UpdateTargetUserGroupId()
        {
            // Every toggle whose group matches is switched on; this does not switch other toggles
            // off.
            var targetGroup = _data != null ? _data.Recipient : UserGroupId.Allys;

            foreach (var toggle in _userGroupToggles)
            {
                if (toggle.TargetGroup == targetGroup)
                {
                    toggle.Toggle.isOn = true;
                }
            }
        }
    }
}
