/*
 * Forwards the tile layer's info and map-signs clicks to subscribers with null event args, and
 * toggles the layer root and the map-signs button. Disabling the layer also hides the map-signs
 * button, but enabling it does not bring the button back.
 */
using System;
using UnityEngine;

namespace Garrolor.Game
{
	internal class GameUiController_TileView : MonoBehaviour, IGameUi_TileView
	{
		[SerializeField]
		private GameObject _layerRoot;

		[SerializeField]
		private GameObject _mapSignsButton;

		/// <summary>
		/// Starts false whatever the layer root's scene state, so a first Enabled = false changes
		/// nothing on screen.
		/// </summary>
		private bool _enabled;

		private EventHandler _onInfoButtonClicked;

		private EventHandler _onMapSignsClicked;

		public event EventHandler TileInfoClicked
		{
			add
			{
				_onInfoButtonClicked += value;
			}
			remove
			{
				_onInfoButtonClicked -= value;
			}
		}

		public event EventHandler MapSignsClicked
		{
			add
			{
				_onMapSignsClicked += value;
			}
			remove
			{
				_onMapSignsClicked -= value;
			}
		}

		public void OnTileInfoClicked()
		{
			if(_onInfoButtonClicked != null)
			{
				_onInfoButtonClicked(this, null);
			}
		}

		public void OnMapSignsClicked()
		{
			if(_onMapSignsClicked != null)
			{
				_onMapSignsClicked(this, null);
			}
		}

		private void OnDestroy()
		{
			// Drops all subscribers of both events.
			_onInfoButtonClicked = null;
			_onMapSignsClicked = null;
		}

		public bool Enabled
		{
			get
			{
				return _enabled;
			}
			set
			{
				if(_enabled != value)
				{
					_enabled = value;
					_layerRoot.SetActive(_enabled);
					if(!_enabled)
					{
						_mapSignsButton.SetActive(false);
					}
				}
			}
		}

		public bool MapSignsEnabled
		{
			get
			{
				return _mapSignsButton.activeSelf;
			}
			set
			{
				_mapSignsButton.SetActive(value);
			}
		}
	}
}
