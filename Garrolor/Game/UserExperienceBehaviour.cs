/*
 * Shows the player's level and experience with texts and a slider. A new value either snaps at
 * once or starts a timed lerp from the bar's current value, which Update advances each frame until
 * it reaches the target. Calling the animated setter during a fill restarts it from wherever the
 * bar is.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    /// <summary>The player's level and the experience bar of the level; the bar runs to a new value.</summary>
    public class UserExperienceBehaviour : MonoBehaviour
    {
        [SerializeField]
        private Text _levelText;

        [SerializeField]
        private Text _xpText;

        [SerializeField]
        private Slider _xpSlider;

        [SerializeField]
        private float _fillDuration = 0.5f;

        private float _startValue;
        private float _targetValue;
        private float _time;
        private bool _isFilling;

        /// <summary>Shows the level and runs the bar to the new experience.</summary>
        public void SetPlayerLevelProgress(int levelXp, int xp, int level)
        {
            SetTexts(levelXp, xp, level);

            float value = GetProgress(levelXp, xp);
            if (!Mathf.Approximately(value, _xpSlider.value))
            {
                _startValue = _xpSlider.value;
                _targetValue = value;
                _time = 0f;
                _isFilling = true;
            }
        }

        /// <summary>Shows the level and the experience at once.</summary>
        public void ForceSetPlayerLevelProgress(int levelXp, int xp, int level)
        {
            SetTexts(levelXp, xp, level);
            // The fill stops first so Update does not overwrite the value set below on the next
            // frame.
            _isFilling = false;
            _xpSlider.value = GetProgress(levelXp, xp);
        }

        private void SetTexts(int levelXp, int xp, int level)
        {
            _levelText.text = level.ToString();
            if (_xpText != null)
            {
                _xpText.text = string.Format("{0}/{1}", xp, levelXp);
            }
        }

        private static float GetProgress(int levelXp, int xp)
        {
            // e.g. 150 of 200 gives 0.75; xp above levelXp is capped at 1, and a levelXp of 0 or
            // less gives 0 instead of dividing by zero.
            return levelXp > 0 ? Mathf.Clamp01(xp / (float)levelXp) : 0f;
        }

        private void Update()
        {
            if (!_isFilling)
            {
                return;
            }

            _time += Time.deltaTime;
            // A zero or negative duration jumps straight to the target in one frame.
            float progress = _fillDuration > 0f ? Mathf.Clamp01(_time / _fillDuration) : 1f;
            _xpSlider.value = Mathf.Lerp(_startValue, _targetValue, progress);
            _isFilling = progress < 1f;
        }
    }
}
