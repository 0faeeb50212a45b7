using System;

using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    /// <summary>View of a state whose content is split into tabs: one tab is shown at a time.</summary>
    public abstract class TabControlBehaviour<TState> : GarrolorBehaviour<TState>
        where TState : PrineFen.Foundation.Unity.UnityAppState
    {
        /// <summary>
        /// Serializable so Unity shows and saves the tab list in the inspector.
        /// </summary>
        [Serializable]
        public class TabMenu
        {
            /// <summary>Caption of the tab's button.</summary>
            public Text Caption;

            /// <summary>Shown while the tab is active.</summary>
            public GameObject MenuContent;

            /// <summary>Mark of the active tab on its button (optional).</summary>
            public GameObject ActiveMark;
        }

        #region variables

        [Header("Tabs")]
        [SerializeField]
        protected TabMenu[] _menus;

        /// <summary>
        /// The tab shown at Start. An index outside the tab list hides every tab.
        /// </summary>
        [SerializeField]
        private int _activeTabIndex;

        #endregion variables

        public int ActiveTabIndex
        {
            get { return _activeTabIndex; }
        }

        /// <summary>Tab button handler: shows the tab of the given index.</summary>
        public void OnClickChangeMenu(int tabIndex)
        {
            // Out-of-range clicks and clicks on the active tab do nothing, so OnButtonClick and
            // OnTabIndexChanged run only on a real change.
            if (tabIndex < 0 || tabIndex >= _menus.Length || tabIndex == _activeTabIndex)
            {
                return;
            }

            _activeTabIndex = tabIndex;
            ShowActiveTab();
            OnButtonClick();
            OnTabIndexChanged(tabIndex);
        }

        protected virtual void OnTabIndexChanged(int tabIndex)
        {
        }

        /// <summary>
        /// Applies the serialized index. A subclass that overrides this must call base to show a
        /// tab and get the first OnTabIndexChanged.
        /// </summary>
        protected virtual void Start()
        {
            ShowActiveTab();
            OnTabIndexChanged(_activeTabIndex);
        }

        private void ShowActiveTab()
        {
            for (int i = 0; i < _menus.Length; i++)
            {
                bool active = i == _activeTabIndex;
                // Content and mark are each optional per tab, and null ones are skipped.
                if (_menus[i].MenuContent != null)
                {
                    _menus[i].MenuContent.SetActive(active);
                }
                if (_menus[i].ActiveMark != null)
                {
                    _menus[i].ActiveMark.SetActive(active);
                }
            }
        }
    }
}
