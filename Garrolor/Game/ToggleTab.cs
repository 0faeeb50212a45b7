using System;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    /// <summary>A group of toggles of which one is on; tells the index of a toggle that is clicked.</summary>
    public class ToggleTab : MonoBehaviour
    {
        [SerializeField]
        private Toggle[] _toggles;

        private Action<bool, int> _toggleClicked;

        /// <summary>Turns on the toggle of the index, the others off.</summary>
        public void SetToggleIndex(int index)
        {
            for (int i = 0; i < _toggles.Length; i++)
            {
                // An index out of range turns every toggle off. Each isOn change raises
                // onValueChanged, so subscribers hear the change.
                _toggles[i].isOn = i == index;
            }
        }

        /// <summary>The handler gets whether the toggle is on and its index.</summary>
        public void SubscribeOnToggleClick(Action<bool, int> handler)
        {
            _toggleClicked += handler;
        }

        private void Awake()
        {
            for (int i = 0; i < _toggles.Length; i++)
            {
                // A copy is made per iteration because the for variable is shared; without it,
                // every listener would see the final index.
                int index = i;
                _toggles[i].onValueChanged.AddListener(isOn => OnToggleClicked(isOn, index));
            }
        }

        private void OnToggleClicked(bool isOn, int index)
        {
            if (_toggleClicked != null)
            {
                _toggleClicked(isOn, index);
            }
        }

        private void OnDestroy()
        {
            // Handlers are cleared on destroy so subscribers are not held by this object.
            _toggleClicked = null;
        }
    }
}
