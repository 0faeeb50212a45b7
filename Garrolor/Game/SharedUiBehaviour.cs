/*
 * Drives the shared game HUD. Initialize resolves the notification service, finds the army and
 * chat managers among the child objects, and hooks them to ButtonClickEvent; ArmyManager and Chat
 * stay null until it has run. The first Initialize call sets up each manager fully, and later
 * calls only pass in the per-call tools. SetDisplayMode shows or hides groups of objects assigned
 * in the Inspector.
 */
using System;

using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
	public class SharedUiBehaviour : UnityMonoBehaviour, global::IButtonClickEvent, ISharedGameUi
	{
		#region ISharedGameUi Members

		public event Action<ButtonClickId> ButtonClickEvent;

		public void OnButtonClick()
		{
			if (ButtonClickEvent != null)
			{
				ButtonClickEvent(ButtonClickId.Default);
			}
		}

		public void Initialize(SharedUiInitdata initData)
		{
			if (_notifications == null)
			{
				// The cast yields null if the resolved service is not a GameNotificationService.
				_notifications = ResolveDependency<INotificationService>() as GameNotificationService;
			}
			_notifications.Initialize(initData.GameAppTools);

			// Only the first call passes game info and resources. Every call then updates the map
			// navigation tools.
			if (_armyManager == null)
			{
                _armyManager = GetComponentInChildren<UnitUiGroupViewManager>();
				_armyManager.Initialize(initData.GameInfo, initData.GameResources);
				// This adds only the handlers attached to ButtonClickEvent at this moment, so
				// handlers added later are not called from this manager.
				_armyManager.ButtonClickEvent += ButtonClickEvent;
			}
			_armyManager.Initialize(initData.MapNavigationTools);

			if (_chatManager == null)
			{
				_chatManager = GetComponentInChildren<ChatManager>();
				_chatManager.Initialize(initData.GameInfo, initData.GameResources, initData.MessageCommands, _notifications, initData.GameAppTools);
				_chatManager.ButtonClickEvent += ButtonClickEvent;
			}
			else
			{
				// On repeat calls the chat keeps its first setup and only receives the new app
				// tools.
				_chatManager.Initialize(initData.GameAppTools);
			}
		}

        public IUiUnitViewManager ArmyManager { get { return _armyManager; } }

        public IChatService Chat { get { return _chatManager; } }

		public void SetDisplayMode(UiDisplayMode displayMode)
		{
			// Each mode changes one group, so RealmTutorial1 hides the HUD and RealmTutorial2
			// shows it again. Modes not listed change nothing.
			switch (displayMode)
			{
				case UiDisplayMode.RealmNamed:
				case UiDisplayMode.RealmTutorial1:
					ChangeUiVisibility(_hudElements, false);
					break;
				case UiDisplayMode.RealmTutorial2:
					ChangeUiVisibility(_hudElements, true);
					break;
				case UiDisplayMode.RealmNotNamed:
					ChangeUiVisibility(_hideIfRealNotCreated, false);
					break;
				case UiDisplayMode.RealmDefault:
					ChangeUiVisibility(_hideIfRealNotCreated, true);
					break;
				case UiDisplayMode.WorldTutorial:
				case UiDisplayMode.WorldTutorialBattleWin:
					ChangeUiVisibility(_hideInTutorial2World, false);
					break;
				case UiDisplayMode.WorldDefault:
					ChangeUiVisibility(_hideInTutorial2World, true);
					break;
			}
		}

		/// <summary>
		/// Resolves lazily, so this works even before Initialize.
		/// </summary>
		public INotificationService Notifications { get { return _notifications ?? (_notifications = ResolveDependency<INotificationService>() as GameNotificationService); } }

		public IUiTooltip Tooltip { get {  return _tooltip; } }

		#endregion ISharedGameUi Members

		[Header("Hideable objects")]
		[SerializeField]
		private GameObject[] _hudElements;

		[Header("Hide if realm not created")]
		[SerializeField]
		private GameObject[] _hideIfRealNotCreated;

		[Header("Hide if realm not created")]
		[SerializeField]
		private GameObject[] _hideInTutorial2World;

		[Header("Buttons")]
		[SerializeField]
		private Button _armyButton;

		[SerializeField]
		private Button _chatButton;

		[Header("Tooltip")]
		[SerializeField]
		private GameUiTooltipBehaviour _tooltip;

		private GameNotificationService _notifications;

		private ChatManager _chatManager;

		private UnitUiGroupViewManager _armyManager;

		private void Start()
		{
			// Both buttons raise ButtonClickId.Default, so handlers cannot tell which one was
			// pressed.
			_armyButton.onClick.AddListener(OnButtonClick);
			_chatButton.onClick.AddListener(OnButtonClick);
		}

		private void ChangeUiVisibility(GameObject[] array, bool isVisible)
		{
			// An unassigned group is skipped.
			if (array == null)
			{
				return;
			}
			for (int i = 0; i < array.Length; i++)
			{
				array[i].SetActive(isVisible);
			}
		}
	}
}
