/*
 * Shows a battle notification that counts down a unit battle's preparation time and lets the
 * player open that battle. Initialize stores the battle and reveals the show-battle button. Update
 * then recomputes the remaining time every frame from the battle's preparation and elapsed times.
 * A button click forwards the stored battle to ShowUnitBatleClicked subscribers.
 */
using GameLogic;
using PrineFen.Foundation;
using ServerApi;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
	/// <summary>
	/// Represents a notification behaviour for battle time.
	/// </summary>
	public class BattleNotificationBehaviour : NotificationBehaviour
	{
		[Header("Time")]
		[SerializeField] private Text _prepTimeText;
		[SerializeField] private GameObject _prepTimeBG;

		[SerializeField, Header("Buttons")] private Button _showBattleButton;

		private UnitBattle _unitBattle;
		/// <summary>
		/// Backing delegate for ShowUnitBatleClicked, kept private so OnDestroy can drop every
		/// subscriber at once.
		/// </summary>
		private System.Action<UnitBattle> _showBatleClicked;

		#region Public API:

		/// <summary>
		/// Raises when assigned unit battle notification was clicked somewhere in local notification area.
		/// </summary>
		public event System.Action<UnitBattle> ShowUnitBatleClicked
		{
			add { _showBatleClicked += value; }
			remove { _showBatleClicked -= value; }
		}

		/// <summary>
		/// Initialize object for battle notification.
		/// </summary>
		/// <param name="unitBattle">Battle what need to notify.</param>
		public void Initialize(IGameResources gameResources, IUserInfo userInfo, UnitBattle unitBattle)
		{
			// The base class receives null as its first argument; the private overload below
			// stores the battle itself.
			base.Initialize(null, gameResources, userInfo);
			Initialize(unitBattle);
		}

		#endregion

		#region Monobehaviour:

		private void Start()
		{
			_showBattleButton.onClick.AddListener(OnShowBattleClicked);
		}

		private void OnDestroy()
		{
			_showBattleButton.onClick.RemoveAllListeners();
			_showBatleClicked = null;
		}

		private void Update()
		{
			if (_unitBattle != null)
			{
				// Remaining time is preparation minus elapsed seconds, e.g. 90 - 30 gives a
				// 60-second countdown; at zero or below the background is hidden and the message
				// switches to the fight text.
				var prepTime = System.TimeSpan.FromSeconds(_unitBattle.PreparationTime - _unitBattle.ElapsedTime);
				var hasThisState = prepTime.TotalSeconds > 0;
				_prepTimeBG.SetActive(hasThisState);
				if (hasThisState)
				{
					SetMessageText("Prepare for battle:", DefaultMessageColor);
					_prepTimeText.text = MessageHelpers.GetFormattedTimeSpan(prepTime);
				}
				else
				{
					SetMessageText("Fight...", DefaultMessageColor);
				}
			}
		}

		#endregion

		#region Private methods:

		private void Initialize(UnitBattle unitBattle)
		{
			_unitBattle = unitBattle;
			_showBattleButton.gameObject.SetActive(true);
		}

		private void OnShowBattleClicked()
		{
			// Stays null until someone subscribes, so a click with no subscribers is ignored.
			if (_showBatleClicked != null)
			{
				_showBatleClicked(_unitBattle);
			}
		}

		#endregion
	}
}
