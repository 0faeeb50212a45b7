/*
 * Guides a unit group to a target tile and waits until its action there has played out. MoveHero
 * points an arrow at the tile and disables the map view. It then waits for the group to get a
 * task, follows it with the camera until the group reaches the tile and stops moving, and waits
 * for the unit view's animation to go from BeginAction back to Idle. After that it restores the UI
 * and finishes. The target is held in one field and exposed under both interfaces' property names.
 */
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    /// <summary>
    /// Отвечает за навигацию группы юнитов на определённую точку
    /// </summary>
    internal class MoveHeroToTileTutorialScenario : TutorialScenarioBase, IGroupNavigationTutorialScenario, ITileSelectionTutorialScenario
    {
        /// <summary>
        /// The only target: TargetTilePosition and TargetMapPosition both return it, and nothing
        /// here ever changes it.
        /// </summary>
        TileId _needCaptureTileId;
        UnitGroup _unitGroup;

        /// <summary>
        /// Цель сценария в данный момент
        /// </summary>
        public TileId TargetTilePosition { get { return _needCaptureTileId; } }

        /// <summary>
        /// Целевая позиция
        /// </summary>
        public TileId TargetMapPosition { get { return _needCaptureTileId; } }

        /// <summary>
        /// Инициализирует сценарий для включения в цепочку заданием
        /// </summary>
        internal void Initialize(
            ITutorialHelpTools helpTools, UnitGroup unitGroup, TileId needTakeTileId)
        {
            base.Initialize(helpTools);
            _needCaptureTileId = needTakeTileId;
            _unitGroup = unitGroup;
        }

        /// <summary>
        /// Проиграть сценарий
        /// </summary>
        public override void Play()
        {
            // The tap waiter is hidden at the start and shown again only while the group travels.
            _hints.TapWaiter.Hide();
            StartCoroutine(MoveHero());
        }

        /// <summary>
        /// Уничтожить объект
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private IEnumerator MoveHero()
        {
            var mapView = _helpTools.MapView as IGarrolorMapView;
            var tileView = mapView.GetView(_needCaptureTileId);

            // Lifts the arrow 0.3 of the screen height above the tile, from the camera's current
            // view, because the camera is not moved before the arrow is placed.
            var verticalOffset = 0.3f;
            var viewportPos = Camera.main.WorldToViewportPoint(tileView.WorldPosition) + new UnityEngine.Vector3(0, verticalOffset, 0);

            _hints.Arrow.Show(viewportPos, HintArrowAnchorId.Top);
            IUnitMapView unitView = _helpTools.GroupViewManager.GetView(_unitGroup.Id);

            // The map view stays disabled from here until the group has finished its action.
            _helpTools.GameUi.MapView.Enabled = false;

            // Any assigned task ends this wait; the task type is only checked in the next loop.
            while (!_unitGroup.IsTaskAssigned)
            {
                yield return null;
            }

            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_capture_4");
            _hints.Arrow.Hide();
            yield return _helpTools.MapNavigationTools.MoveCameraOnTile(_needCaptureTileId, 8f);

            _hints.TapWaiter.Show();
            // Waits until the group is on the tile and is no longer busy with a Move task; a
            // different task type, or none, lets the loop end.
            while (_unitGroup.Position != _needCaptureTileId || (_unitGroup.IsTaskAssigned &&
                _unitGroup.Task.Type == UnitTaskTypeId.Move))
            {
                yield return null;
            }
            _helpTools.GameUi.MapFrames.Enabled = false;
            // Waiting for BeginAction first keeps the Idle check below from passing at once on the
            // idle state the group has just after arriving.
            while (unitView.CurrentAnimationState != UnitAnimationStates.BeginAction)
            {
                yield return null;
            }
            while (unitView.CurrentAnimationState != UnitAnimationStates.Idle)
            {
                yield return null;
            }
            // Restores the map frames and map view that were turned off earlier, hides the tap
            // waiter, logs step 5 and finishes.
            _helpTools.GameUi.MapFrames.Enabled = true;
            _hints.TapWaiter.Hide();
            _helpTools.GameUi.MapView.Enabled = true;
            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_capture_5");
            Finish();
        }
    }
}
