/*
 * Relays the unit view's stop, army-management, garrison and group-frame actions to event
 * subscribers. It also exposes the view's buttons and sections for showing, hiding and enabling.
 * The three click handlers raise their event with a fresh EventArgs. OnGroupFrameAction re-raises
 * with this view as sender and the original args.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
	internal partial class GameUiController_UnitView : MonoBehaviour, IGameUi_UnitView
	{
		[SerializeField]
		private Button _stopButton;

		[SerializeField]
		private Button _armyManagementButton;

		[SerializeField]
		private Button _garrisonButton;

		[SerializeField]
		private GameObject _armyNameRoot;

		[SerializeField]
		private Text _armyName;

		[SerializeField]
		private GameObject _root;

		private EventHandler _stopClicked;

		private EventHandler _openArmyManagement;

		private EventHandler _showeGarrison;

		private EventHandler<GroupFrameEventArgs> _groupFrameAction;

		public event EventHandler Stoped
		{
			add
			{
				_stopClicked += value;
			}
			remove
			{
				_stopClicked -= value;
			}
		}

		public event EventHandler ShowArmyManagement
		{
			add
			{
				_openArmyManagement += value;
			}
			remove
			{
				_openArmyManagement -= value;
			}
		}

		public event EventHandler ShowGarrisonDialog
		{
			add
			{
				_showeGarrison += value;
			}
			remove
			{
				_showeGarrison -= value;
			}
		}

		public event EventHandler<GroupFrameEventArgs> GroupFrameAction
		{
			add
			{
				_groupFrameAction += value;
			}
			remove
			{
				_groupFrameAction -= value;
			}
		}
		public void OnStopButtonClicked()
		{
			if(_stopClicked != null)
			{
				_stopClicked(this, new EventArgs());
			}
		}

		public void OnGroupManagementClicked()
		{
			if(_openArmyManagement != null)
			{
				_openArmyManagement(this, new EventArgs());
			}
		}

		public void OnGarrisonClicked()
		{
			if(_showeGarrison != null)
			{
				_showeGarrison(this, new EventArgs());
			}
		}

		/// <summary>
		/// Subscribers receive this view as sender instead of whatever sender raised the original
		/// action; args pass through unchanged.
		/// </summary>
		public void OnGroupFrameAction(object sender, GroupFrameEventArgs args)
		{
			if(_groupFrameAction != null)
			{
				_groupFrameAction(this, args);
			}
		}

		/// <summary>
		/// Clears only the stop button and root references; other fields and subscriber delegates
		/// are left as they are.
		/// </summary>
		private void OnDestroy()
		{
			_stopButton = null;
			_root = null;
		}

		[Tutorial]
		public Button StopButton
		{
			get
			{
				return _stopButton;
			}
		}

		[Tutorial]
		public Button ArmyButton
		{
			get
			{
				return _armyManagementButton;
			}
		}

		[Tutorial]
		public Button GarrisonButton
		{
			get
			{
				return _garrisonButton;
			}
		}

		/// <summary>
		/// activeSelf reports only the root's own flag, not whether a parent keeps it hidden.
		/// </summary>
		public bool Visible
		{
			get
			{
				return _root.activeSelf;
			}
			set
			{
				_root.SetActive(value);
			}
		}

		/// <summary>
		/// Affects only whether the stop button can be pressed; whether it is shown is controlled
		/// separately by ShowStopButton.
		/// </summary>
		public bool EnableStopButton
		{
			get
			{
				return _stopButton.interactable;
			}
			set
			{
				this._stopButton.interactable = value;
			}
		}

		public string ArmyName
		{
			get
			{
				return _armyName.text;
			}
			set
			{
				_armyName.text = value;
			}
		}

		/// <summary>
		/// Shows or hides the whole name row; the text set through ArmyName is kept while hidden.
		/// </summary>
		public bool ShoweArmyName
		{
			get
			{
				return this._armyNameRoot.activeSelf;
			}
			set
			{
				this._armyNameRoot.SetActive(value);
			}
		}

		/// <summary>
		/// Toggles the button's own GameObject, independent of the interactable state set by
		/// EnableStopButton.
		/// </summary>
		public bool ShowStopButton
		{
			get
			{
				return this._stopButton.gameObject.activeSelf;
			}
			set
			{
				this._stopButton.gameObject.SetActive(value);
			}
		}

		public bool ShowArmyManagementButton
		{
			get
			{
				return this._armyManagementButton.gameObject.activeSelf;
			}
			set
			{
				this._armyManagementButton.gameObject.SetActive(value);
			}
		}

		public bool ShowGarrisonButton
		{
			get
			{
				return this._garrisonButton.gameObject.activeSelf;
			}
			set
			{
				this._garrisonButton.gameObject.SetActive(value);
			}
		}
	}
}
