// The UI controller and the tutorials name the group frame without its outer class.
global using GameUnitGroupFrame = Garrolor.Game.GameUiController_UnitView.GameUnitGroupFrame;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    partial class GameUiController_UnitView
    {
        /// <summary>
        /// World-anchored UI for one unit group: mode buttons, a task icon inside a status frame, a
        /// unit count badge, a progress bar and time, the owner's name and optional debug text.
        /// Button clicks are reported to the owning unit view controller together with the group
        /// id.
        /// </summary>
        internal class GameUnitGroupFrame : UnityUiFrameBase, IUiUnitGroupFrame
        {
            [SerializeField, Header("Mode")]
            private Button _defaultButton = null;

            [SerializeField]
            private Button _attackButton = null;

            [SerializeField]
            private Button _shieldButton = null;

            [SerializeField]
            private Button _mergeButton = null;

            [SerializeField]
            private Button _captureTileButton = null;

            [SerializeField]
            private Button _choosingRealmLocationButton = null;

            [SerializeField]
            private Button _openChatButton = null;


            [SerializeField, Space(10)]
            private Text _debugInformation = null;

            [SerializeField]
            private Transform _moveIcon = null;

            [SerializeField]
            private Transform _captureIcon = null;

            [SerializeField]
            private Transform _battleIcon = null;

            [SerializeField]
            private Slider _progressSlider = null;

            [SerializeField]
            private Text _unitCountText = null;

            [SerializeField]
            private Text _progressTimeText = null;

            [SerializeField]
            private GameObject _userIdentity = null;

            [SerializeField]
            private Text _nameText = null;


            [SerializeField]
            private GameObject _statusFrame = null;

            [SerializeField]
            private RectTransform _unitCountFrame = null;

            [SerializeField]
            private int _nameAreaPaddingWidth = 200;

            [SerializeField]
            private int _nameAreaPaddingHeight = 120;


            private UnitGroupFrameModeId _mode;

            private GameUiController_UnitView _unitViewUiController;

            /// <summary>
            /// Footprint of one unit in world units. SetGroupInfo replaces y, and OnUpdateFrame
            /// uses it as the height above the anchor for most widgets, while x and z offset the
            /// count badge.
            /// </summary>
            private Vector3 _unitSize = new Vector3(0.5f, 0f, 0.7f);
            /// <summary>
            /// Badge size captured in Awake from the prefab; SetUnitCount scales from this value,
            /// so repeated calls never compound.
            /// </summary>
            private Vector2 _unitCountDefaultSize;
            private int _groupId;
            private float _groupHeight;


            public void Initialize(GameUiController uiManager, Transform parent, Transform anchor)
            {
                // uiManager.UnitView must be a GameUiController_UnitView, because button clicks
                // are forwarded through this reference.
                base.Initialize(uiManager, parent, anchor);
                _unitViewUiController = uiManager.UnitView as GameUiController_UnitView;
                // Moving the count frame and then this frame to the front of their sibling lists
                // makes them draw beneath later siblings in Unity UI.
                _unitCountFrame.SetAsFirstSibling();
                transform.SetAsFirstSibling();
            }

            protected override void OnUpdateFrame(Transform anchorTransform)
            {
                // Example with group height 1.2 and the default x and z: the status frame, merge,
                // capture, realm location, debug text and name sit at anchor y + 1.2. The attack
                // button sits 0.5 higher at y + 1.7, and the count badge sits at the anchor
                // shifted +0.25 on x and -0.35 on z. The shield and chat buttons are not placed
                // here.
                Vector3 groupPosition = new Vector3(
                    anchorTransform.position.x,
                    anchorTransform.position.y + _unitSize.y,
                    anchorTransform.position.z);

                SetAnchorPosition(_statusFrame.transform, groupPosition);

                Vector3 offset = new Vector3(_unitSize.x * 0.5f, 0f, -_unitSize.z * 0.5f);
                SetAnchorPosition(_unitCountFrame, anchorTransform.position + offset);
                SetAnchorPosition(_attackButton.transform, groupPosition + Vector3.up * 0.5f);
                SetAnchorPosition(_mergeButton.transform, groupPosition);
                SetAnchorPosition(_captureTileButton.transform, groupPosition);
                SetAnchorPosition(_choosingRealmLocationButton.transform, groupPosition);
                SetAnchorPosition(_debugInformation.transform, groupPosition);
                SetAnchorPosition(_userIdentity.transform, groupPosition);
            }




            public int GroupId
            {
                get { return _groupId; }
            }

            public float GroupHeight
            {
                get { return _groupHeight; }
            }

            public UnitGroupFrameModeId Mode
            {
                get { return _mode; }
                // Only a changed value is applied, and ApplyMode runs before the field is stored.
                // Because _mode starts at the enum's default value, assigning that value first
                // does nothing, and its button stays hidden as Awake left it.
                set
                {
                    if (_mode != value)
                    {
                        ApplyMode(value);
                        _mode = value;
                    }
                }
            }

            public void SetGroupInfo(int groupId, float groupHeight)
            {
                _groupId = groupId;
                // Example: groupHeight 1.2 stores 1.3 for GroupHeight, while OnUpdateFrame places
                // the widgets with the raw 1.2.
                _groupHeight = groupHeight + 0.1f;
                _unitSize.y = groupHeight;
            }

            public void SetUnitCount(int count)
            {
                Vector2 unitCountSize = _unitCountDefaultSize;
                string unitCountText = count.ToString();
                // Zero or negative counts show "??" at the default size. Counts above 99 keep
                // their digits but enlarge the badge 1.5 times, so a 40x30 default becomes 60x45.
                if (count <= 0)
                {
                    unitCountText = "??";
                }
                else if (count > 99)
                {
                    unitCountSize *= 1.5f;
                }

                _unitCountText.text = unitCountText;
                _unitCountFrame.sizeDelta = unitCountSize;
            }

            public void SetUnitTask(UnitTaskTypeId task)
            {
                // Clearing first hides every icon and the status frame, so any task type other
                // than the three handled below leaves no status shown.
                SetActiveIcon(null);

                // отображаем иконку движения
                if (task == UnitTaskTypeId.PathMoving ||
                    task == UnitTaskTypeId.DirectMoving)
                {
                    SetActiveIcon(_moveIcon);
                }
                // отображаем иконку захвата тайла
                else if (task == UnitTaskTypeId.CaptureTile)
                {
                    SetActiveIcon(_captureIcon);
                }
                // отображаем иконку сражения
                else if (task == UnitTaskTypeId.Battle)
                {
                    SetActiveIcon(_battleIcon);
                }
            }

            public void SetProgress(float progress)
            {
                // Values outside 0..1 are clamped, so 1.4 shows a full bar and -0.2 an empty one.
                _progressSlider.value = Mathf.Clamp01(progress);
            }

            public void SetProgressTime(TimeSpan timeLeft)
            {
                _progressTimeText.text = MessageHelpers.GetLocalizedTimeSpan(timeLeft);
            }

            public void SetUserName(string name)
            {
                // Only the name text is checked; when it is present, _userIdentity is shown as
                // well and must exist. Its size is the text's preferred size plus padding, so a
                // 300x40 name with the default padding gives 500x160.
                if (_nameText != null)
                {
                    _nameText.text = name;
                    _userIdentity.SetActive(true);
                    RectTransform rt = (RectTransform)_userIdentity.transform;
                    rt.sizeDelta = new Vector2(
                        _nameText.preferredWidth + _nameAreaPaddingWidth,
                        _nameText.preferredHeight + _nameAreaPaddingHeight
                    );
                }
            }

            public void SetDebugInfo(UnitGroup group)
            {
                if (_debugInformation != null)
                {
                    UnitTask task = group.Task;
                    StringBuilder sb = new StringBuilder(32);
                    // Example output: "Group: 7 (units: 12, user: 3)". A second "Task:" line is
                    // added only when a task is assigned, though group.Task is read in either
                    // case.
                    sb.AppendFormat("Group: {0} (units: {1}, user: {2})", group.Id, group.Count, group.UserId);
                    if (group.IsTaskAssigned)
                    {
                        sb.AppendFormat("\nTask: {0} ({1}, {2})", task.Id, task.Type, task.Status);
                    }
                    _debugInformation.text = sb.ToString();
                }
            }

            private void Awake()
            {
                _attackButton.onClick.AddListener(() => OnButtonClick(UnitGroupFrameActionId.Attack));
                _shieldButton.onClick.AddListener(() => OnButtonClick(UnitGroupFrameActionId.Attack));
                _mergeButton.onClick.AddListener(() => OnButtonClick(UnitGroupFrameActionId.Merge));
                _captureTileButton.onClick.AddListener(() => OnButtonClick(UnitGroupFrameActionId.CaptureTile));
                _choosingRealmLocationButton.onClick.AddListener(
                    () => OnButtonClick(UnitGroupFrameActionId.ChoosingRealmLocation));
                _openChatButton.onClick.AddListener(() => OnButtonClick(UnitGroupFrameActionId.CreateGroupChat));
                // Captured here, before SetUnitCount can resize the badge, so it holds the
                // prefab's size.
                _unitCountDefaultSize = _unitCountFrame.sizeDelta;
                // Every button starts hidden until Mode is set. This walks each enum value through
                // GetButton, so a mode value without a branch there makes Awake throw.
                DisableAllButtons();
            }

            private void OnDestroy()
            {
                // Clears the runtime listeners added in Awake.
                _attackButton.onClick.RemoveAllListeners();
                _shieldButton.onClick.RemoveAllListeners();
                _mergeButton.onClick.RemoveAllListeners();
                _captureTileButton.onClick.RemoveAllListeners();
                _choosingRealmLocationButton.onClick.RemoveAllListeners();
                _openChatButton.onClick.RemoveAllListeners();
            }

            private void OnButtonClick(UnitGroupFrameActionId actionId)
            {
                // The base click handling runs before the controller is told which action the
                // group requested.
                OnButtonClick();
                GroupFrameEventArgs args = new GroupFrameEventArgs
                {
                    GroupId = GroupId,
                    Action = actionId,
                };
                _unitViewUiController.OnGroupFrameAction(this, args);
            }

            private void DisableAllButtons()
            {
                UnitGroupFrameModeId[] fds = EnumHelper.GetValues<UnitGroupFrameModeId>();
                for (int i = 0; i < fds.Length; i++)
                {
                    GetButton(fds[i]).gameObject.SetActive(false);
                }
            }

            private void ApplyMode(UnitGroupFrameModeId mode)
            {
                // Hides every button and then shows only the one for the new mode, leaving that
                // button as the only visible one.
                DisableAllButtons();
                Button button = GetButton(mode);
                button.gameObject.SetActive(true);
            }

            public Button GetButton(UnitGroupFrameModeId mode)
            {
                // Each mode maps to one button, and the chat button answers to ReadChat. Any other
                // value throws with the type name and the mode.
                if (mode == UnitGroupFrameModeId.Default)
                {
                    return _defaultButton;
                }

                if (mode == UnitGroupFrameModeId.Attack)
                {
                    return _attackButton;
                }

                if (mode == UnitGroupFrameModeId.Merge)
                {
                    return _mergeButton;
                }

                if (mode == UnitGroupFrameModeId.CaptureTile)
                {
                    return _captureTileButton;
                }

                if (mode == UnitGroupFrameModeId.ChoosingRealmLocation)
                {
                    return _choosingRealmLocationButton;
                }

                if (mode == UnitGroupFrameModeId.Shield)
                {
                    return _shieldButton;
                }

                if (mode == UnitGroupFrameModeId.ReadChat)
                {
                    return _openChatButton;
                }

                throw new Exception(GetType().Name + ": unknown mode '" + mode + "'");
            }

            private void SetActiveIcon(Transform iconTransform)
            {
                // The status frame is shown only together with an icon; passing null hides all of
                // them.
                _moveIcon.gameObject.SetActive(false);
                _captureIcon.gameObject.SetActive(false);
                _battleIcon.gameObject.SetActive(false);
                _statusFrame.SetActive(false);

                if (iconTransform != null)
                {
                    iconTransform.gameObject.SetActive(true);
                    _statusFrame.SetActive(true);
                }
            }
        }
    }
}
