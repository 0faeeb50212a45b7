/*
 * Drives the mail popup's two views: reading a received letter and writing one. MailState picks
 * the view through SetReadMailState or SetWriteMailState. Reply switches a read letter to writing
 * back to the same user, and Send passes trimmed text to the parent state and closes. Opening the
 * touch keyboard lifts the letter to the top of the screen, and Update restores it to the centre
 * once the keyboard is no longer active.
 */
using GameLogic;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
	public class MailBehaviour : GarrolorBehaviour<MailState>
	{
		[Header("Common")]
		public RectTransform _canvas;

		[Header("Read State")]
		public GameObject _readStateRoot;
		public Text _mailText;

		[Header("Write State")]
		public GameObject _writeStateRoot;
		public GameObject _writeLetterRoot;
		public GameObject _messangerPicture;
		public InputField _inputFieldMail;
		public Button _sendButton;

		/// <summary>
		/// Recipient for Send and Reply, set by whichever state setter ran last.
		/// </summary>
		private IUserInfo _userInfo;
		private TouchScreenKeyboard _keyboard;

		#region Public API:

		public void OnInputMessageSelect()
		{
			OpenKeyboard();
		}

		public void OnReplyClicked()
		{
			SetWriteMailState(_userInfo);
		}

		public void OnSendClicked()
		{
			var text = _inputFieldMail.text;
			// Leading and trailing spaces, tabs and line breaks are removed; text that is empty
			// after trimming sends nothing and keeps the popup open.
			text = text.Trim(new[] { ' ', '\t', '\n', '\r' });
			if (!string.IsNullOrEmpty(text))
			{
				ParentState.SendMail(_userInfo.Id, text);
				OnClose();
			}
		}

		public void SetWriteMailState(IUserInfo userInfo)
		{
			_userInfo = userInfo;
			_inputFieldMail.text = GetDefaultLetterText(_userInfo.Name);

			SetMailState(MailStateId.Write);
		}
		
		public void SetReadMailState(IUserInfo userInfo, ITextNotification message)
		{
			_userInfo = userInfo;
			SetMailState(MailStateId.Read);
			SetMailText(string.Format("Mail from {0}\n\n{1}", userInfo.Name, message.Text));
		}

		public void SetMailText(string text)
		{
			_mailText.text = text;
		}
		
		#endregion

		#region Monobehaviour:

		private void Start()
		{
			SetWriteStateRootToCenterOfScreen();
		}

		private void Update()
		{
			// Polls the keyboard each frame, since its dismissal shows only through the active
			// flag.
			if (_keyboard != null && !_keyboard.active)
			{
				CloseKeyboard();
			}
		}
		
		#endregion

		#region Private methods:
		
		private void SetMailState(MailStateId state)
		{
			switch (state)
			{
				case MailStateId.Read:
					{
						_readStateRoot.SetActive(true);
						_writeStateRoot.SetActive(false);
						break;
					}

				case MailStateId.Write:
					{
						_readStateRoot.SetActive(false);
						_writeStateRoot.SetActive(true);
						break;
					}
			}
		}

		private void OpenKeyboard()
		{
			_keyboard = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.Default, true, false, false, false,
				string.Empty);

			SetWriteStateRootToTopOfScreen();
		}

		private void CloseKeyboard()
		{
			SetWriteStateRootToCenterOfScreen();
			_sendButton.Select();
			if (_keyboard != null)
			{
				_keyboard.active = false;
				_keyboard = null;
			}
		}

		private void SetWriteStateRootToCenterOfScreen()
		{
			var writeRootTransform = _writeLetterRoot.transform as RectTransform;
			// Pulls the letter down by half the canvas height and up by half its own: a 1920-tall
			// canvas and a 600-tall letter give y = -960 + 300 = -660.
			writeRootTransform.anchoredPosition = new Vector2(0, -_canvas.sizeDelta.y / 2 + writeRootTransform.sizeDelta.y / 2);
			var messangerPictureTransform = _messangerPicture.transform as RectTransform;
			var pos = messangerPictureTransform.anchoredPosition;
			pos.y = 0;
			messangerPictureTransform.anchoredPosition = pos;
		}

		private void SetWriteStateRootToTopOfScreen()
		{
			var writeRootTransform = _writeLetterRoot.transform as RectTransform;
			writeRootTransform.anchoredPosition = new Vector3(0, 0);
			var messangerPictureTransform = _messangerPicture.transform as RectTransform;
			var pos = messangerPictureTransform.anchoredPosition;
			// Raises the messenger picture by half the canvas height while the keyboard is open;
			// the centre layout puts it back at y = 0.
			pos.y = _canvas.sizeDelta.y / 2;
			messangerPictureTransform.anchoredPosition = pos;
		}

		private string GetDefaultLetterText(string toUserName)
		{
			var name = GameInfo.Instance.Player.Name;
			// Greeting followed by blank lines for the body, then "Best regards, " plus the
			// player's name, or just "Best regards." when the name is null or empty.
			var start = string.Format("Dear {0},\n\n\n\n", toUserName);
			var ending = string.Empty;
			if (!string.IsNullOrEmpty(name))
			{
				ending = "Best regards, " + name + ".";
			}
			else
			{
				ending = "Best regards.";
			}
			start += ending;
			return start;
		}

		#endregion
	}
}
