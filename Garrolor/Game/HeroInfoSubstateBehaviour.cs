/*
 * Hero-info view that adds a list of stat rows, built from a prefab under a root transform, and
 * fades that list in and out together with the base show and hide animations.
 */
using System.Collections;
using UnityEngine;

namespace Garrolor.Game
{
    public class HeroInfoSubstateBehaviour : AltarSubstateBehaviourBase
    {
        #region Editor
        [SerializeField, Header("Characteristics")]
        private ResourceValueBehaviour _characteristicPrefab;

        [SerializeField]
        private Transform _characteristicsRoot;
        #endregion

        #region Public methods
        public void AddCharacterstic(Sprite icon, string name, int value)
        {
            ResourceValueBehaviour characteristic = Instantiate(_characteristicPrefab);
            // Row text is the name and value joined by a space, e.g. "Speed 4".
            characteristic.SetValue(string.Format("{0} {1}", name, value), true);
            characteristic.Icon.sprite = icon;
            // Passing false keeps the prefab's local layout values under the new parent instead of
            // its world position.
            characteristic.transform.SetParent(_characteristicsRoot, false);
            characteristic.gameObject.SetActive(true);
        }

        public void ClearCharacteristics()
        {
            // Unity's Destroy is deferred to the end of the frame, so the child count and indexes
            // stay valid throughout this loop.
            int count = _characteristicsRoot.childCount;
            for (int i = 0; i < count; i++)
            {
                Transform child = _characteristicsRoot.GetChild(i);
                Destroy(child.gameObject);
            }
        }
        #endregion

        #region GarrolorSubstateBehaviour methods
        public override IEnumerator Show()
        {
            // Requires a FadeUiAnimation component on the characteristics root; the fade from 0 to
            // 1 starts before the base show enumerator is returned.
            FadeUiAnimation animation = _characteristicsRoot.GetComponent<FadeUiAnimation>();
            animation.Initialize(0, 1);
            animation.Play();
            return base.Show();
        }

        public override IEnumerator Hide()
        {
            FadeUiAnimation animation = _characteristicsRoot.GetComponent<FadeUiAnimation>();
            // Mirrors Show with a fade from 1 to 0.
            animation.Initialize(1, 0);
            animation.Play();
            return base.Hide();
        }
        #endregion
    }
}
