/*
 * Runs the store popup and its purchase flow. On push it takes a store type, an animation pivot
 * and the HUD canvas from its arguments, and it turns off multi-touch. Once the level loads it
 * hooks the view's tab and click events and the purchase and ad managers' result events, then
 * settles any uncompleted purchases behind a wait box before filling the view. Real-store clicks
 * start an ad or a product purchase, and the result handlers close the wait box, show a toast,
 * request a sync and, on success, play the clicked item's purchase animation. Internal-store
 * clicks send a server purchase and update the view when it completes.
 */
using System;
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Garrolor.Game
{
    /// <summary>
    /// State controls state of View of store and purchasing logic
    /// </summary>
    public class StoreState : GarrolorState
    {
        /// <summary>
        /// Selects the tab the view opens on; the view's Initialize receives it and
        /// OnStateBehaviourTabChanged compares the reported tab against it.
        /// </summary>
        public enum StoreType
        {
            RealStore = 0,
            InternalServerStore = 1 //Store that keep and sell items from server
        }
        private IPurchaseManager _purchaseManager;
        private IAdsManager _adsManager;
        private INotificationService _notifications;
        private IGameCommands _gameCommands;
        private StoreBehaviour _stateBehaviour;
        private IPopupController _waitBox;
        /// <summary>
        /// Holds the Input.multiTouchEnabled value read in OnPush, so that OnPop can restore it
        /// after the popup forced multi-touch off.
        /// </summary>
        private bool _wasMultiTouchEnabled;
        private Transform _purchaseAnimationPivot;
        private Canvas _hudCanvas;
        /// <summary>
        /// The item view whose purchase was last clicked; PlayPurchaseAnimation animates it, and
        /// the failure handlers set it to null so that no animation plays.
        /// </summary>
        private StoreItemBehaviour _activeItemView;
        /// <summary>
        /// Set while a purchase animation coroutine is running; OnRealStorePurchaseClicked ignores
        /// every click until PlayPurchaseAnimation resets it.
        /// </summary>
        private Coroutine _purchaseAnimation;
        /// <summary>
        /// True while uncompleted purchases are being processed; CloseWaitBox does nothing while it
        /// is set, so result events raised during that processing leave the wait box open until
        /// InitializePurchases closes it.
        /// </summary>
        private bool _isPending;
        private StoreType _currentStoreType;


        public override StatePresentationModeId PresentationMode
        {
            get
            {
                return StatePresentationModeId.Popup;
            }
        }


        /// <summary>
        /// Arguments are matched by type, so their order does not matter and a later argument of
        /// the same type replaces an earlier one. If no StoreType is passed, the field keeps its
        /// current value, which is RealStore on a new instance.
        /// </summary>
        protected override void OnPush(object[] args)
        {
            base.OnPush(args);

            foreach (var arg in args)
            {
                if (arg is StoreType)
                    _currentStoreType = (StoreType)(int)arg;
                else if (arg is Transform)
                    _purchaseAnimationPivot = arg as Transform;
                else if (arg is Canvas)
                    _hudCanvas = arg as Canvas;
    
            }

            // The pivot and the canvas are required because PlayPurchaseAnimation hands both to
            // the item view; the store type is optional.
            if (_purchaseAnimationPivot == null || _hudCanvas == null)
            {
                throw new Exception("Transform and Canvas are expected as state arguments");
            }

            // The current setting is saved before it is changed so that OnPop can put it back.
            _wasMultiTouchEnabled = Input.multiTouchEnabled;
            Input.multiTouchEnabled = false;
        }

        /// <summary>
        /// Detaches exactly the handlers that OnLevelLoaded attached, so a popped state receives no
        /// more purchase, ad or view events. It expects _stateBehaviour and the managers to be set
        /// at this point.
        /// </summary>
        protected override void OnPop()
        {
            base.OnPop();

            _stateBehaviour.TabChanged -= OnStateBehaviourTabChanged;
            _stateBehaviour.RealStorePurchaseClicked -= OnRealStorePurchaseClicked;
            _stateBehaviour.InternalStorePurchaseClicked -= OnInternalStorePurchaseClicked;
            _purchaseManager.PurchaseSuccess -= OnPurchaseSuccess;
            _purchaseManager.PurchaseFailed -= OnPurchaseFailed;
            _purchaseManager.PurchaseValidationFailed -= OnPurchaseValidationFailed;
            _adsManager.Success -= OnAdSuccess;
            _adsManager.Fail -= OnAdFail;

            _stateBehaviour = null;
            _purchaseManager = null;
            _adsManager = null;
            _waitBox = null;
            _notifications = null;
            _activeItemView = null;
            _gameCommands = null;

            Input.multiTouchEnabled = _wasMultiTouchEnabled;
        }


        /// <summary>
        /// Uses _purchaseManager and _adsManager, which OnInitDependencies resolves, so that step
        /// must run first. The result handlers are attached before InitializePurchases starts, so
        /// events raised while uncompleted purchases are processed still reach this state.
        /// </summary>
        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();

            _stateBehaviour = ContentManager.GetComponent<StoreBehaviour>();
            _stateBehaviour.TabChanged += OnStateBehaviourTabChanged;

            _stateBehaviour.RealStorePurchaseClicked += OnRealStorePurchaseClicked;
            _stateBehaviour.InternalStorePurchaseClicked += OnInternalStorePurchaseClicked;
            _purchaseManager.PurchaseSuccess += OnPurchaseSuccess;
            _purchaseManager.PurchaseFailed += OnPurchaseFailed;
            _purchaseManager.PurchaseValidationFailed += OnPurchaseValidationFailed;
            _adsManager.Success += OnAdSuccess;
            _adsManager.Fail += OnAdFail;

            StartCoroutine(InitializePurchases());
        }


        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();

            _purchaseManager = ResolveDependency<IPurchaseManager>();
            _adsManager = ResolveDependency<IAdsManager>();
            _notifications = ResolveDependency<INotificationService>();
            _gameCommands = ResolveDependency<IGameCommands>();
        }


        #region Initialization

        private IEnumerator InitDummy()
        {
            ShowWaitBox();
            yield return new WaitForSeconds(1);
            CloseWaitBox();
            _stateBehaviour.InitDummy();
        }


        /// <summary>
        /// If the purchase manager is not initialized, it shows a toast and stops, and the view is
        /// never initialized. Otherwise it waits for any uncompleted purchases to finish and then
        /// fills the view with both catalogs.
        /// </summary>
        private IEnumerator InitializePurchases()
        {
            var realStore = GameInfo.Instance.Store;
            var internalStore = GameInfo.Instance.InternalWorkerStore;

            if (!_purchaseManager.IsInitialized)
            {
                ExitWithMessage(Localized("purchase.store_unavailable"));
                yield break;
            }

            if (_purchaseManager.HasUncompletedPurchases)
            {
                // _isPending is set after the box is shown, so handler calls to CloseWaitBox
                // during processing keep it open; it is cleared before the CloseWaitBox call that
                // follows the wait, so that call goes through.
                ShowWaitBox();
                _isPending = true;

                yield return _purchaseManager.ProcessUncompletedPurchases().WaitHandle;
                _isPending = false;
                CloseWaitBox();
            }

            _stateBehaviour.Initialize(realStore, internalStore, _currentStoreType);
        }

        #endregion


        #region Real Store logic
        /// <summary>
        /// Inside the editor, non-ad items skip the purchase manager and go straight to the
        /// animation; ads still go through the ads manager. Outside the editor, both kinds show a
        /// wait box, and the outcome arrives later through OnPurchaseSuccess, OnPurchaseFailed,
        /// OnPurchaseValidationFailed, OnAdSuccess or OnAdFail.
        /// </summary>
        private void OnRealStorePurchaseClicked(object sender, DataEventArgs<IStoreItem> e)
        {
            var targetItem = e.Value;
            if (_purchaseAnimation == null)
            {
                _activeItemView = sender as StoreItemBehaviour;

                if (!Application.isEditor)
                {
                    ShowWaitBox();
                    if (targetItem.Tag == StoreItemTagId.Ads)
                    {
                        _adsManager.Show(targetItem.ProductId);
                    }
                    else
                    {
                        _purchaseManager.Purchase(targetItem.ProductId);
                    }
                }
                else
                {
                    if (targetItem.Tag == StoreItemTagId.Ads)
                    {
                        ShowWaitBox();
                        _adsManager.Show(targetItem.ProductId);
                    }
                    else
                    {
                        _purchaseAnimation = StartCoroutine(PlayPurchaseAnimation());
                    }
                }
            }
        }

        #endregion

        #region Internal Server Store logic
        /// <summary>
        /// Each click starts its own InternalStorePurchase coroutine.
        /// </summary>
        private void OnInternalStorePurchaseClicked(object sender, DataEventArgs<IInternalWorkerStoreItem> e)
        {
            var targetItem = e.Value;
            StartCoroutine(InternalStorePurchase(targetItem.Id));
        }

        /// <summary>
        /// The wait box stays up until the server request's wait handle finishes. The view changes
        /// only when request.IsCompleted is true; otherwise the box simply closes.
        /// </summary>
        private IEnumerator InternalStorePurchase(string itemId)
        {
            var request = _gameCommands.InternalWorkerStore.BuyWorkerInternalStoreItem(itemId);
            
            ShowWaitBox();
            yield return request.WaitHandle;
            CloseWaitBox();

            if (request.IsCompleted)
                _stateBehaviour.ApplyUiAfterInternalPurchase(itemId);
        }
        #endregion


        /// <summary>
        /// Gives the clicked view the pivot and the HUD canvas, waits for its animation, then
        /// clears both fields so that the next click is accepted.
        /// </summary>
        private IEnumerator PlayPurchaseAnimation()
        {
            if (_activeItemView != null)
            {
                _activeItemView.InitAnimation(_purchaseAnimationPivot, _hudCanvas);
                yield return _activeItemView.PlayPurchaseAnimtion();
                _activeItemView = null;
                _purchaseAnimation = null;
            }
        }

        /// <summary>
        /// Shows the error text from the event, logs the event and requests a sync; the item view
        /// is dropped, so no animation plays.
        /// </summary>
        private void OnPurchaseValidationFailed(object sender, PurchaseEventArgs e)
        {
            CloseWaitBox();
            ShowToastMessage(e.Error);
            AppTools.Console.LogWarning(e.ToString());
            _gameCommands.Sync();
            _activeItemView = null;
        }

        private void OnPurchaseFailed(object sender, PurchaseEventArgs e)
        {
            CloseWaitBox();

            // This is the fallback message for every failure reason other than the two handled
            // below; for example, a reason that has no case of its own keeps this text.
            var message = Localized("purchase.product_not_available");

            switch (e.FailReason)
            {
                case PurchaseFailureReason.PaymentDeclined:
                    {
                        message = Localized("purchase.payment_declined");
                        break;
                    }
                case PurchaseFailureReason.UserCancelled:
                    {
                        message = Localized("purchase.canceled");
                        break;
                    }
            }

            ShowToastMessage(message);
            AppTools.Console.LogWarning(e.ToString());
            _gameCommands.Sync();
            _activeItemView = null;
        }

        private void OnPurchaseSuccess(object sender, PurchaseEventArgs e)
        {
            CloseWaitBox();
            ShowToastMessage(Localized("purchase.success"));
            AppTools.Console.Log(e.ToString());

            // The animation plays on _activeItemView, which was set by the click that led to this
            // purchase.
            _purchaseAnimation = StartCoroutine(PlayPurchaseAnimation());
            
            _gameCommands.Sync();
        }

        private void OnAdFail(object sender, DataEventArgs<string> e)
        {
            CloseWaitBox();
            ShowToastMessage(e.Value);
            _gameCommands.Sync();
            _activeItemView = null;
        }

        private void OnAdSuccess(object sender, EventArgs e)
        {
            CloseWaitBox();

            _purchaseAnimation = StartCoroutine(PlayPurchaseAnimation());

            _gameCommands.Sync();
        }

        /// <summary>
        /// Only one wait box is created; repeated calls while one is open reuse it.
        /// </summary>
        private void ShowWaitBox()
        {
            if (_waitBox == null)
            {
                _waitBox = AppTools.WaitBox();
            }
        }

        /// <summary>
        /// The close is deferred to a coroutine and skipped while _isPending is set.
        /// </summary>
        private void CloseWaitBox()
        {
            if (!_isPending)
            {
                StartCoroutine(CloseWaitBoxInternal());
            }
        }

        /// <summary>
        /// Waits until the end of the frame, then closes the box only when the active state is a
        /// MessageBoxState. The reference is cleared in every case, so the next ShowWaitBox opens a
        /// fresh box.
        /// </summary>
        IEnumerator CloseWaitBoxInternal()
        {
            yield return new WaitForEndOfFrame();

            if (_waitBox != null && StateManager.ActiveState is MessageBoxState)
            {
                _waitBox.Close();
            }

            _waitBox = null;
        }

        private void ShowToastMessage(string message)
        {
            _notifications.ShowNotification(message);
        }

        /// <summary>
        /// Shows the toast and closes any wait box; the state itself stays on the stack.
        /// </summary>
        private void ExitWithMessage(string message)
        {
            ShowToastMessage(message);
            CloseWaitBox();
        }

        /// <summary>
        /// Logs a different screen name for each of the two store tabs.
        /// </summary>
        private void OnStateBehaviourTabChanged(object sender, StoreBehaviour.TabChangedEventArgs e)
        {
            if (e is StoreBehaviour.TabChangedEventArgs)
            {
                if (e.Tab == StoreType.RealStore)
                {
                    _analyticsGameEvents.LogScreenToGoogleAnalytics("Store_screen");
                }
                else if (e.Tab == StoreType.InternalServerStore)
                {
                    _analyticsGameEvents.LogScreenToGoogleAnalytics("Workers_screen");
                }
            }
        }
    }
}
