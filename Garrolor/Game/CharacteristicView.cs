/*
 * Fills one characteristic row. The name text and the next-level text are optional and checked for
 * null, while the icon and the value text are required.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    /// <summary>A characteristic: its name, icon, value and the gain at the next level.</summary>
    public class CharacteristicView : MonoBehaviour
    {
        [SerializeField]
        private Text _nameText;

        [SerializeField]
        private Image _icon;

        [SerializeField]
        private Text _valueText;

        [SerializeField]
        private Text _nextLevelValueText;

        public void Initialize(string name, Sprite icon, int value, int nextLevelValue = 0)
        {
            if (_nameText != null)
            {
                _nameText.text = name;
            }

            _icon.sprite = icon;

            _valueText.text = value.ToString();
            // For example, Initialize(name, icon, 0) shows no value text at all.
            _valueText.gameObject.SetActive(value != 0);

            if (_nextLevelValueText != null)
            {
                // For example, a nextLevelValue of 3 shows "+3"; the default of 0 hides the text,
                // so callers with no next level can leave the argument out.
                _nextLevelValueText.text = string.Format("+{0}", nextLevelValue);
                _nextLevelValueText.gameObject.SetActive(nextLevelValue != 0);
            }
        }
    }
}
