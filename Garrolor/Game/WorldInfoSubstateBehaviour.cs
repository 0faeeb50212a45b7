/*
 * World details dialog view plus its hero cards. WorldInfoSubstateBehaviour fills in the world's
 * texts, colours and play-button state, then rebuilds one WorldInfoHeroSelectionBehaviour card per
 * hero and preselects the first. A card click goes up through OnHeroClicked as HeroSelectClicked.
 * SelectHero marks the chosen card and remembers its id, which the play button reports through
 * PlayButtonClicked.
 */
using System;
using UnityEngine.UI;
using UnityEngine;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    /// <summary>
    /// One hero card, showing icon, level, lock and selection marks. It forwards clicks to its
    /// parent view with the hero's Id.
    /// </summary>
    public class WorldInfoHeroSelectionBehaviour: MonoBehaviour
    {
        [SerializeField]
        Image _heroImage;
        [SerializeField]
        GameObject _selection;
        [SerializeField]
        Button _button;
        [SerializeField]
        GameObject _lock;
        [SerializeField]
        Text _levelText;
        WorldInfoSubstateBehaviour _parent;

        public int Id { get; private set; }

        public bool Selection
        {
            get{ return _selection.activeSelf; }
            set{ 
                // Setting the same value does nothing, and a locked card can't be selected. A
                // selected card's button is made non-interactable so it can't be clicked again,
                // and deselecting turns it back on.
                if(Selection!=value && !(_lock.activeSelf && value))
                {
                   _selection.SetActive(value);
                   _button.interactable = !value;
                }
            }
        }

        public void Initialize(WorldInfoSubstateBehaviour parent, HeroInfoData heroData, Sprite icon, bool isLocked = false)
        {
            _parent = parent;
            Id = heroData.Id;
            _selection.SetActive(false);
            _lock.SetActive(isLocked);
            _button.interactable = !isLocked;
            _levelText.text = heroData.Level.Level.ToString();
            _heroImage.sprite = icon;
        }

        public void OnClicked()
        {
            // Locked cards ignore both the card click and the info click.
            if(!_lock.activeSelf)
                _parent.OnHeroClicked(Id);
        }

        public void OnInfoClicked()
        {
            if(!_lock.activeSelf)
                _parent.OnHeroInfoClicked(Id);
        }
    }

    public class WorldInfoSubstateBehaviour : GarrolorSubstateBehaviour
    {
        [SerializeField]
        [Header("Static text")]
        Text _playButtonText;
        [SerializeField]
        Text _rewardsText;
        [SerializeField]
        Text _heroSelectText;
        [SerializeField]
        [Header("Content")]
        Text _worldName;
        [SerializeField]
        Text _playersLevel;
        [SerializeField]
        Text _worldTime;
        [SerializeField]
        Text _timeToEnd;
        [SerializeField]
        Text _playersNumber;
        [SerializeField]
        Text _description;
        [SerializeField]
        Image _worldImage;
        [SerializeField]
        Transform _hreoSelectRoot;
        [SerializeField]
        WorldInfoHeroSelectionBehaviour _heroPrefab;
        [SerializeField]
        RatingRewardsBehaviour _rewardsPanel;
        [SerializeField]
        [Header("Buttons")]
        Button _playButton;
        [SerializeField]
        ButtonTooltipController _buttonTooltip;

        int _currentHeroId;

        public event Action<int> PlayButtonClicked;
        public event Action<int> HeroInfoClicked;
        public event Action<int> HeroSelectClicked;

        public void Initialize(IGameResources gameResources, WorldInfo worldInfo, Sprite icon, HeroInfoData[] heroesInfo)
        {
            InitializeWorldInfo(worldInfo, icon);
            InitializeHeroSelectList(gameResources, heroesInfo);
        }

        public void UpdateTimeToEnd(string timeToEnd)
        {
            // The localized template is upper-cased before the caller's time text is inserted, so
            // the time itself keeps its case.
            _timeToEnd.text = string.Format("main_menu.world_info.time_to_end".Localized().ToUpper (), timeToEnd);
        }

        public void AddReward(Sprite icon, string amountText)
        {
            _rewardsPanel.AddReward(icon, amountText);
        }

        public void OnHeroInfoClicked(int id)
        {
            if(HeroInfoClicked!=null)
            {
                HeroInfoClicked(id);
            }
        }

        public void OnHeroClicked(int heroId)
        {
            if(HeroSelectClicked != null)
            {
                HeroSelectClicked(heroId);
            }
        }

        public void SelectHero(int heroId)
        {
            _currentHeroId = heroId;
            // Every card under the root is updated: the card whose Id matches is selected and the
            // others are deselected. An Id with no card deselects all of them while still becoming
            // the hero that play reports.
            foreach (var behaviour in _hreoSelectRoot.GetComponentsInChildren<WorldInfoHeroSelectionBehaviour>())
            {
                behaviour.Selection = (behaviour.Id == heroId);
            }
        }

        void Start()
        {
            _playButtonText.text = "buttons.play".Localized().ToUpper();
            _rewardsText.text = "main_menu.world_info.rewards".Localized();
            _heroSelectText.text = "main_menu.world_info.hero_selection".Localized();
            _playButton.onClick.AddListener(OnPlayButtonClicked);
        }

        void OnDestroy()
        {
            PlayButtonClicked = null;
            HeroInfoClicked = null;
        }

        void InitializeWorldInfo(WorldInfo worldInfo, Sprite icon)
        {
            var time = TimeSpan.FromSeconds(worldInfo.DurationTime);
            var localizedTime = MessageHelpers.GetLocalizedTimeSpan(time);
            var level = GameInfo.GlobalPlayer.Level.Level;
            // Fill ratio of the world; for example, 30 of 40 players gives 0.75.
            var playerCountPercent = ((float)worldInfo.PlayersCount.Value / worldInfo.PlayersCount.MaxValue);
            _worldImage.sprite = icon;
            _worldName.text = worldInfo.Name;
            _playersLevel.text = string.Format("main_menu.world_info.player_levels".Localized(), worldInfo.MinPlayerLevel, worldInfo.MaxPlayerLevel);
            _worldTime.text = string.Format("main_menu.world_info.world_time".Localized(), localizedTime);
            _description.text = worldInfo.Description;
            _playersNumber.text = string.Format("main_menu.world_info.plyers_number".Localized(), string.Format("{0}/{1}", worldInfo.PlayersCount.Value, worldInfo.PlayersCount.MaxValue));

            // The rewards panel is cleared here, so AddReward calls must come after Initialize or
            // they are wiped.
            _rewardsPanel.Clear();
            
            // Color and tooltips
            if (level > worldInfo.MaxPlayerLevel)
            {
                // A level outside the world's range turns the level text red and sets the
                // tooltip's DisableLocalizedTextId. For example, level 12 in a 5 to 10 world gives
                // too_high_level.
                _playersLevel.color = Color.red;
                _buttonTooltip.DisableLocalizedTextId = "main_menu.world_info.too_high_level";
            }
            else
            if (level < worldInfo.MinPlayerLevel)
            {
                _playersLevel.color = Color.red;
                _buttonTooltip.DisableLocalizedTextId = "main_menu.world_info.too_low_level";
            }
            else
            {
                _playersLevel.color = Color.white;
            }
            if (playerCountPercent >= 1)
            {
                // A full world overrides any level tooltip set above. Below that, more than 0.75
                // is yellow, so 31 of 40 (0.775) is yellow while 30 of 40 stays white.
                _playersNumber.color = Color.red;
                _buttonTooltip.DisableLocalizedTextId = "main_menu.world_info.not_enough_place";
            }
            else if(playerCountPercent > 0.75f)
            {
                _playersNumber.color = Color.yellow;
            }
            else
                _playersNumber.color = Color.white;

            // Play is enabled only when the level is within MinPlayerLevel and MaxPlayerLevel
            // inclusive and at least one slot is free, matching the red cases above.
            _playButton.interactable = level <= worldInfo.MaxPlayerLevel 
                && level >= worldInfo.MinPlayerLevel
                && worldInfo.PlayersCount.MaxValue - worldInfo.PlayersCount.Value >= 1;
        }

        void InitializeHeroSelectList(IGameResources gameResources, HeroInfoData[] heroes)
        {
            // Children are removed starting from the last, each detached before Destroy. Destroy
            // only takes effect at the end of the frame, so without SetParent(null) childCount
            // would not drop and the loop would never end. The old cards would also still be found
            // by SelectHero.
            while(_hreoSelectRoot.childCount > 0)
            {
                var child = _hreoSelectRoot.GetChild(_hreoSelectRoot.childCount - 1);
                child.SetParent(null);
                Destroy(child.gameObject);
            }
            for (int i = 0; i < heroes.Length; ++i)
            {
                var heroData = heroes[i];
                var instance = Instantiate<WorldInfoHeroSelectionBehaviour>(_heroPrefab);
                // Passing false as worldPositionStays keeps the prefab's local layout under the
                // root. The instance is activated whatever the prefab's own active state.
                instance.transform.SetParent(_hreoSelectRoot, false);
                instance.gameObject.SetActive(true);
                instance.Initialize(this, heroData, gameResources.GetHeroIcon(heroData.Type), false);
                // The first hero is preselected and becomes the current id. With an empty array no
                // card exists, and _currentHeroId keeps its previous value.
                if(i == 0)
                {
                    _currentHeroId = heroData.Id;
                    instance.Selection = true;
                }
            }
        }

        void OnPlayButtonClicked()
        {
            if(PlayButtonClicked!=null)
            {
                // Reports the remembered hero id, which is the first hero until SelectHero changes
                // it.
                PlayButtonClicked(_currentHeroId);
            }
        }

    }
}
