/*
 * Runs the screen for a single zoomed-in tile, whose view the base class exposes as Tile. OnPush
 * takes the push parameters, creates a button controller and subscribes the panel buttons. Each
 * frame, while the tile has a model and no flying animation is running, the building menu and
 * map-signs button are refreshed. Button clicks act on Tile.Model, and OnPop detaches the handlers
 * and disposes the controller.
 */
using System;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public class GameTileController : GameTileControllerBase
    {
        private GameButtonsController _buttonController;
        private PushParams _pushParams;

        protected override void OnPush(object[] args)
        {
            base.OnPush(args);

            // The first PushParams in the arguments is used and any later ones are ignored. If
            // there is none, _pushParams stays null, yet UpdateBuildingMenu calls its predicate.
            foreach (var arg in args)
            {
                if (arg is PushParams)
                {
                    _pushParams = arg as PushParams;
                    break;
                }
            }

            _buttonController = new GameButtonsController(_gameInfo, AppTools, _gameAppTools, _gameCommands, _gameUi.Notifications);

            _gameUi.SubtileView.MenuButtonClicked += OnSubtileViewMenuButtonClicked;
            _gameUi.TileView.TileInfoClicked += OnTileInfoClicked;
            _gameUi.TileView.MapSignsClicked += OnMapSignsClicked;
        }

        /// <summary>
        /// Hides the subtile and tile panels. The button handlers stay attached until OnPop.
        /// </summary>
        protected override void OnDeactivate()
        {
            _gameUi.SubtileView.Visible = false;
            _gameUi.TileView.Enabled = false;
            base.OnDeactivate();
        }

        protected override void OnPop()
        {
            _gameUi.TileView.Enabled = false;
            _gameUi.Compass.Hide();
            _gameUi.SubtileView.MenuButtonClicked -= OnSubtileViewMenuButtonClicked;
            _gameUi.TileView.TileInfoClicked -= OnTileInfoClicked;
            _gameUi.TileView.MapSignsClicked -= OnMapSignsClicked;


            _buttonController.Dispose();
            _buttonController = null;
            base.OnPop();
        }

        private void Update()
        {
            IGarrolorTileView tileView = Tile;

            // Skips the refresh while the view, its model or a flying animation would make
            // Tile.Model unusable, so the update methods can read the model without checks.
            if (tileView != null && tileView.Model != null && !_isFlyingAnimated)
                UpdateUi();
        }

        private void UpdateUi()
        {
            UpdateBuildingMenu();
            UpdateMapSignsButton();
        }

        /// <summary>
        /// Mirrors the map screen's menu logic, but always uses Tile.Model rather than a selected
        /// tile id. The boost price adds the current and queued tasks and shows only Boosters.
        /// </summary>
        private void UpdateBuildingMenu()
        {
            TileInfo tile = Tile.Model;

            if (IsActive)
            {
                bool isMenuEnabled = _pushParams.IsBuildingMenuAvaliableForTile(tile.UserId);
                _gameUi.SubtileView.Visible = true;
                _gameUi.SubtileView.UpdateMenu(tile, isMenuEnabled);

                if (isMenuEnabled && (tile.IsTaskAssigned || (tile.Building != null && tile.Building.IsTaskAssigned)))
                {
                    TileTask task = tile.IsTaskAssigned ? tile.Task : tile.Building.Task;
                    TileTask[] queuedTasks = tile.IsTaskAssigned ? tile.QueuedTasks : tile.Building.QueuedTasks;

                    ResourceArray price = _gameInfo.Rules.GetBoostPrice(task) + _gameInfo.Rules.GetBoostPrice(queuedTasks);
                    int clickPrice = price.Boosters;
                    _gameUi.SubtileView.UpdateBoostPrice(clickPrice, true);
                }
            }
            else
                _gameUi.SubtileView.Visible = false;
        }

        private void UpdateMapSignsButton()
        {
            TileInfo tile = Tile.Model;

            // The map-signs button is enabled only for neutral tiles or neutral camps, and only
            // while the screen is active.
            if ((tile.IsNetural || tile.IsNeturalCamp) && IsActive)
                _gameUi.TileView.MapSignsEnabled = true;
            else
                _gameUi.TileView.MapSignsEnabled = false;
        }

        private void OnSubtileViewMenuButtonClicked(SubtileButtonId buttonId)
        {
            _buttonController?.OnSubtileViewMenuButtonClicked(buttonId, Tile.Model);
        }

        private void OnTileInfoClicked(object sender, EventArgs e)
        {
            _buttonController?.OnTileInfoClicked(Tile.Model);
        }

        private void OnMapSignsClicked(object sender, EventArgs e)
        {
            _gameAppTools.OpenMapSignsDialog(Tile.Model);
        }

        public class PushParams
        {
            public Predicate<int> IsBuildingMenuAvaliableForTile;
        }
    }
}
