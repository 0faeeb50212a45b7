/*
 * Shows the progress panel for the realm upgrade that the parent screen's building is running.
 * RealmUpgradesBehaviour calls UpdateView on each of its own frames. UpdateView fills the static
 * labels through FillData and then calls Update directly. That direct call lets the panel switch
 * itself back on, because Unity does not send Update to an inactive object. Update decides
 * visibility from the parent's CurrentTask and refreshes the slider, the remaining time and the
 * button states.
 */
namespace Garrolor.Game
{
    using System;
    using PrineFen.Foundation;
    using PrineFen.Foundation.Unity;
    using UnityEngine;
    using UnityEngine.UI;
    public class RealmUpgradeProgressBehaviour : MonoBehaviour
    {
        // ------------------------------------------------------------------------------------------------
        #region Fields
        [SerializeField] private RealmUpgradesBehaviour _parent;
        [SerializeField] private Text _nameText;
        [SerializeField] private Text _levelText;
        [SerializeField] private Slider _progresSlider;
        [SerializeField] private Text _progresText;
        [SerializeField] private Button _bustButton;
        [SerializeField] private Text _bustPriceText;
        [SerializeField] private Button _cancelButton;
        #endregion
        // ------------------------------------------------------------------------------------------------
        public void UpdateView()
        {
            FillData();
            Update();
        }
        private void OnEnable()
        {
            UpdateView();
        }
        private void Update()
        {
            // The panel is visible only while a task exists that is neither finished nor disposed;
            // any other case hides it.
            RealmUpgrade currentTask = _parent.CurrentTask;
            if (currentTask != null
                && !currentTask.IsFinished
                && !currentTask.IsDisposed)
            {
                var building = _parent.Building;
                var tile = building != null ? building.Tile : null;
                _progresSlider.value = currentTask.Progress;
                int time = currentTask.TimeToNextEvent;
                // A task that is not yet initialized has no running timer, so the full upgrade
                // time for its type, target level and building type is read from the rules
                // instead.
                if (!currentTask.IsInitialized)
                {
                    time = _parent.GameInfo.Rules.GetRealmUpgradeCosts(currentTask.Type, currentTask.TargetLevel, building.Type).UpgradeTime;
                }
                // Boost and cancel stay clickable only when the building exists and neither it nor
                // its tile is suspended. The null check on building comes first, so tile is read
                // only when a building is present.
                bool isCanChange = building != null && !building.IsSuspended && !tile.IsSuspended;
                // time is in seconds; for example 3725 becomes a span of one hour, two minutes and
                // five seconds before it is localized.
                _progresText.text = MessageHelpers.GetLocalizedTimeSpan(TimeSpan.FromSeconds(time));
                _bustButton.interactable = isCanChange;
                _cancelButton.interactable = isCanChange;
                if (!gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                }
            }
            else
            {
                if (gameObject.activeSelf)
                {
                    gameObject.SetActive(false);
                    currentTask = null;
                }
            }
        }
        private void FillData()
        {
            RealmUpgrade currentTask = _parent.CurrentTask;
            if (currentTask != null)
            {
                var price = _parent.GameInfo.Rules.GetRealmUpgradeBoostPrice(currentTask.Type, currentTask.Building.Type, currentTask.TargetLevel);
                _nameText.text = MessageHelpers.GetLocalizedRealmUpgradeName(currentTask.Type);
                _levelText.text = currentTask.TargetLevel.ToString();
                // Only the booster part of the boost price is shown.
                _bustPriceText.text = price.Boosters.ToString();
            }
            else
            {
                // With no task the labels are blanked, so they don't keep showing an earlier
                // upgrade.
                _nameText.text = string.Empty;
                _levelText.text = string.Empty;
                _bustPriceText.text = string.Empty;
            }
           
           
        }
    }
}
