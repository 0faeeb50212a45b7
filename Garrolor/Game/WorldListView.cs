/*
 * A list view of selectable worlds. Each AddWorldInfo call appends a row, sets up that row's
 * element behaviour, and fills four columns whose headers are localized in Start. A row click
 * comes back through OnWolrdSelected and is passed to WorldSelected subscribers.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation;
using PrineFen.Foundation.MvcViewModel;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public class WorldListView : ListViewBehaviour
    {
        private Action<WorldInfo> _worldSelectedHandler;

        public event Action<WorldInfo> WorldSelected
        {
            add { _worldSelectedHandler += value; }
            remove { _worldSelectedHandler -= value; }
        }

        public void AddWorldInfo(WorldInfo worldInfo, Sprite icon, int tutorialProgress = 0)
        {
            int index;
            var row = AddRow(out index);
            var behaviour = row.GetComponent<WorldListContentElementBehaviour>();

            //Columns Content 
            var worldType = worldInfo.Type;
            var worldName = worldInfo.Name;
            var playerLevels = new RangeValueColumn(worldInfo.MinPlayerLevel, worldInfo.MaxPlayerLevel);
            var worldTime = new TimeValueColumn(GameHelpers.GetTimeToEndOfWorld(worldInfo));
            var playersNumber = new LimitedValueColumn(worldInfo.PlayersCount);

            // These four types count as real worlds; every other type takes the tutorial path,
            // where WorldListContentElementBehaviour throws for types that are not tutorials.
            if (worldType == WorldTypeId.Normal || worldType == WorldTypeId.TimeLimited || worldType == WorldTypeId.Release || worldType == WorldTypeId.Arena)
            {
                behaviour.Initialize(this, worldInfo, icon);
            }
            else
            {

                // For tutorial rows, the level, time and player columns take values built from the
                // world type's integer value, with 99999 minus that value as the player maximum,
                // instead of the world's own figures.
                worldTime = new TimeValueColumn((int)worldType);
                playerLevels = new RangeValueColumn(0, (int)worldType);
                playersNumber = new LimitedValueColumn(new LimitedValue { Value = 0, MaxValue = 99999 - (int)worldType });

                behaviour.InitializeTutorial(this, worldInfo, icon, tutorialProgress);
            }

            // Column indexes 0 to 3 match the headers captioned in Start.
            AddColumn(index, 0, worldName);
            AddColumn(index, 1, playerLevels);
            AddColumn(index, 2, worldTime);
            AddColumn(index, 3, playersNumber);
        }   

        public void OnWolrdSelected(WorldInfo worldInfo)
        {
            // With no subscribers, a selection is dropped.
            if (_worldSelectedHandler != null)
            {
                _worldSelectedHandler(worldInfo);
            }
        }

        private void Start()
        {
            var columns = Headers;
            columns[0].Caption = "main_menu.world_selection.tab_name".Localized();
            columns[1].Caption = "main_menu.world_selection.tab_level".Localized();
            columns[2].Caption = "main_menu.world_selection.tab_time".Localized();
            columns[3].Caption = "main_menu.world_selection.tab_players".Localized();
        }

        private void OnDestroy()
        {
            // Clearing the delegate releases the subscribers once the view is destroyed.
            _worldSelectedHandler = null;
        }
    }
}
