/*
 * Fills one row of the world list: name, level range, time to world end and player count, each
 * colored by thresholds. Update re-renders the remaining time every frame. A click reports the
 * row's world back to the owning WorldListView. Tutorial rows run the normal setup first and then
 * overwrite it with a mission name and a completed label.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation;
using PrineFen.Foundation.MvcViewModel;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public class WorldListContentElementBehaviour : MonoBehaviour
    {
        [SerializeField]
        [Header("Icon")]    
        private Image _icon;
        
        [SerializeField]
        [Header("Text")]
        private Text _worldName;
        
        [SerializeField]
        private Text _playerLevels;
        
        [SerializeField]
        private Text _worldTime;
        
        [SerializeField]
        private Text _playersNumber;

        [SerializeField]
        [Header("Control")]
        private Button _button;

        [SerializeField]
        [Tutorial]
        [Header("Container")]
        private GameObject _highlightGo;
        
        [SerializeField]
        [Tutorial]
        private GameObject _passedGo;

        private WorldListView _wolrdList;

        private WorldInfo _worldInfo;

        [Tutorial]
        public Button ClickArea
        {
            get
            {
                return _button;
            }
        }
        
        /// <summary>
        /// Reads the global player's level so the level range can be colored for this player.
        /// </summary>
        public void Initialize(WorldListView worldList, WorldInfo worldInfo, Sprite icon)
        {
            var userLevel = GameInfo.GlobalPlayer.Level.Level;
            
            _wolrdList = worldList;
            _worldInfo = worldInfo;

            _worldName.text = worldInfo.Name;
            _playerLevels.text = string.Format("{0} - {1}", worldInfo.MinPlayerLevel, worldInfo.MaxPlayerLevel);
            _worldTime.text = MessageHelpers.GetLocalizedTimeToEndOfWorld(worldInfo);
            _playersNumber.text = string.Format("{0}/{1}", worldInfo.PlayersCount.Value, worldInfo.PlayersCount.MaxValue);
            _icon.sprite = icon; 

            // The denominator is cast to float, so this is a real ratio. Example: 80/100 = 0.8 is
            // yellow, 100/100 is red, and 50/100 is green. With a maximum of 0, 0/0 gives NaN and
            // shows green, while any positive count gives infinity and shows red.
            var normalizedPlayersQuantity = (worldInfo.PlayersCount.Value)/ (float)worldInfo.PlayersCount.MaxValue;
            
            if (normalizedPlayersQuantity >= 1.0f)
            {
                _playersNumber.color = Color.red; 
            }
            else if (normalizedPlayersQuantity > 0.75f)       
            {
                _playersNumber.color = Color.yellow;       
            }
            else
            {
                _playersNumber.color = Color.green;       
            }

            // The range is inclusive: levels equal to the minimum or maximum stay white.
            if (userLevel > worldInfo.MaxPlayerLevel || userLevel < worldInfo.MinPlayerLevel)
            {
                _playerLevels.color = Color.red;
            }
            else
            {
                _playerLevels.color = Color.white;
            }                
               
        }

        [Tutorial]
        public void InitializeTutorial(WorldListView worldList, WorldInfo worldInfo, Sprite icon, int progress)
        {
            Initialize(worldList, worldInfo, icon);
            // The parent of the time text is hidden, which removes the time display from tutorial
            // rows; Update still writes to it.
            _worldTime.transform.parent.gameObject.SetActive(false);
            _playerLevels.text = GetTutorialMissionName(worldInfo.Type);
            _playersNumber.text = "tutorial.main_menu.completed".Localized();
            _playersNumber.color = Color.green;
            _playerLevels.color = Color.white;
        }

        public void OnClicked()
        {
            _wolrdList.OnWolrdSelected(_worldInfo);
        }
         
        /// <summary>
        /// The remaining time is recomputed every frame, turning red below 10 seconds and yellow
        /// below 60.
        /// </summary>
        private void Update()
        {
            var timeToEnd = TimeSpan.FromSeconds(GameHelpers.GetTimeToEndOfWorld(_worldInfo));            
            _worldTime.text = MessageHelpers.GetLocalizedTimeToEndOfWorld(_worldInfo);
            
            if (timeToEnd.TotalSeconds < 10)
            {
                _worldTime.color = Color.red;
            }
            else if (timeToEnd.TotalSeconds < 60)
            {
                _worldTime.color = Color.yellow;
            }
            else
            {
                _worldTime.color = Color.white;
            }           
        }

        /// <summary>
        /// Only the three tutorial world types have mission names; any other type throws
        /// ArgumentException.
        /// </summary>
        private static string GetTutorialMissionName(WorldTypeId worldType)
        {
            switch (worldType)
            {
                case WorldTypeId.TutorialQuests:
                    return "tutorial.main_menu.mission_name_1".Localized();
                case WorldTypeId.TutorialPvp:
                    return "tutorial.main_menu.mission_name_2".Localized();
                case WorldTypeId.TutorialCooperation:
                    return "tutorial.main_menu.mission_name_3".Localized();
                default: throw new ArgumentException("Unknown world type");
            }
        }
    }
}
