/*
 * Popup state that opens the mail screen in read or write mode. OnPush requires an IGameCommands
 * and a PushParams among its arguments. OnLevelLoaded hands the chosen mode and user to
 * MailBehaviour. The behaviour calls back SendMail to deliver a letter through the game's message
 * commands.
 */
using GameLogic;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
	public class MailState : GarrolorState
	{
		private IGameCommands _gameCommands;
		private PushParams _pushParams;

		#region Public API:

		public PushParams Params { get { return _pushParams; } }

		public override StatePresentationModeId PresentationMode { get { return StatePresentationModeId.Popup; } }

		#endregion

		#region GarrolorState:

		protected override void OnPush(params object[] args)
		{
			base.OnPush(args);
			foreach (var arg in args)
			{
				if (arg is IGameCommands)
				{
					_gameCommands = arg as IGameCommands;
				}
				else if (arg is PushParams)
				{
					_pushParams = arg as PushParams;
				}
			}
			// Throws if either argument is missing, since OnLevelLoaded and SendMail dereference
			// both.
			if (_gameCommands == null || _pushParams == null)
				throw new System.Exception("GameInfo, IGameCommands and PushParams are expected as state arguments");
		}

		protected override void OnLevelLoaded()
		{
			base.OnLevelLoaded();
			var behaviour = ContentManager.GetComponent<MailBehaviour>();
			// If the loaded content has no MailBehaviour, no view is chosen.
			if (behaviour != null)
			{
				var userInfo = _pushParams.User;
				switch (_pushParams.State)
				{
					case MailStateId.Read:
					{
						behaviour.SetReadMailState(_pushParams.User, _pushParams.Mail);
					}
					break;
					case MailStateId.Write:
					{
						behaviour.SetWriteMailState(userInfo);
					}
					break;
				}
			}
		}

		#endregion

		public void SendMail(int userId, string text)
		{
			_gameCommands.Messages.SendMessage(userId, string.Empty, text);
		}

		public void OpenWriteAnswerDialog()
		{
			
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Instantiation performed in GarrolorUiStateManager")]
		public class PushParams
		{
			public MailStateId State;
			public ITextNotification Mail;
			public IUserInfo User;

			/// <summary>
			/// Configures a read popup for one received letter from the given user.
			/// </summary>
			public void StateRead(IUserInfo user, ITextNotification mail)
			{
				State = MailStateId.Read;
				Mail = mail;
				User = user;
			}

			/// <summary>
			/// Sets write mode for the given user; Mail is left unchanged, and the write view does
			/// not read it.
			/// </summary>
			public void StateWrite(IUserInfo user)
			{
				State = MailStateId.Write;
				User = user;
			}
		}
	}
}
