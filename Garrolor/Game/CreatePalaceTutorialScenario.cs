/*
 * Guides the player through founding the palace with a unit group on a given tile. If the group
 * already stands there, Play jumps straight to CreatePalace. Otherwise a chain of four taps runs:
 * a king greeting, a second king hint, then a one-second pause that re-enables the group views and
 * selects the first group before a Molly hint. A coroutine then points at the tile and waits for
 * the group to arrive idle. CreatePalace highlights the group frame's current-mode button and
 * waits for a Palace building, then shows a closing king hint whose tap finishes the scenario.
 */
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    /// <summary>
    /// Создание королевства
    /// </summary>
    internal class CreatePalaceTutorialScenario : TutorialScenarioBase, IGroupNavigationTutorialScenario
    {
        /// <summary>
        /// Tile where the palace must stand; it also serves as TargetMapPosition for the group
        /// navigation interface.
        /// </summary>
        TileId _needPalaceTileId;
        /// <summary>
        /// Filled into the greeting's format pattern in Play.
        /// </summary>
        string _userName;
        UnitGroup _unitGroup;

        /// <summary>
        /// Целевая позиция
        /// </summary>
        public TileId TargetMapPosition { get { return _needPalaceTileId; } }

        /// <summary>
        /// Инициализирует сценарий для включения в цепочку заданием
        /// </summary>
        internal void Initialize(
            ITutorialHelpTools helpTools, UnitGroup unitGroup, TileId needPalaceTileId, string userName)
        {
            base.Initialize(helpTools);
            _userName = userName;
            _needPalaceTileId = needPalaceTileId;
            _unitGroup = unitGroup;
        }

        /// <summary>
        /// Проиграть сценарий
        /// </summary>
        public override void Play()
        {
            // A group already on the target tile skips the whole dialogue chain, the map lock and
            // the arrow, and goes straight to palace creation.
            if (_unitGroup.Position == _needPalaceTileId)
            {
                StartCoroutine(CreatePalace(_needPalaceTileId));
                return;
            }

            // Group views stay disabled during the first two king hints and are re-enabled in
            // OnSecondHintShownCoroutine.
            _helpTools.EnableUnitMapGroupViewManager(false);
            // The localized pattern is passed through string.Format, with _userName supplied as
            // argument {0}.
            string dialogPhrase = string.Format("tutorial.scenario.second.king_say_propose_help_pattern".Localized(), _userName);
            _hints.CharacterHint.Show(HintCharacterId.King, dialogPhrase);
            _hints.TapWaiter.Show();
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
                _hints.TapWaiter.Tap -= OnThirdHintShown;
                _hints.TapWaiter.Tap -= OnFourthHintShown;
                _hints.Mask.HoleAreaClicked -= OnMaskHoleAreaClicked;
            }
            base.Dispose(disposing);
        }

        private void OnFirstHintShown(object sender, System.EventArgs e)
        {
            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_hello_1");
            _hints.TapWaiter.Tap -= OnFirstHintShown;
            _hints.CharacterHint.Show(HintCharacterId.King, "tutorial.scenario.second.king_say_set_kigdom".Localized());
            _hints.TapWaiter.Tap += OnSecondHintShown;
        }

        private void OnSecondHintShown(object sender, System.EventArgs e)
        {
            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_hello_2");
            // This handler unsubscribes inside the coroutine, so it stays subscribed until the
            // coroutine's first step has run.
            StartCoroutine(OnSecondHintShownCoroutine());
        }

        private IEnumerator OnSecondHintShownCoroutine()
        {
            _hints.TapWaiter.Tap -= OnSecondHintShown;
            _hints.CharacterHint.HideAsync();
            // After this one-second pause the Molly hint appears without a separate Show call on
            // the tap waiter, which is still visible from Play.
            yield return new WaitForSeconds(1f);

            _helpTools.EnableUnitMapGroupViewManager(true);
            var groupsArray = _helpTools.GroupViewManager.Model.Groups.ToArray();
            // With no groups nothing is selected; otherwise the first group in the model's order
            // is chosen.
            if (groupsArray.Length > 0)
            {
                _helpTools.GroupViewManager.SelectedGroupId = groupsArray[0].Id;
            }
            _hints.CharacterHint.Show(HintCharacterId.Molly, "tutorial.scenario.second.molly_say_build_kingdom".Localized());
            _hints.TapWaiter.Tap += OnThirdHintShown;
        }

        private void OnThirdHintShown(object sender, System.EventArgs e)
        {
            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_hello_3");
            _hints.TapWaiter.Tap -= OnThirdHintShown;
            _hints.TapWaiter.Hide();
            _hints.CharacterHint.HideAsync();

            // The third tap ends the dialogue. From here the flow moves through coroutines until
            // the closing hint.
            StartCoroutine(ShowArrawAboveTile(_needPalaceTileId));
        }

        private IEnumerator ShowArrawAboveTile(TileId tileId)
        {
            yield return _helpTools.MapNavigationTools.MoveCameraOnTile(tileId, 0.5f);

            var mapView = _helpTools.MapView as IGarrolorMapView;
            // TargetMapPosition returns the same field as tileId, so this is the tile the camera
            // just moved to.
            var tileView = mapView.GetView(TargetMapPosition);

            var verticalOffset = 0.35f;
            var viewportPos = Camera.main.WorldToViewportPoint(tileView.WorldPosition) + new UnityEngine.Vector3(0, verticalOffset, 0);

            _hints.Arrow.Show(viewportPos, HintArrowAnchorId.Top);
            _helpTools.LockMapMovement();

            // The group must be both on the tile and without an assigned task, so arriving while a
            // move is still recorded keeps the loop waiting.
            while (_unitGroup.Position != _needPalaceTileId || _unitGroup.IsTaskAssigned)
            {
                yield return null;
            }

            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_set_1");
            _hints.Arrow.Hide();
            StartCoroutine(CreatePalace(tileId));
        }

        /// <summary>
        /// The parameter hides the field of the same name; both callers pass that field's value.
        /// </summary>
        private IEnumerator CreatePalace(TileId _needPalaceTileId)
        {
            _hints.TapWaiter.Show();
            yield return _helpTools.MapNavigationTools.MoveCameraOnTile(_needPalaceTileId, 0.5f);

            int i = 0;
            while (i < 3)
            {
                yield return null;
                i++;
            }


            var unitFrame = _helpTools.GroupViewManager.GetView(_unitGroup.Id).UiFrame as GameUnitGroupFrame;
            if (unitFrame != null)
            {
                // UpdateFrame is called once per frame for ten frames before the button for the
                // frame's current Mode is read.
                for (i = 0; i < 10; i++)
                {
                    unitFrame.UpdateFrame();
                    yield return null;
                }
                var button = unitFrame.GetButton(unitFrame.Mode);
                _hints.Arrow.Show((RectTransform)button.transform, HintArrowAnchorId.Top);
                _hints.Mask.Show(button, 50f);
                // When the frame is not a GameUnitGroupFrame, no arrow or mask is shown and the
                // tap waiter stays visible while the loop below waits.
                _hints.TapWaiter.Hide();
            }

            var mapView = _helpTools.MapView as IGarrolorMapView;
            var capitalTileBuilding = mapView.GetView(_needPalaceTileId).Building;

            _hints.Mask.HoleAreaClicked += OnMaskHoleAreaClicked;

            // Checks the view, then its model, then the type, in that order, so the type is only
            // read once both exist.
            while (capitalTileBuilding == null ||
                capitalTileBuilding.Model == null ||
                capitalTileBuilding.Model.Type != TileBuildingId.Palace)
            {
                yield return null;
            }

            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_set_2");
            // The mode is set to Frames first and then to Buttons combined with Frames, as flags.
            _helpTools.GameUi.SetDisplayMode(UiDisplayMode.Frames);
            _helpTools.GameUi.SetDisplayMode(UiDisplayMode.Buttons | UiDisplayMode.Frames);
            _hints.CharacterHint.Show(
                HintCharacterId.King,
                "tutorial.scenario.second.king_say_need_resources".Localized());
            _hints.TapWaiter.Show();
            _hints.TapWaiter.Tap += OnFourthHintShown;
        }

        /// <summary>
        /// The final tap hides the hint and tap waiter and completes the scenario.
        /// </summary>
        private void OnFourthHintShown(object sender, System.EventArgs e)
        {
            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_1_set_3");
            _hints.CharacterHint.HideAsync();
            _hints.TapWaiter.Tap -= OnFourthHintShown;
            _hints.TapWaiter.Hide();
            Finish();
        }

        /// <summary>
        /// Unlike the building scenarios, this handler only hides the hint overlays; it logs
        /// nothing and leaves the tile selection alone.
        /// </summary>
        private void OnMaskHoleAreaClicked(object sender, System.EventArgs e)
        {
            _hints.Mask.HoleAreaClicked -= OnMaskHoleAreaClicked;
            _hints.Arrow.Hide();
            _hints.Mask.Hide();
        }
    }
}
