/*
 * Shows one randomly chosen loading hint and shrinks the label and its container to fit short
 * text. Awake picks a localization id and sets the localized text. If the preferred width is
 * smaller than the label's current width, it narrows the label to that width and makes the
 * container 80 units wider than the label.
 */
namespace Garrolor.Game
{
    using UnityEngine;
    using UnityEngine.UI;
    using PrineFen.Foundation.Unity;

    public class GameHintBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Total horizontal padding added to the label width to size the container. For example, a
        /// 300-wide label gives a 380-wide container.
        /// </summary>
        private const int LeftAndRightTextMargin = 80;

        [SerializeField]
        private Text _hintText;

        private string[] _masLocalizeId = new string[] {
            "loading_hints.academy_desc",
            "loading_hints.altar_desc",
            "loading_hints.barracks_desc",
            "loading_hints.blacksmith_desc",
            "loading_hints.embassy_desc",
            "loading_hints.farm_desc",
            "loading_hints.garrison_desc",
            "loading_hints.market_desc",
            "loading_hints.mine_desc",
            "loading_hints.palace_desc",
            "loading_hints.roads_desc",
            "loading_hints.sawmill_desc",
            "loading_hints.storage_desc",
            "loading_hints.watchtower_desc"
        };

        private void Awake()
        {
            // The int overload of Random.Range excludes the maximum, so any index from 0 to Length
            // - 1 can be picked.
            var idx = Random.Range(0, _masLocalizeId.Length);
            _hintText.text = _masLocalizeId[idx].Localized();

            var hintTransf = _hintText.transform as RectTransform;
            if (hintTransf != null)
            {
                // Text at least as wide as the label keeps the authored sizes; only narrower text
                // resizes anything.
                if (_hintText.preferredWidth < hintTransf.rect.width)
                {
                    hintTransf.sizeDelta = new Vector2(_hintText.preferredWidth, hintTransf.rect.height);

                    var hintContainerTransf = gameObject.transform as RectTransform;
                    if (hintContainerTransf != null)
                    {
                        hintContainerTransf.sizeDelta = new Vector2(hintTransf.sizeDelta.x + LeftAndRightTextMargin, hintContainerTransf.sizeDelta.y);
                    }
                }   
            }
        }
    }
}
