/*
 * Shows a small action menu beside a selected chat entry and passes the clicks on its four buttons
 * to subscribers. A caller passes the clicked element to ChangeVisibility. That method toggles the
 * menu and refreshes the mute icon through UpdateMuteButton. It then moves the menu vertically to
 * the element, clamped to stay on screen, with the pointer on the element's center. Awake hides
 * the menu and sets the button labels first.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using PrineFen.Foundation.Unity;

using Garrolor.Game;

public class ChatSubMenu : MonoBehaviour
{
	#region Events

	/// <summary>
	/// Each of these events attaches handlers directly to its button's onClick, so handlers are
	/// removed the same way and run with no extra checks.
	/// </summary>
	public event UnityAction OnKingdomButtonClick
	{
		add { _kingdomButton.onClick.AddListener(value); }
		remove { _kingdomButton.onClick.RemoveListener(value); }
	}

	public event UnityAction OnMessageButtonClick
	{
		add { _messageButton.onClick.AddListener(value); }
		remove { _messageButton.onClick.RemoveListener(value); }
	}

	public event UnityAction OnMuteButtonClick
	{
		add { _muteButton.onClick.AddListener(value); }
		remove { _muteButton.onClick.RemoveListener(value); }
	}

	public event UnityAction OnProfileButtonClick
	{
		add { _profileButton.onClick.AddListener(value); }
		remove { _profileButton.onClick.RemoveListener(value); }
	}

	#endregion Events

	[SerializeField]
	private RectTransform _pointerRectTransform;

	[SerializeField]
	private Button _kingdomButton;

	[SerializeField]
	private Button _messageButton;

	[SerializeField]
	private Button _muteButton;

	[SerializeField]
	private Button _profileButton;

	[SerializeField]
	private Sprite _muteActiveSprite;

	[SerializeField]
	private Sprite _muteInactiveSprite;

	public ChatElement ChatElement { get; private set; }

	public void ChangeVisibility(ChatElement chatElement)
	{
		// Passing the element already shown clears the selection, so a second click on the same
		// entry closes the menu; any other element replaces it.
		ChatElement = ChatElement != chatElement ? chatElement : null;
		gameObject.SetActive(ChatElement != null);
		UpdateMuteButton();
		
		if (ChatElement != null)
		{

			float centerYInWorldCoordinates = ChatElement.GetCenterYInWorldCoordinates();

			Camera camera = GetComponentInParent<Camera>();
			RectTransform rect = GetComponent<RectTransform>();
			Vector3 worldPosition = rect.position;
			worldPosition.y = centerYInWorldCoordinates;
			rect.position = worldPosition;
			Vector3 screenPosition = camera.WorldToScreenPoint(rect.position);
			// Despite its name this is the menu's height in screen pixels. Example: height 100,
			// factor 1, pivot 0.5 on a 1080-pixel camera: a center at y 1060 gives an upper edge
			// of 1110, so y becomes 1030; a center at y 20 gives a lower edge of -30, so y becomes
			// 50.
			float scaleFactor = rect.rect.height * UnityUiHelper.GetScaleFactor(GetComponentInParent<CanvasScaler>());
			float upperThreshold = screenPosition.y + scaleFactor * rect.pivot.y;
			float underThreshold = screenPosition.y - scaleFactor * (1 - rect.pivot.y);
			if (upperThreshold > camera.pixelHeight)
			{
				screenPosition.y = camera.pixelHeight - scaleFactor * rect.pivot.y;
				rect.position = camera.ScreenToWorldPoint(screenPosition);
			}
			else if (underThreshold < 0)
			{
				screenPosition.y = scaleFactor * (1 - rect.pivot.y);
				rect.position = camera.ScreenToWorldPoint(screenPosition);
			}

			// The pointer is placed after the clamp, at the unclamped center, so it still points
			// at the element when the menu itself was pushed back on screen.
			Vector3 pointerWorldPosition = _pointerRectTransform.position;
			pointerWorldPosition.y = centerYInWorldCoordinates;
			_pointerRectTransform.position = pointerWorldPosition;
		}
	}

	public void UpdateMuteButton()
	{
		if (ChatElement != null)
		{
			IUserInfo currentUser = ChatElement.Data.Sender;
			// The other party is the sender unless there is none or it is the player, in which
			// case the recipient is used; a true MuteState shows the inactive sprite.
			IUserInfo opponentUser = currentUser != null && !currentUser.IsPlayer
				? currentUser
				: ChatElement.Data.Recipient;

			_muteButton.image.sprite = opponentUser.ChatStatus.MuteState
				? _muteInactiveSprite
				: _muteActiveSprite;
		}
	}

	private void Awake()
	{
		gameObject.SetActive(false);

		_messageButton.GetComponentInChildren<Text>().text = UnityExtensions.Localized("buttons.message");
		_profileButton.GetComponentInChildren<Text>().text = UnityExtensions.Localized("buttons.profile");
		_kingdomButton.GetComponentInChildren<Text>().text = UnityExtensions.Localized("buttons.kingdom");
		_muteButton.GetComponentInChildren<Text>().text = UnityExtensions.Localized("buttons.mute");
	}
}
