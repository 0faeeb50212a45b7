/*
 * Connects the search window to the world map. On push it takes the parent WorldMapState and an
 * optional starting tile from the arguments, shows that tile as the placeholder and subscribes to
 * the window's SearchEvent. A search moves the camera to the chosen tile, selects it and closes
 * the substate. OnPop unsubscribes and drops the parent, so pushes and pops must pair to avoid
 * duplicate handlers.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public class SearchTileWindowSubstate : GarrolorSubstate<SearchTileWindowBehaviour>
    {
        private WorldMapState _parentState;

        #region overrides of GarrolorSubstate

        /// <summary>
        /// Not reset in OnPop, so it keeps its last value across pushes; TileId.Invalid means no
        /// placeholder is set.
        /// </summary>
        private TileId _selectedTileId;

        protected override void OnClose()
        {
            base.OnClose();
            Exit();
        }

        protected override void OnPush(object[] args)
        {
            base.OnPush(args);
            OnButtonClick(ButtonClickId.WindowOpen);
            foreach (object arg in args)
            {
                if (arg is WorldMapState)
                {
                    _parentState = arg as WorldMapState;
                }

                if (arg is TileId)
                {
                    _selectedTileId = (TileId)arg;
                }

            }

            if (_selectedTileId != TileId.Invalid)
            {
                SubstateBehaviour.SetPlaceholder(_selectedTileId);
            }
            SubstateBehaviour.SearchEvent += OnSubstateBehaviourSearchEvent;
        }

        protected override void OnPop()
        {
            base.OnPop();
            OnButtonClick(ButtonClickId.WindowClose);

            SubstateBehaviour.SearchEvent -= OnSubstateBehaviourSearchEvent;
            _parentState = null;
        }
        private void OnSubstateBehaviourSearchEvent()
        {
            // Needs _parentState from OnPush; the window assigned SearchTileId just before raising
            // the event.
            _parentState.MoveCameraOnTile(SubstateBehaviour.SearchTileId, 0.5f);
            _parentState.SelectTile(SubstateBehaviour.SearchTileId);
            OnClose();
        }
        #endregion
    }
}
