/*
 * Guides the player through building a market on one tile, as a chain of tap-driven hints followed
 * by a coroutine. Play shows a Molly hint, and each tap on the tap waiter moves to the next
 * handler. The second handler starts ShowArrawAboveTile, which moves the camera, points at the
 * tile, locks the map and waits for the tile to be selected. It then masks the subtile's primary
 * button until a finished market stands on the tile. The scenario finishes only when the level-up
 * dialog it opens is closed. Each handler unsubscribes itself, and Dispose removes them all again.
 */
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    /// <summary>
    /// Сценарий отвечающий, за создания рынка
    /// </summary>
    internal class CreateMarketTutorialScenario : TutorialScenarioBase, ICreateBuildingTutorialScenario, ITileSelectionTutorialScenario
    {
        /// <summary>
        /// Tile passed to Initialize; it is both the camera target and the tile whose view is
        /// polled for selection and for the new building.
        /// </summary>
        TileId _needMarketTileId;

        /// <summary>
        /// Цель сценария в данный момент
        /// </summary>
        public TileBuildingId TargetBuilding { get; private set; }

        /// <summary>
        /// Цель сценария в данный момент
        /// </summary>
        public TileId TargetTilePosition { get; private set; }

        /// <summary>
        /// Параметры аналитики действия
        /// </summary>
        public BuildingAnalyticsMonitorParameter AnalyticsMonitor { get; private set; }

        /// <summary>
        /// Инициализирует сценарий для включения в цепочку заданием
        /// </summary>
        internal void Initialize(ITutorialHelpTools helpTools, TileId needMarketTileId)
        {
            // The base class receives the help tools; _hints, _helpTools and _analyticsGameEvents
            // used below are inherited, not declared here.
            base.Initialize(helpTools);
            _needMarketTileId = needMarketTileId;

            TargetBuilding = TileBuildingId.Market;
            TargetTilePosition = _needMarketTileId;
            // These screen names cover steps 5 and 6, which this class does not log itself; it
            // logs steps 1 to 4 and 7.
            AnalyticsMonitor = new BuildingAnalyticsMonitorParameter()
            {
                ScreenNameAfterSelectBuilding = "Tutorial_world_1_market_5",
                ScreenNameAfterCreateBuilding = "Tutorial_world_1_marlet_6",
            };
        }

        /// <summary>
        /// Проиграть сценарий
        /// </summary>
        public override void Play()
        {
            _hints.CharacterHint.Show(HintCharacterId.Molly, "tutorial.scenario.second.molly_say_exchange_resources".Localized());
            _hints.TapWaiter.Show();
            // Progress is driven only by taps: nothing happens until the tap waiter raises Tap.
            _hints.TapWaiter.Tap += OnFirstHintShown;
        }

        /// <summary>
        /// Уничтожить объект
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _hints.TapWaiter.Tap -= OnFirstHintShown;
                _hints.TapWaiter.Tap -= OnSecondHintShown;
                _hints.Mask.HoleAreaClicked -= MaskHoleAreaClicked;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Swapping handlers on the same Tap event makes the next tap go to the second step instead
        /// of repeating this one.
        /// </summary>
        private void OnFirstHintShown(object sender, System.EventArgs e)
        {
            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_market_1");
            _hints.TapWaiter.Tap -= OnFirstHintShown;
            _hints.CharacterHint.Show(HintCharacterId.Molly, "tutorial.scenario.second.molly_say_build_market".Localized());
            _hints.TapWaiter.Tap += OnSecondHintShown;
        }

        private void OnSecondHintShown(object sender, System.EventArgs e)
        {
            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_market_2");
            _hints.CharacterHint.HideAsync();
            _hints.TapWaiter.Tap -= OnSecondHintShown;
            _hints.TapWaiter.Hide();
            // The remaining steps poll per frame, so they run as a coroutine rather than as event
            // handlers.
            StartCoroutine(ShowArrawAboveTile(_needMarketTileId));
        }

        private IEnumerator ShowArrawAboveTile(TileId tileId)
        {
            _hints.TapWaiter.Show();
            yield return _helpTools.MapNavigationTools.MoveCameraOnTile(tileId, 0.5f);

            var mapView = _helpTools.MapView as IGarrolorMapView;
            var tileView = mapView.GetView(_needMarketTileId);

            var verticalOffset = 0.35f;
            // Viewport coordinates run from 0 to 1, bottom to top, so adding 0.35 to y lifts the
            // arrow by 35% of the screen height; a tile at (0.5, 0.4) gets its arrow at (0.5,
            // 0.75).
            var viewportPos = Camera.main.WorldToViewportPoint(tileView.WorldPosition) + new UnityEngine.Vector3(0, verticalOffset, 0);

            _hints.Arrow.Show(viewportPos, HintArrowAnchorId.Top);
            _hints.TapWaiter.Hide();

            // The arrow's viewport point was computed once, so the camera must stay put or the
            // arrow would no longer sit over the tile.
            _helpTools.LockMapMovement();
            while (!tileView.IsSelected)
            {
                yield return null;
            }

            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_market_3");

            _hints.TapWaiter.Show();
            // Ожидание кадров, для обновления сабтайла
            int i = 0;
            while (i < 3)
            {
                yield return null;
                i++;
            }

            // The button is read only after the three-frame wait, so it belongs to the subtile
            // view of the tile just selected.
            var buildBuildingButton = _helpTools.GameUi.SubtileView.GetButton(SubtileButtonId.Primary);

            _hints.TapWaiter.Hide();

            _hints.Arrow.Show(buildBuildingButton.GetComponent<RectTransform>(), HintArrowAnchorId.Top);
            _hints.Mask.Show(buildBuildingButton, 100f);
            _hints.Mask.HoleAreaClicked += MaskHoleAreaClicked;

            // Waits until the tile holds a building model of type Market with no task still
            // assigned; any other building type keeps the loop waiting.
            while (tileView.Building.Model == null ||
                tileView.Building.Model.Type != TileBuildingId.Market ||
                tileView.Building.Model.IsTaskAssigned)
            {
                yield return null;
            }

            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_market_7");
            // Finish is not called here; it happens in OnLevelUpDialogClosed once the player
            // closes this dialog.
            ShowLevelUpDialog(GameInfo.Instance.Player.Level.Level);
        }

        protected override void OnLevelUpDialogClosed()
        {
            Finish();
        }

        /// <summary>
        /// Runs when the player taps the masked button. It logs step 4, removes itself and hides
        /// the mask and arrow. Setting TargetTilePosition to TileId.Invalid stops the scenario
        /// reporting a target tile from then on.
        /// </summary>
        private void MaskHoleAreaClicked(object sender, System.EventArgs e)
        {
            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_market_4");
            _hints.Mask.HoleAreaClicked -= MaskHoleAreaClicked;
            _hints.Mask.Hide();
            _hints.Arrow.Hide();
            _helpTools.DeselectTile();
            TargetTilePosition = TileId.Invalid;
        }
    }
}
