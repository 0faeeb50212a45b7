/*
 * One tile in the internal worker store. Initialize stores the item and shows its booster price
 * and active time, and both purchase buttons raise PurchaseClicked. After
 * ApplyUiForPurchasedItem(true), the tile shows a check mark and a countdown built from the item's
 * Timeout in hours and minutes. Update redraws that countdown only after Timeout has dropped by 20
 * seconds or more since the last shown value, or has just reached zero. TimerUpdate raises
 * TimerExpired when the remaining time is not positive.
 */
using System;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;
namespace Garrolor.Game
{
    public class InternalStoreItemBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Minimum drop in seconds of Timeout before the countdown text is rebuilt.
        /// </summary>
        private const int _updateTimerSecondsPeriod = 20;
        private const string _timerPatternText = "{0}:{1}";

        [Header("Buttons")]
        [SerializeField]
        private Button _purchaseButtonBig;

        [SerializeField]
        private Button _purchaseButtonSmall;

        [Header("Text")]
        [SerializeField]
        private Text _amount;

        [SerializeField]
        private Text _priceText;

        [Header("Other")]
        [SerializeField]
        private GameObject _checkMark;
        [SerializeField]
        private GameObject _countdownTimer;
        [SerializeField]
        private Text _countdownTimerText;

        private bool _isItemPurchased;
        private EventHandler<DataEventArgs<IInternalWorkerStoreItem>> _purchaseClicked;
        private EventHandler<DataEventArgs<IInternalWorkerStoreItem>> _timerExpired;
        private IInternalWorkerStoreItem _storeItem;
        
        // Для определения необходимости обновления на экране времени жизни элемента из магазина(не каждый фрейм обновлять текст в UI) 
        private int _lastTimeoutShownValue;
        
        public event EventHandler<DataEventArgs<IInternalWorkerStoreItem>> PurchaseClicked
        {
            add { _purchaseClicked += value; }
            remove { _purchaseClicked -= value; }
        }
        public event EventHandler<DataEventArgs<IInternalWorkerStoreItem>> TimerExpired
        {
            add { _timerExpired += value; }
            remove { _timerExpired -= value; }
        }

        internal string StoreItemId
        {
            get { return _storeItem.Id; }
        }
        
        internal void Initialize(IInternalWorkerStoreItem storeItem, InternalStoreWorkerInfo rulesStoreItem)
        {
            _storeItem = storeItem;

            _priceText.text = rulesStoreItem.Price.Boosters.ToString();
            _amount.text = String.Format(UnityExtensions.Localized("store_internal.worker_active_time_pattern"), rulesStoreItem.Time);

            // Refreshes the countdown when the tile was already marked purchased before Initialize
            // ran.
            if (_isItemPurchased)
            {
                TimerUpdate(_storeItem.Timeout);
            }
        }

        internal void SetActiveBuyButton(bool value)
        {
            // Only the small button is toggled; the big button keeps raising PurchaseClicked.
            _purchaseButtonSmall.gameObject.SetActive(value);
        }

        internal void ApplyUiForPurchasedItem(bool isNowPurchased)
        {
            _checkMark.gameObject.SetActive(isNowPurchased);
            _isItemPurchased = isNowPurchased;
            _countdownTimer.SetActive(isNowPurchased);
            // A zero Timeout skips the redraw here. _lastTimeoutShownValue then stays at its
            // previous value.
            if (_isItemPurchased && _storeItem.Timeout > 0)
            {
                TimerUpdate(_storeItem.Timeout);
            }
        }

        private void Awake()
        {
            _purchaseButtonBig.onClick.AddListener(OnPurchaseClicked);
            _purchaseButtonSmall.onClick.AddListener(OnPurchaseClicked);
        }

        private void Update()
        {
            if (_isItemPurchased)
            {
                // For example, with 3600 last shown and Timeout now 3579, the difference is 21 and
                // the text is rebuilt. The zero branch fires once on reaching zero, because
                // TimerUpdate then stores 0 and both conditions become false.
                if ((_lastTimeoutShownValue - _storeItem.Timeout) >= _updateTimerSecondsPeriod || _storeItem.Timeout == 0 && _lastTimeoutShownValue > 0)
                {
                    TimerUpdate(_storeItem.Timeout);
                }
            }
        }

        private void OnDestroy()
        {
            _purchaseButtonSmall.onClick.RemoveAllListeners();
            _purchaseButtonBig.onClick.RemoveAllListeners();

            _purchaseClicked = null;
            _timerExpired = null;
        }

        /// <summary>
        /// Sends the stored item. This is null if Initialize has not run.
        /// </summary>
        private void OnPurchaseClicked()
        {
            if (_purchaseClicked != null)
            {
                _purchaseClicked(this, new DataEventArgs<IInternalWorkerStoreItem>(_storeItem));
            }
        }

        private void TimerUpdate(int timeout)
        {
            _lastTimeoutShownValue = timeout;
            TimeSpan t = TimeSpan.FromSeconds(timeout);
            DateTime nowTime = DateTime.Now;
            DateTime finishTime = nowTime + t;

            // Seconds are dropped. For example, a timeout of 5430 s gives TotalMinutes 90.5,
            // truncated to 90: hours 1, minutes 30, shown as "01:30".
            int hoursDiplayed = ((int)t.TotalMinutes) / 60;
            int minutesDiplayed = ((int)t.TotalMinutes) - (hoursDiplayed * 60);
            
            _countdownTimerText.text = String.Format(_timerPatternText, hoursDiplayed.ToString("00"), minutesDiplayed.ToString("00"));

            // finishTime equals now plus the timeout, so this holds only for a timeout of zero or
            // below.
            if (nowTime >= finishTime && _timerExpired != null)
            {
                _timerExpired(this, new DataEventArgs<IInternalWorkerStoreItem>(_storeItem));
            }
        }
    }
}
