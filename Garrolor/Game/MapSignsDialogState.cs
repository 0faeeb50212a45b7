/*
 * Dialog state for the map sign on one tile. On push it takes the tile and the game commands from
 * its arguments by type. On level load it looks up any existing sign on that tile and hands it to
 * the view behaviour, which picks read or write mode. Saving forwards the text and recipient group
 * to the tile commands.
 */
using Garrolor.Game;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public class MapSignsDialogState : GarrolorState
    {
        private IGameCommands _gameCommands;

        private TileInfo _tile;
        private MapSignsDialogBehaviour _stateBehaviour;

        public void SaveMapSign(string text, UserGroupId targetGroupId)
        {
            _gameCommands.Tiles.CreateMapSign(_tile, text, targetGroupId);
        }

        public override StatePresentationModeId PresentationMode
        {
            get
            {
                return StatePresentationModeId.SuperDialog;
            }
        }

        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);

            // Arguments are matched by type, so their order does not matter, extra ones are
            // ignored, and a later argument of the same type replaces an earlier one.
            foreach (var item in args)
            {
                if (item is TileInfo)
                {
                    _tile = item as TileInfo;
                }
                else if (item is IGameCommands)
                {
                    _gameCommands = item as IGameCommands;
                }
            }

            if (_gameCommands == null || _tile == null)
            {
                throw new System.Exception("TileInfo and IGameCommands_Buildings are expected as state arguments");
            }
        }

        protected override void OnPop()
        {
            base.OnPop();
            _gameCommands = null;
            _stateBehaviour = null;
            _tile = null;
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();

            // Guarded so the view is set up only once per push; OnPop clears _stateBehaviour so
            // the next push sets it up again.
            if (_stateBehaviour == null)
            {
                // A null result means the tile has no sign, which puts the view into write mode.
                var mapSign = GameInfo.Instance.Map.MapSigns.SelectOne(_tile.Position);
                _stateBehaviour = ContentManager.GetComponent<MapSignsDialogBehaviour>();
                 _stateBehaviour.Initialize(mapSign);
            }       
        }
    }
}
