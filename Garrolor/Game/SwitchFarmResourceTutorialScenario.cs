/*
 * Reuses the upgrade-building tutorial flow to teach switching a farm's income resource. On first
 * launch Molly explains the switch; after the tap, an arrow points at the Income subtile button,
 * shown at once if the farm tile is already selected or after the player selects it. When the
 * upgrade dialog closes, the tile is deselected and the scenario finishes.
 */
using System;
using UnityEngine;
using PrineFen.Foundation.UI;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game {
    class SwitchFarmResourceTutorialScenario : UpgradeBuildingTutorialScenario {
        /// <summary>
        /// Create object.
        /// </summary>
        public SwitchFarmResourceTutorialScenario() {
        }

        #region UpgradeBuildingTutorialScenario Members

        /// <summary>
        /// Deselects the farm tile before finishing, so the next scenario starts with no tile
        /// selected.
        /// </summary>
        protected override void OnUpgradeDialogClosed() {
            _helpTools.DeselectTile();
            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_2_farm_8");
            Finish();
        }

        protected override void OnFirstTimeLaunched() {
            _hints.CharacterHint.Show(HintCharacterId.Molly, "tutorial.scenario.third.molly_say_switch_resource".Localized());
			_hints.TapWaiter.Show();
			_hints.TapWaiter.Tap += this.OnFirstHintShown;
        }
        #endregion

        protected override void Dispose(bool disposing) {
			if(disposing) {
				_hints.TapWaiter.Tap -= OnFirstHintShown;
			}

			base.Dispose(disposing);
		}

		void OnFirstHintShown(object sender, System.EventArgs e) {
            _analyticsGameEvents.LogTutorialScreenToGoogleAnalytics("Tutorial_world_2_farm_6");
			// Detaches itself so a later tap does not rerun this step.
			_hints.TapWaiter.Tap -= OnFirstHintShown;
			_hints.TapWaiter.Hide();
			_hints.CharacterHint.HideAsync();

            // TargetTilePosition comes from the base class, which the factory initializes with the
            // farm, so this looks up that farm's tile view.
            var garrolorMap = _helpTools.MapView as IGarrolorMapView;
            var garrolorView = garrolorMap.GetView(this.TargetTilePosition);

            // Points at the Income button right away when the farm tile is already selected;
            // otherwise a coroutine waits for selection first.
            if (garrolorView.IsSelected) {
                StartCoroutine(ShowArrowOnButton(SubtileButtonId.Income, "Tutorial_world_2_farm_7"));
            } else {
                StartCoroutine(WaitForTileSelectedAndShowArrowOnButton(SubtileButtonId.Income, string.Empty, string.Empty));
            }
		}
    }
}
