/*
 * World-selection view that localizes its caption and back label, and lets its controller fill,
 * clear and query the embedded WorldListView.
 */
using System;
using UnityEngine;
using PrineFen.Foundation.Unity;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class GarrolorWorldSelectionBehaviour : GarrolorSubstateBehaviour
    {
        [SerializeField]
        [Header("Static Text")]
        Text _captionText;
        [SerializeField]
        Text _backButtonText;
        [SerializeField]
        [Header("Content")]
        WorldListView _worldList;

        /// <summary>
        /// Handlers are attached straight to the list view, so selection events are raised by the
        /// list, not by this class.
        /// </summary>
        public event Action<WorldInfo> WorldSelected
        {
            add
            {
                _worldList.WorldSelected += value;    
            }
            remove
            {
                _worldList.WorldSelected -= value;
            }
        }

        public void AddWorldInfo(WorldInfo worldInfo, Sprite icon, int tutorialProgress)
        {
            _worldList.AddWorldInfo(worldInfo, icon, tutorialProgress);
        }

        [Tutorial]
        public WorldListContentElementBehaviour GetElementAt(int index)
        {
            // Tutorial code receives the list element's WorldListContentElementBehaviour rather
            // than the raw element.
            return _worldList.GetElementAt(index).GetComponent<WorldListContentElementBehaviour>();
        }

        public void ClearAll()
        {
            _worldList.Clear();
        }
      
        void Start()
        {
            _captionText.text = "buttons.world".Localized();
            _backButtonText.text = "buttons.back".Localized().ToUpper();
        }
    }
}
