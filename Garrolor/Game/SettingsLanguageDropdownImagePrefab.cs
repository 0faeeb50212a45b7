/*
 * Component on each language dropdown row exposing its Image, so SettingsBehaviour can assign a
 * sprite from its list to every row.
 */
namespace Garrolor.Game
{
    using UnityEngine;
    using UnityEngine.UI;

    public class SettingsLanguageDropdownImagePrefab : MonoBehaviour
    {
        #region Editor Fields

        [SerializeField]
        private Image _itemImage;

        #endregion

        #region Accessors

        public Image ItemImage
        {
            get { return _itemImage; }
            set { _itemImage = value; }
        }

        #endregion
    }
}
