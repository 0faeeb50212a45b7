/*
 * Shows the time left on a realm buff as localized text and hides the display once no seconds
 * remain. Initialize stores the buff and draws at once. After that, Update checks every frame but
 * rewrites the text only when the whole-second count differs from the one last drawn.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    /// <summary>Time left of a realm buff (the shield); hidden when the buff is over.</summary>
    public class RealmBuffTimeCounter : MonoBehaviour
    {
        [SerializeField]
        private GameObject _root;

        [SerializeField]
        private Text _timeText;

        private RealmBuffInfo _buffInfo;
        /// <summary>
        /// Holds the last count drawn; Initialize resets it to -1 so that a new buff is drawn even
        /// when its count matches the old buff's.
        /// </summary>
        private long _shownSeconds = -1;

        public void Initialize(RealmBuffInfo buffInfo)
        {
            _buffInfo = buffInfo;
            _shownSeconds = -1;
            UpdateTime();
        }

        private void Update()
        {
            UpdateTime();
        }

        private void UpdateTime()
        {
            long secondsLeft = GameHelpers.GetTimeToEndOfRealmBuff(_buffInfo);
            if (secondsLeft == _shownSeconds)
            {
                return;
            }

            _shownSeconds = secondsLeft;
            Root.SetActive(secondsLeft > 0);
            if (secondsLeft > 0)
            {
                _timeText.text = MessageHelpers.GetLocalizedTimeSpan(TimeSpan.FromSeconds(secondsLeft));
            }
        }

        private GameObject Root
        {
            get { return _root != null ? _root : _timeText.gameObject; }
        }
    }
}
