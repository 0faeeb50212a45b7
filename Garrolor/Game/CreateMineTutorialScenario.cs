/*
 * Guides the player through building a mine on one tile. Play shows a Molly hint, and the first
 * tap starts a coroutine. The coroutine focuses the camera on the unit group, points at the tile,
 * locks the map and waits for the tile to be selected. It then masks the subtile's primary button.
 * The scenario finishes as soon as a mine with no assigned task stands on the tile. Clicking the
 * masked button deselects the tile and clears TargetTilePosition.
 */
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    /// <summary>
    /// Сценарий отвечающий, за создания шахты
    /// </summary>
    internal class CreateMineTutorialScenario : TutorialScenarioBase, ICreateBuildingTutorialScenario, ITileSelectionTutorialScenario
    {
        /// <summary>
        /// Holds the tile where the mine must be built, despite its name; it is both the arrow
        /// target and the tile polled for the building.
        /// </summary>
        TileId _needMarketTileId;
        /// <summary>
        /// The group the camera focuses on before the arrow is shown; it is assigned last in
        /// Initialize.
        /// </summary>
        public UnitGroup _unitGroup;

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
        internal void Initialize(ITutorialHelpTools helpTools, TileId needMarketTileId, UnitGroup unitGroup)
        {
            base.Initialize(helpTools);
            _needMarketTileId = needMarketTileId;

            TargetBuilding = TileBuildingId.Mine;
            TargetTilePosition = _needMarketTileId;
            // Screen names for steps 4 and 5; this class logs steps 1 to 3 and 6 itself.
            AnalyticsMonitor = new BuildingAnalyticsMonitorParameter()
            {
                ScreenNameAfterSelectBuilding = "Tutorial_world_1_mine_4",
                ScreenNameAfterCreateBuilding = "Tutorial_world_1_mine_5",
            };
            _unitGroup = unitGroup;
        }

        /// <summary>
        /// Проиграть сценарий
        /// </summary>
        public override void Play()
        {
            _hints.CharacterHint.Show(HintCharacterId.Molly, "tutorial.scenario.second.molly_say_build_mine".Localized());
            _hints.TapWaiter.Show();
            // Only one hint precedes the map steps, so Dispose has just this one tap handler to
            // remove.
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
                _hints.Mask.HoleAreaClicked -= MaskHoleAreaClicked;
            }
            base.Dispose(disposing);
        }

        private void OnFirstHintShown(object sender, System.EventArgs e)
        {
            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_mine_1");
            _hints.CharacterHint.HideAsync();
            _hints.TapWaiter.Tap -= OnFirstHintShown;
            _hints.TapWaiter.Hide();
            StartCoroutine(ShowArrawAboveTile(_needMarketTileId));
        }

        private IEnumerator ShowArrawAboveTile(TileId tileId)
        {
            _hints.TapWaiter.Show();
            // The camera focuses on the unit group rather than on the target tile, so the tile
            // must already be in view for the arrow below to land on screen.
            yield return _helpTools.MapNavigationTools.FocusOnGroup(_unitGroup, 0.5f);

            var mapView = _helpTools.MapView as IGarrolorMapView;
            var tileView = mapView.GetView(_needMarketTileId);

            var verticalOffset = 0.35f;
            // Adds 0.35 of the screen height in viewport units to lift the arrow above the tile's
            // centre; for example, y 0.3 becomes 0.65.
            var viewportPos = Camera.main.WorldToViewportPoint(tileView.WorldPosition) + new UnityEngine.Vector3(0, verticalOffset, 0);

            _hints.Arrow.Show(viewportPos, HintArrowAnchorId.Top);
            _hints.TapWaiter.Hide();

            // Locked because the arrow's viewport point is fixed and would drift off the tile if
            // the camera moved.
            _helpTools.LockMapMovement();
            while (!tileView.IsSelected)
            {
                yield return null;
            }

            _hints.TapWaiter.Show();
            // Ожидание кадров, для обновления сабтайла
            int i = 0;
            while (i < 3)
            {
                yield return null;
                i++;
            }

            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_mine_2");
            // The primary button is read after the three-frame wait so that it comes from the
            // subtile view of the selected tile.
            var buildBuildingButton = _helpTools.GameUi.SubtileView.GetButton(SubtileButtonId.Primary);
            _hints.Arrow.Show(buildBuildingButton.GetComponent<RectTransform>(), HintArrowAnchorId.Top);
            _hints.TapWaiter.Hide();
            _hints.Mask.Show(buildBuildingButton, 100f);
            _hints.Mask.HoleAreaClicked += MaskHoleAreaClicked;

            // Loops until the tile's building model exists, is a Mine and has no task assigned,
            // that is, until construction has finished.
            while (tileView.Building.Model == null ||
                tileView.Building.Model.Type != TileBuildingId.Mine ||
                tileView.Building.Model.IsTaskAssigned)
            {
                yield return null;
            }

            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_mine_6");
            // Ends directly, with no level-up dialog.
            Finish();
        }

        /// <summary>
        /// Logs step 3, removes itself, hides the mask and arrow and deselects the tile.
        /// TileId.Invalid then marks that there is no tile target any more.
        /// </summary>
        private void MaskHoleAreaClicked(object sender, System.EventArgs e)
        {
            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_mine_3");
            _hints.Mask.HoleAreaClicked -= MaskHoleAreaClicked;
            _hints.Mask.Hide();
            _hints.Arrow.Hide();
            _helpTools.DeselectTile();
            TargetTilePosition = TileId.Invalid;
        }
    }
}
