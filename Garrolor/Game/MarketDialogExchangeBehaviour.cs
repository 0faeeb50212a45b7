/*
 * Lets the player exchange a chosen amount of one resource for another at a rate taken from the
 * game rules. RefreshContent keeps the GameInfo and rebuilds one source and one target button per
 * resource type except Faith; if the panel is active it also picks a default source and target,
 * and OnEnable does the same picking later. The slider counts exchange steps: each step spends
 * Value1 of the source and yields Value2 of the target, and its maximum comes from
 * GetMaxExchangeSteps, which is limited by the source count and by free storage. Update polls the
 * source counts every frame and recomputes buttons and slider limits whenever the selected source
 * count changes. Trades go to the parent market state's TradeResource.
 */
using System;
using System.Collections.Generic;
using EnumerableExtensionNs;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{

    public class MarketDialogExchangeBehaviour : MonoBehaviour
    {

        [SerializeField] [Header("Main content")]
        private MarketStateBehaviour _parent;


        [Header("Resource data")]
        [SerializeField]
        private Text _exchangeRates;

        [SerializeField]
        private Transform _myResourceRoot;
        [SerializeField]
        private Transform _targetResourceRoot;
        [SerializeField]
        private MarketDialogResourceClickableBehaviour _resourceButtonPrefab;

        [Header("Slider data")]
        [SerializeField]
        private ResourceValueBehaviour _myResourceBehaviour;
        [SerializeField]
        private Image _myResourcereBG;
        [SerializeField]
        private ResourceValueBehaviour _targetResourceBehaviour;
        [SerializeField]
        private Image _targetResourceBG;
        [SerializeField]
        private Slider _slider;
        [SerializeField]
        private Button _sliderPlusButton;
        [SerializeField]
        private Button _sliderMinusButton;
        [SerializeField]
        private Image _sliderBG;
        [SerializeField]
        private Image _sliderFill;
        [SerializeField]
        private Button _tradeButton;
        [SerializeField]
        private Text _warrningText;

        [Header("Animation")]
        [SerializeField]
        private UiAnimation _myResourcePanelAnimation;
        [SerializeField]
        private UiAnimation _targetResourcePanelAnimation;
        [SerializeField]
        private UiAnimation _tradePanelAnimation;
        [SerializeField]
        private UiAnimation _descriptionAnimation;




        /// <summary>
        /// Null until RefreshContent runs; while it is null, OnEnable builds nothing.
        /// </summary>
        private GameInfo _gameInfo;
        [Tutorial]
        private Action<float, float> _sliderValueUpdated;

        [Tutorial]
        public event Action<float, float> SliderValueUpdated
        {
            add { _sliderValueUpdated += value; }
            remove { _sliderValueUpdated -= value; }
        }

        private readonly List<MarketDialogResourceClickableBehaviour> _myResourceButtons = new List<MarketDialogResourceClickableBehaviour>();
        private readonly List<MarketDialogResourceClickableBehaviour> _targetResourceButtons = new List<MarketDialogResourceClickableBehaviour>();
        private ResourceTypeId _myResourceSelected;
        private ResourceTypeId _targetResourceSelected = ResourceTypeId.Stone;
        /// <summary>
        /// Holds the rate for the current source and target pair. It stays null until the first
        /// ResetSliderView, which is why UpdateSliderInteractable checks it.
        /// </summary>
        private MarketResourceExchangeRate _tradeData;
        /// <summary>
        /// The last count read for the selected source. The value -1 marks it as unread, so the
        /// next UpdateMyResources recomputes target buttons and slider limits.
        /// </summary>
        private int _myResourceSelectedCount = -1;


        [Tutorial]
        public MarketDialogResourceClickableBehaviour GetResourceButtonPrefab(ResourceTypeId resourceType)
        {
            // Searches only the target-side buttons; List.Find returns null when no button has
            // that type, as with Faith.
            return _targetResourceButtons.Find(value => value.ResourceType == resourceType);
        }

        [Tutorial]
        public Button GetTradeButton()
        {
            return _tradeButton;
        }


        [Tutorial]
        public Slider GetTradeValueSlider()
        {
            return _slider;
        }

        public void RefreshContent(GameInfo gameInfo)
        {
            _gameInfo = gameInfo;
            InitResourceButtons();
            
            if(this.isActiveAndEnabled)
                ResetMyAndTargetResources();
        }

        public void OnTradeClicked()
        {

            // The slider holds steps, so the amount spent is steps times Value1; for example, 3
            // steps at a rate of 10 : 4 spends 30.
            var diff = (int) Mathf.Round(_slider.value*_tradeData.Value1);

            if (diff > 0)
            {
                _parent.ParentState.TradeResource(_myResourceSelected, diff, _targetResourceSelected);
                // After a trade, the slider goes back to 0 and the rate is reloaded.
                ResetSliderView();
            }


        }

        public void OnResourceButtonClicked(ResourceTypeId resource, bool isTargetResource)
        {
            if (isTargetResource == false)
            {
                if (_myResourceSelected != resource)
                {
                    // Choosing as source the type that is currently the target swaps the two, so
                    // the old source becomes the target and a source pick does not leave both
                    // sides on one type.
                    if (_targetResourceSelected == resource)
                    {
                        _targetResourceSelected = _myResourceSelected;
                    }

                    _myResourceSelected = resource;

                    // A new source changes which targets can be reached, so the target buttons are
                    // re-evaluated before the slider resets.
                    UpdateTargetResource();
                    ResetSliderView();
                }
            }
            else
            {
                if (_targetResourceSelected != resource)
                {
                    _targetResourceSelected = resource;
                    ResetSliderView();
                }
            }
        }

        public void UpdateSliderView()
        {
            if(_sliderValueUpdated != null)
                _sliderValueUpdated(_slider.value, _slider.maxValue);

            // Shows the amounts for the current step count, each rounded to a whole number; for
            // example, value 3 at a rate of 10 : 4 shows 30 spent and 12 received.
            _myResourceBehaviour.SetValue((int)Mathf.Round(_slider.value*_tradeData.Value1), true);        
            _targetResourceBehaviour.SetValue((int)Mathf.Round(_slider.value*_tradeData.Value2), true);
            UpdateSliderButtons();
        }

        public void OnMinusButtonClicked()
        {
            // Moves by one whole exchange step, clamped to the range 0 to maxValue.
            _slider.value = Mathf.Max(_slider.value-1, 0);
            UpdateSliderButtons();
        }
        public void OnPlusButtonClicked()
        {
            _slider.value = Mathf.Min(_slider.value + 1, _slider.maxValue);
            UpdateSliderButtons();
        }

        void Update()
        {
            // Polling picks up balance changes. UpdateMyResources does the heavier recompute only
            // when the selected source count differs from the stored one.
            UpdateMyResources();
        }

        void OnDestroy()
        {
            _gameInfo = null;
            _myResourceButtons.Clear();
            _targetResourceButtons.Clear();
        }

        void OnEnable()
        {
            if (_gameInfo != null)
            {
                ResetMyAndTargetResources();
                _tradeButton.gameObject.SetActive(true);

            }

        }

        void OnDisable()
        {
            _myResourcePanelAnimation.ResetToStartPosition();
            _targetResourcePanelAnimation.ResetToStartPosition();
            _tradePanelAnimation.ResetToStartPosition();
            _descriptionAnimation.ResetToStartPosition();
            _tradeButton.gameObject.SetActive(false);


        }

        void InitResourceButtons()
        {
            DestroyResourceButtons();

            var gameResources = _parent.ParentState.GameResources;
            var values = Enum.GetValues(typeof(ResourceTypeId));

            foreach (var value in values)
            {
                // Faith gets no button on either side; every other type gets one target button and
                // one source button.
                if (value.As<ResourceTypeId>() != ResourceTypeId.Faith)
                {
                    CreateResourceButton(gameResources, value.As<ResourceTypeId>(), true);
                    CreateResourceButton(gameResources, value.As<ResourceTypeId>(), false);
                }
            }
        }

        private void CreateResourceButton(IGameResources gameResources, ResourceTypeId resource,
            bool isTargetResource)
        {
            var targetRoot = isTargetResource ? _targetResourceRoot : _myResourceRoot;
            var resourceList = isTargetResource ? _targetResourceButtons : _myResourceButtons;


            // The button is parented without keeping its world position, initialized while still
            // inactive, and only then activated and recorded in its side's list.
            var instns = Instantiate(_resourceButtonPrefab);
            instns.transform.SetParent(targetRoot, false);
            instns.Initialize(gameResources, resource, isTargetResource);
            instns.gameObject.SetActive(true);


            resourceList.Add(instns);
        }

        void DestroyResourceButtons()
        {
            // Uses the same immediate-destroy loop as elsewhere: DestroyImmediate removes child 0
            // at once, so the next child moves to index 0.
            var childCount = _myResourceRoot.childCount;
            for (var i = 0; i < childCount; i++)
            {
                DestroyImmediate(_myResourceRoot.GetChild(0).gameObject);
            }

            childCount = _targetResourceRoot.childCount;
            for (var i = 0; i < childCount; i++)
            {
                DestroyImmediate(_targetResourceRoot.GetChild(0).gameObject);
            }

            _myResourceButtons.Clear();
            _targetResourceButtons.Clear();
        }

        void ResetMyAndTargetResources()
        {
            var resources = _gameInfo.RealmStats.Resources;
            var rules = _gameInfo.Rules;

            // Gold is the fallback source when every held resource apart from Hexanite is zero.
            _myResourceSelected = ResourceTypeId.Gold;

            // Takes the first entry in the realm's resource list (list order, not enum order) that
            // is not Hexanite and has a nonzero value.
            for (var i = 0; i < resources.Count; i++)
            {
                var resourceValue = resources[i];
                if (resourceValue.Type != ResourceTypeId.Hexanite && resourceValue.Value != 0)
                {
                    _myResourceSelected = resourceValue.Type;
                    break;
                }
            }

            // The default target is Gold, or Stone when the source is Gold. The loop below
            // replaces it with the first type in enum order, other than Faith and the source, that
            // allows at least one step.
            _targetResourceSelected = _myResourceSelected != ResourceTypeId.Gold
      ? ResourceTypeId.Gold
      : ResourceTypeId.Stone;

            var values = Enum.GetValues(typeof(ResourceTypeId));
            foreach (var value in values)
            {
                var targetResource = value.As<ResourceTypeId>();
                if (targetResource != ResourceTypeId.Faith && targetResource != _myResourceSelected)
                {
                    var tradeData = rules.GetTradeData(_myResourceSelected, targetResource);
                    var numSteps = GetMaxExchangeSteps(_myResourceSelectedCount, _myResourceSelected, targetResource, tradeData);
                    if (numSteps > 0)
                    {
                        _targetResourceSelected = targetResource;
                        break;
                    }
                }
            }



            // Resetting the count to -1 makes UpdateMyResources treat it as changed, so it reads
            // the new source's count and updates target buttons and slider limits before the
            // slider is reset.
            _myResourceSelectedCount = -1;
            UpdateMyResources();
            ResetSliderView();


        }

        void UpdateMyResources()
        {
            var resources = _gameInfo.RealmStats.Resources;
            foreach (var buttonBehaviour in _myResourceButtons)
            {
                var resourceType = buttonBehaviour.ResourceType;
                var count = resources[resourceType];

                // A source with nothing held cannot be picked.
                buttonBehaviour.IsInteractable = count > 0;
                // For example, if the selected Gold drops from 120 to 90 after a trade, the stored
                // count no longer matches and the limits are recomputed in the same frame.
                if (resourceType == _myResourceSelected && _myResourceSelectedCount != count)
                {
                    _myResourceSelectedCount = count;
                    UpdateTargetResource();
                    UpdateSliderInteractable();
                }
            }

        }

        void UpdateTargetResource()
        {

            var rules = _gameInfo.Rules;

            foreach (var buttonBehaviour in _targetResourceButtons)
            {
                // The target button matching the source is always disabled; the others are enabled
                // only when at least one step fits.
                var isSame = _myResourceSelected == buttonBehaviour.ResourceType;
                if (isSame)
                {
                    buttonBehaviour.IsInteractable = false;
                }
                else
                {
                    var resourceType = buttonBehaviour.ResourceType;
                    var tradeData = rules.GetTradeData(_myResourceSelected, resourceType);
                    var running = GetMaxExchangeSteps(_myResourceSelectedCount, _myResourceSelected, resourceType, tradeData);
                    buttonBehaviour.IsInteractable = running > 0;
                }

            }

        }



        void ResetSliderView()
        {
            var gameResources = _parent.ParentState.GameResources;
            var rules = _gameInfo.Rules;
            _tradeData = rules.GetTradeData(_myResourceSelected, _targetResourceSelected);

            _myResourceBehaviour.Icon.sprite = gameResources.GetResourceIcon(_myResourceSelected);
            _targetResourceBehaviour.Icon.sprite = gameResources.GetResourceIcon(_targetResourceSelected);
            // The slider is zeroed before the limits change, so a value from the previous pair
            // does not carry over.
            _slider.value = 0;
            // Shows the rate as source : target, for example "10 : 4".
            _exchangeRates.text = string.Format("{0} : {1}", _tradeData.Value1, _tradeData.Value2);


            UpdateSliderInteractable();
            UpdateSliderView();
        }

        void UpdateSliderInteractable()
        {


            if (_tradeData != null)
            {

                var selectedCountEnabled = _myResourceSelectedCount > 0;
                var maExchangeSteps = GetMaxExchangeSteps(_myResourceSelectedCount, _myResourceSelected,
                    _targetResourceSelected, _tradeData);
                var tradeCountEnabled = maExchangeSteps > 0;

                // With nothing held, both icons and their backgrounds turn grey. With stock held
                // but no step possible, only the target side turns grey.
                _myResourceBehaviour.Icon.color = selectedCountEnabled ? Color.white : Color.gray;
                _targetResourceBehaviour.Icon.color = selectedCountEnabled && tradeCountEnabled ? Color.white : Color.gray;

                _myResourcereBG.color = _myResourceBehaviour.Icon.color;
                _targetResourceBG.color = _targetResourceBehaviour.Icon.color;

                _slider.interactable = selectedCountEnabled && tradeCountEnabled;

                _sliderBG.color = _slider.interactable
                    ? Color.white
                    : _slider.colors.disabledColor;
                _sliderFill.color = _sliderBG.color;

                _slider.maxValue = GetMaxExchangeSteps(_myResourceSelectedCount, _myResourceSelected,
                    _targetResourceSelected, _tradeData);
                _slider.minValue = 0;


                if (selectedCountEnabled == false || tradeCountEnabled == false)
                {
                    _slider.value = 0;
                    // Holding fewer than Value1 means not even one step is affordable, so the
                    // resource warning shows; otherwise the storage warning shows. For example, at
                    // 10 : 4, holding 7 shows the resource warning, while holding 50 with no room
                    // shows the storage warning.
                    if (_myResourceSelectedCount < _tradeData.Value1)
                    {
                        _warrningText.text = "market_state.resource_warning".Localized();

                    }
                    else
                    {
                        _warrningText.text = "market_state.storage_warning".Localized();
                    }
                    _warrningText.gameObject.SetActive(true);
                    _exchangeRates.gameObject.SetActive(false);
                }
                else
                {
                    _warrningText.gameObject.SetActive(false);
                    _exchangeRates.gameObject.SetActive(true);
                }

                UpdateSliderButtons();
            }

        }


        private int GetMaxExchangeSteps(int fromResourceCount, ResourceTypeId fromResource, ResourceTypeId toResource, MarketResourceExchangeRate tradeData)
        {
            // Affordable steps are the count divided by Value1 using integer division, or 0 when
            // Value1 is 0; for example, 100 held at a rate of 10 gives 10 steps.
            var maxNumSteps = tradeData.Value1 != 0 ? fromResourceCount/tradeData.Value1 : 0;
            var rules = _gameInfo.Rules;

            if (rules.IsStorageResource(toResource))
            {
                var realmStatistics = _gameInfo.RealmStats;
                var totalStorageCapacity = realmStatistics.TotalStorageCapacity;
                var storageFilling = realmStatistics.StorageFilling;

                var storageRemaining = totalStorageCapacity - storageFilling;

              
                // Each step changes storage by Value2. When the source also uses storage, the
                // change is Value2 minus Value1, because the spent source frees room.
                var deltaWhenSourceResourceSelected = rules.IsStorageResource(fromResource)
                    ? (tradeData.Value2 - tradeData.Value1)
                    : tradeData.Value2;

                // Only a positive change caps the result. For example, 60 free at Value2 25 from a
                // non-storage source gives 60 / 25 = 2, so the result is min(10, 2) = 2. Callers
                // treat any result of zero or less as no trade.
                if (deltaWhenSourceResourceSelected > 0)
                {
                    var maxNumStepsBasedOnStorage = storageRemaining/deltaWhenSourceResourceSelected;
                    return Math.Min(maxNumStepsBasedOnStorage, maxNumSteps);
                }

            }

            return maxNumSteps;

        }

       

        void UpdateSliderButtons()
        {
            // A trade needs at least one step on an interactable slider; the plus and minus
            // buttons stop at the slider's ends.
            _tradeButton.interactable = _slider.value > 0 && _slider.interactable;
            _sliderPlusButton.interactable = _slider.interactable && _slider.value < _slider.maxValue;
            _sliderMinusButton.interactable = _slider.interactable && _slider.value > 0;
        }
    }
}
