/*
 * Drives the altar's hero-store page, paging through the heroes in GameInfo.Instance.HeroStore. On
 * push it takes an int argument as the starting index, copies the store into a list and shows that
 * hero. Previous and next move one step, and info opens HeroInfoSubstate with the current index.
 * The list is filled only on push and emptied on pop, so changes to the store made while the page
 * is open are not seen until the next push. Handlers for the behaviour's buttons are attached and
 * removed in SubscribeForEvents and UnSubscribeForEvents.
 */
using System.Collections.Generic;
using PrineFen.Foundation;

namespace Garrolor.Game
{
    public class HeroStoreSubstate : AltarSubstateBase<HeroStoreSubstateBehaviour>
    {
        #region Private fields
        private readonly List<HeroStoreItem> _storeItems = new List<HeroStoreItem>();
        private int _currentStoreIndex;
        #endregion

        #region Substate implementation
        protected override void OnPush(object[] args)
        {
            base.OnPush(args);
            // If several ints are passed the last one wins. With none, the index kept from the
            // previous push is used.
            foreach (object arg in args)
            {
                if (arg is int)
                {
                    _currentStoreIndex = (int)arg;
                }
            }

            _storeItems.Clear();
            foreach (HeroStoreItem item in GameInfo.Instance.HeroStore)
            {
                _storeItems.Add(item);
            }

            ShowStoreItem(_currentStoreIndex);
        }

        protected override void OnPop()
        {
            base.OnPop();
            _storeItems.Clear();
        }
        #endregion

        #region AltarSubstateBase methods
        protected override void SubscribeForEvents()
        {
            base.SubscribeForEvents();
            SubstateBehaviour.PreviousButtonClicked += OnPreviousButtonClicked;
            SubstateBehaviour.NextButtonClicked += OnNextButtonClicked;
            SubstateBehaviour.InfoButtonClicked += OnInfoButtonClicked;
        }

        protected override void UnSubscribeForEvents()
        {
            base.UnSubscribeForEvents();
            SubstateBehaviour.PreviousButtonClicked -= OnPreviousButtonClicked;
            SubstateBehaviour.NextButtonClicked -= OnNextButtonClicked;
            SubstateBehaviour.InfoButtonClicked -= OnInfoButtonClicked;
        }

        protected override void UpdateButtons()
        {
            // The base button update is skipped when no hero is shown, which happens when the
            // store is empty.
            if (HeroItem != null)
            {
                base.UpdateButtons();
            }
        }

        protected override void OnBackButtonClicked()
        {
            // Back exits the whole active state, not only this substate.
            AppTools.StateManager.ActiveState.Exit();
        }
        #endregion

        #region Private methods
        private void ShowStoreItem(int index)
        {
            // Empty store: the hero is cleared and all actions are hidden. SetPage(0, 0) then
            // shows "1/0" with both arrows disabled.
            if (_storeItems.Count == 0)
            {
                HeroItem = null;
                SubstateBehaviour.ShowHireButton(false);
                SubstateBehaviour.ShowCancelButton(false);
                SubstateBehaviour.ShowBoostButton(false);
                SubstateBehaviour.ShowTaskProgress(false);
                SubstateBehaviour.SetPage(0, 0);
                return;
            }

            // Clamps into range. With 3 items, -1 becomes 0 and 3 becomes 2, so stepping past
            // either end stays on the first or last hero.
            _currentStoreIndex = index < 0 ? 0 : (index >= _storeItems.Count ? _storeItems.Count - 1 : index);
            HeroItem = _storeItems[_currentStoreIndex];
            SubstateBehaviour.SetPage(_currentStoreIndex, _storeItems.Count);
            UpdateView();
        }

        private void OnPreviousButtonClicked()
        {
            ShowStoreItem(_currentStoreIndex - 1);
        }

        private void OnNextButtonClicked()
        {
            ShowStoreItem(_currentStoreIndex + 1);
        }

        private void OnInfoButtonClicked()
        {
            if (HeroItem != null)
            {
                // The current index goes along with the hero and the page's other data.
                StateManager.SetState<HeroInfoSubstate>(GameResources, Tile, HeroItem, CompletedElements, _currentStoreIndex);
            }
        }
        #endregion
    }
}
