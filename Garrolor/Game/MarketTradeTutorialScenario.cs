/*
 * Teaches trading at an existing market. Play starts a coroutine that moves the camera to the
 * market tile, points at it, locks the map and waits for the tile to be selected. A second
 * coroutine then masks the subtile's Market button. The scenario finishes once the realm holds
 * some Bread and the game map state is active again. The trading steps themselves are logged
 * through AnalyticsMonitor, not by this class.
 */
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    /// <summary>
    /// Сценарий отвечающий, за обучение торговли на рынке
    /// </summary>
    internal class MarketTradeTutorialScenario : TutorialScenarioBase, IMarketTutorialScenario, ITileSelectionTutorialScenario
    {
        /// <summary>
        /// Market tile given to Initialize; it is the camera target and the tile polled for
        /// selection.
        /// </summary>
        TileId _marketTileId;

        /// <summary>
        /// Цель сценария в данный момент
        /// </summary>
        public TileId TargetTilePosition { get; private set; }

        /// <summary>
        /// Цель обмена
        /// </summary>
        public ResourceTypeId TargetResource { get { return ResourceTypeId.Bread; } }

        /// <summary>
        /// Параметры аналитики действия
        /// </summary>
        public MarketAnalyticsMonitorParameter AnalyticsMonitor { get; private set; }

        /// <summary>
        /// Инициализирует сценарий для включения в цепочку заданием
        /// </summary>
        internal void Initialize(ITutorialHelpTools helpTools, TileId marketTileId)
        {
            base.Initialize(helpTools);
            _marketTileId = marketTileId;

            TargetTilePosition = _marketTileId;
            // Screen names for steps 3 to 6, which this class never logs itself; it logs only
            // steps 1 and 2.
            AnalyticsMonitor = new MarketAnalyticsMonitorParameter()
            {
                ScreenNameSelectResource = "Tutorial_world_1_trade_3",
                ScreenNameSelectResourceValue = "Tutorial_world_1_trade_4",
                ScreenNameClickTradeButton = "Tutorial_world_1_trade_5",
                ScreenNameClickBackButton = "Tutorial_world_1_trade_6",
            };
        }

        /// <summary>
        /// Проиграть сценарий
        /// </summary>
        public override void Play()
        {
            // No dialogue precedes the map steps; Play goes straight to the coroutine.
            StartCoroutine(ShowArrawAboveTile(_marketTileId));
        }

        /// <summary>
        /// Уничтожить объект
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _hints.Mask.HoleAreaClicked -= OnMaskHoleAreaClicked;
            }
            base.Dispose(disposing);
        }

        private IEnumerator ShowArrawAboveTile(TileId tileId)
        {
            yield return _helpTools.MapNavigationTools.MoveCameraOnTile(tileId, 0.5f);

            var mapView = _helpTools.MapView as IGarrolorMapView;
            var tileView = mapView.GetView(_marketTileId);

            var verticalOffset = 0.35f;
            // Raises the arrow by 0.35 of the screen height above the tile, in viewport units from
            // 0 to 1.
            var viewportPos = Camera.main.WorldToViewportPoint(tileView.WorldPosition) + new UnityEngine.Vector3(0, verticalOffset, 0);

            _hints.Arrow.Show(viewportPos, HintArrowAnchorId.Top);

            // Keeps the camera still so that the arrow's fixed viewport point stays over the tile.
            _helpTools.LockMapMovement();
            while (!tileView.IsSelected)
            {
                yield return null;
            }

            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_trade_1");

            _hints.TapWaiter.Show();
            // Ожидание кадров, для обновления сабтайла
            int i = 0;
            while (i < 3)
            {
                yield return null;
                i++;
            }

            _hints.TapWaiter.Hide();
            _hints.Arrow.Hide();

            // Started as a separate coroutine after the arrow is hidden; this coroutine ends here.
            StartCoroutine(ShowMaskAndArrowForEnterMarket());
        }

        private IEnumerator ShowMaskAndArrowForEnterMarket()
        {
            // Reads the Market button, not the primary one, from the subtile view of the selected
            // tile.
            var buildBuildingButton = _helpTools.GameUi.SubtileView.GetButton(SubtileButtonId.Market);
            _hints.Arrow.Show(buildBuildingButton.GetComponent<RectTransform>(), HintArrowAnchorId.Top);
            _hints.Mask.Show(buildBuildingButton, 100f);
            _hints.Mask.HoleAreaClicked += OnMaskHoleAreaClicked;

            // Both conditions must hold. After a trade that brings Bread above zero, the loop
            // still waits while any state other than GameMapState is active, and a return to the
            // map with zero Bread keeps it waiting too.
            while (GameInfo.Instance.RealmStats.Resources[TargetResource] == 0
                || !(AppTools.StateManager.ActiveState is GameMapState))
            {
                yield return null;
            }

            Finish();
        }

        /// <summary>
        /// Logs step 2, removes itself, hides the arrow and mask and deselects the tile.
        /// TargetTilePosition becomes TileId.Invalid.
        /// </summary>
        private void OnMaskHoleAreaClicked(object sender, System.EventArgs e)
        {
            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_trade_2");
            _hints.Mask.HoleAreaClicked -= OnMaskHoleAreaClicked;
            _hints.Arrow.Hide();
            _hints.Mask.Hide();
            _helpTools.DeselectTile();
            TargetTilePosition = TileId.Invalid;
        }
    }
}
