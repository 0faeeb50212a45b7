/*
 * Dialog header that shows either a name-and-level block or a single upgrade caption, depending on
 * which Initialize overload is called; each overload activates one root and deactivates the other.
 */
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class UpgradeDialogHeaderBehaviour : MonoBehaviour
    {
        [Header("Root")]
        [SerializeField]
        private GameObject _infoRoot;

        [SerializeField]
        private GameObject _upgradeRoot;

        [SerializeField]
        [Header("Text")]
        private Text _upgradeText;

        [SerializeField]
        private Text _nameText;

        [SerializeField]
        private Text _levelText;

        /// <summary>
        /// The localized template is formatted with upgradeLevel as its first argument.
        /// </summary>
        public void Initialize(int upgradeLevel)
        {
            _infoRoot.SetActive(false);
            _upgradeRoot.SetActive(true);
            _upgradeText.text = string.Format("upgrades.upgrade_to_level_caption".Localized(), upgradeLevel);
        }

        public void Initialize(string name, int level)
        {
            _upgradeRoot.SetActive(false);
            _infoRoot.SetActive(true);
            _nameText.text = name;
            _levelText.text = level.ToString();
        }

        /// <summary>
        /// Uses the same upgrade block as the level overload, but shows the given text unchanged.
        /// </summary>
        public void Initialize(string text)
        {
            _infoRoot.SetActive(false);
            _upgradeRoot.SetActive(true);
            _upgradeText.text = text;
        }
    }
}
