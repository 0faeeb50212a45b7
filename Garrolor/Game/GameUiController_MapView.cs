/*
 * Relays clicks on map-frame buttons to subscribers through three events that carry a user id or a
 * battle id. The public On...Clicked methods are the entry points for the buttons. Each forwards a
 * click only while Enabled is true and a handler exists, so clicks made while disabled are
 * dropped, not queued. OnDestroy clears every handler so the destroyed object keeps no
 * subscribers.
 */
using System;
using UnityEngine;

namespace Garrolor.Game
{
	/// <summary>Buttons of the map frames (capitals, auto battles); while disabled their clicks are ignored.</summary>
	internal class GameUiController_MapView : MonoBehaviour, IGameUi_MapView
	{
		/// <summary>
		/// Starts true, so clicks pass until something turns the view off.
		/// </summary>
		private bool _enabled = true;

		private Action<int> _onCapitalTileButtonClicked;

		private Action<int> _onAutoBattleButtonClicked;

		private Action<int> _onCapitalChatButtonClicked;

		public event Action<int> CapitalTileButtonClicked
		{
			add
			{
				_onCapitalTileButtonClicked += value;
			}
			remove
			{
				_onCapitalTileButtonClicked -= value;
			}
		}

		public event Action<int> AutoBattleButtonClicked
		{
			add
			{
				_onAutoBattleButtonClicked += value;
			}
			remove
			{
				_onAutoBattleButtonClicked -= value;
			}
		}

		public event Action<int> CapitalChatButtonClicked
		{
			add
			{
				_onCapitalChatButtonClicked += value;
			}
			remove
			{
				_onCapitalChatButtonClicked -= value;
			}
		}

		public void OnCapitalTileButtonClicked(int userId)
		{
			// The delegate is null when no one has subscribed, hence the second check.
			if(_enabled && _onCapitalTileButtonClicked != null)
			{
				_onCapitalTileButtonClicked(userId);
			}
		}

		public void OnAutoBattleButtonClicked(int battleId)
		{
			if(_enabled && _onAutoBattleButtonClicked != null)
			{
				_onAutoBattleButtonClicked(battleId);
			}
		}

		public void OnCapitalChatButtonClicked(int userId)
		{
			if(_enabled && _onCapitalChatButtonClicked != null)
			{
				_onCapitalChatButtonClicked(userId);
			}
		}

		private void OnDestroy()
		{
			// Dropping the handlers releases the subscribers held by this component.
			_onCapitalTileButtonClicked = null;
			_onAutoBattleButtonClicked = null;
			_onCapitalChatButtonClicked = null;
		}

		public bool Enabled
		{
			get
			{
				return _enabled;
			}
			set
			{
				_enabled = value;
			}
		}
	}
}
