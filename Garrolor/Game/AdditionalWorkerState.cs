/*
 * Fullscreen state that drives AdditionalWorkerBehavior. OnInitDependencies resolves
 * IGameCommands, and OnPush picks an IGameAppTools from the push arguments. OnLevelLoaded finds
 * the behaviour, subscribes to its buy event and initializes it with the rules item that has the
 * longest active time. A click either starts a booster purchase coroutine or opens the store. The
 * purchase shows a wait box, waits on the request, closes the box a frame later and exits on
 * success. OnPop disables the worker sale and detaches from the behaviour.
 */
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    public class AdditionalWorkerState : GarrolorState
    {
        private IGameCommands _gameCommands;
        private IGameAppTools _gameAppTools;

        private AdditionalWorkerBehavior _stateBehaviour;
        private IPopupController _waitBox;
        
        public AdditionalWorkerState()
        {
        }

        public override StatePresentationModeId PresentationMode
        {
            get { return StatePresentationModeId.Fullscreen; }
        }

        protected override void OnPush(object[] args)
        {
            base.OnPush(args);

            // Only the last IGameAppTools argument is kept, and other argument types are ignored.
            // Without one, _gameAppTools stays null and the store-opening branch of the click
            // handler cannot run.
            foreach (object arg in args)
            {
                if (arg is IGameAppTools)
                {
                    _gameAppTools = (IGameAppTools) arg;
                }
            }
        }


        protected override void OnPop()
        {
            base.OnPop();

            string type = "Worker";
            // Uses _gameCommands before it is cleared below, so the state expects
            // OnInitDependencies to have run. _stateBehaviour must also be set by OnLevelLoaded
            // before this point.
            _gameCommands.InternalWorkerStore.DisableSaleForInternalStore(type);

            _stateBehaviour.BuySpecialWorkerItem -= OnSpecialWorkerPurchaseClicked;
            _stateBehaviour = null;

            _waitBox = null;
            _gameCommands = null;
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();

            _stateBehaviour = ContentManager.GetComponent<AdditionalWorkerBehavior>();

            _stateBehaviour.BuySpecialWorkerItem += OnSpecialWorkerPurchaseClicked;

            IInternalWorkerStoreInfo internalStore = GameInfo.Instance.InternalWorkerStore;
            // The offer always shows the rules item with the maximum active time, not an item
            // chosen by the player.
            InternalStoreWorkerInfo rulesWorkerItem = GameInfo.Instance.Rules.GetInternalWorkerStoreItemWithMaxActiveTime();

            _stateBehaviour.Initialize(internalStore, rulesWorkerItem);
        }

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();

            _gameCommands = ResolveDependency<IGameCommands>();
        }

        private void OnSpecialWorkerPurchaseClicked(object sender, DataEventArgs<InternalStoreWorkerInfo> e)
        {
            InternalStoreWorkerInfo rulesWorkerItem = e.Value;

            // Affordability is judged against the sale price, the same number shown on the buy
            // button.
            bool hasEnoughMoney = GameInfo.Instance.RealmStats.Resources.Boosters >= rulesWorkerItem.SalePrice.Boosters;

            if (hasEnoughMoney)
            {
                StartCoroutine(InternalStorePurchase(rulesWorkerItem.Id));
            }
            else
            {
                _gameAppTools.OpenStore();
            }
        }

        private IEnumerator InternalStorePurchase(string itemId)
        {
            IAsyncWaitHandle request = _gameCommands.InternalWorkerStore.BuyWorkerInternalStoreItem(itemId);
            ShowWaitBox();

            yield return request.WaitHandle;

            CloseWaitBox();
            // If the request does not complete, the state stays open with the wait box closed.
            if (request.IsCompleted)
            {
                Exit();
            }
        }
        private void ShowWaitBox()
        {
            // Avoids opening a second wait box while one is already referenced.
            if(_waitBox == null)
                _waitBox = this.AppTools.WaitBox();
        }
        private void CloseWaitBox()
        {
            StartCoroutine(CloseWaitBoxInternal());
        }

        private IEnumerator CloseWaitBoxInternal()
        {
            // Waits for the end of the frame before looking at the active state, so the wait box
            // close happens after this frame's state changes.
            yield return new WaitForEndOfFrame();
            UnityAppStateBase state = StateManager.ActiveState as MessageBoxState;
            // Closes the box only when the active state is a MessageBoxState. In every other case
            // the reference is simply dropped.
            if (_waitBox != null && state != null)
                _waitBox.Close();
            _waitBox = null;
        }
    }
}
