/*
 * UI side of the settings dialog. OnStart builds the language dropdown from the state's known
 * localizations and hooks click/select triggers that restyle the open list. It then loads the
 * current sound, graphics, shadow and map-rotation values into the controls and localizes the
 * static labels. Value-changed handlers write back into SettingsState properties, which forward
 * them to the game settings service. A language pick goes through the state's CurrentCulture
 * setter, which only asks for confirmation, so the dropdown is snapped back to the active language
 * right after each selection. OnDestroy removes the listeners added in code.
 */
using System.Collections.Generic;
using System.Globalization;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class SettingsBehaviour : GarrolorBehaviour<SettingsState>
    {
        #region Editor Fields
        [SerializeField] private Slider _soundVolumeSlider;
        [SerializeField] private Slider _musicVolumeSlider;
        [SerializeField] private Slider _graphicsQualitySlider;
        [SerializeField] private Toggle _mapViewRotationToggle;
        [SerializeField] private Text _soundText;
        [SerializeField] private Text _musicText;
        [SerializeField] private Text _graphicsText;
        [SerializeField] private Text _gameSettingsText;
        [SerializeField] private Text _mapViewRotateText;
        [SerializeField] private Text _feedbackButtonText;
        [SerializeField] private GameObject _homeButton;
        [SerializeField] private Text _caption;
        [SerializeField] private ToggleTab _shadowsQualityToggleGroup;
        [SerializeField] private Text _lowShadowsText;
        [SerializeField] private Text _midShadowsText;
        [SerializeField] private Text _highShadowsText;
        [SerializeField] private GameObject _mainLanguagePanel;
        [SerializeField] private Text _languageText;
        [SerializeField] private Dropdown _languageDropdown;
        [SerializeField] private GameObject _languageDropdownArrow; 
        [SerializeField] private List<Sprite> _languageDropdownImages; 
        #endregion Editor Fields

        #region Event Handlers

        /// <summary>
        /// Reads the slider rather than an argument, so it can be wired without parameters; it does
        /// nothing when there is no parent state.
        /// </summary>
        public void OnSoundValueChanged()
        {
            var state = this.ParentState;
            if (state != null)
            {
                state.SoundVolume = this._soundVolumeSlider.value;
            }
        }

        public void OnMusicValueChanged()
        {
            var state = this.ParentState;
            if (state != null)
            {
                state.MusicVolume = this._musicVolumeSlider.value;
            }
        }

        public void OnGraphicsValueChanged()
        {
            var state = this.ParentState;
            if (state != null)
            {
                // The slider value is rounded to an integer level with Mathf.RoundToInt, e.g. 2.6
                // becomes 3 and 2.5 becomes 2, since halves round to even.
                state.GraphicsQuality = Mathf.RoundToInt(this._graphicsQualitySlider.value);
            }
        }

        public void OnMapViewRotationEnabledChanged()
        {
            var state = this.ParentState;
            if (state != null)
            {
                state.MapViewRotationEnabled = this._mapViewRotationToggle.isOn;
            }
        }

        /// <summary>
        /// Unlike the value handlers above, this and OnHomeButtonClicked do not check ParentState
        /// for null.
        /// </summary>
        public void OnOpenFeedbackWindowClick()
        {
            this.ParentState.OpenFeedbackWindow();
        }

        public void OnHomeButtonClicked()
        {
            this.ParentState.OpenMainMenu();
        }

        /// <summary>
        /// Only the home button is switched by this flag.
        /// </summary>
        public void EnableExtraButtons(bool isEnabled)
        {
            this._homeButton.SetActive(isEnabled);
        }

        public void EnableLanguagePanel(bool isEnabled)
        {
            this._mainLanguagePanel.SetActive(isEnabled);
        }

        /// <summary>
        /// Walks the known localizations in the same order InitLanguageDropdown used, so counter
        /// matches option indices. It records the index of the current culture and hands the
        /// culture at the selected index to the CurrentCulture setter, which opens a confirmation
        /// and does not yet switch. Example: options [en, de, fr], current en, user picks 2: fr
        /// goes to the setter, activeIndex is 0, and the dropdown goes back to en.
        /// </summary>
        public void OnLanguageDropdownValueChanges(Dropdown dropdown)
        {
            var counter = 0;
            var activeIndex = -1;
            foreach (CultureInfo item in ParentState.KnownLocalizations)
            {
                if (item.Name == ParentState.CurrentCulture.Name)
                {
                    activeIndex = counter;
                }
                if (counter == _languageDropdown.value)
                {
                    ParentState.CurrentCulture = item;
                }
                counter++;
            }
            if (activeIndex > -1)
            {
                // Listeners are removed before resetting the value so the reset does not re-enter
                // this handler; Unity's RemoveAllListeners leaves inspector-assigned listeners in
                // place, and the code listener is added back afterwards.
                _languageDropdown.onValueChanged.RemoveAllListeners();
                _languageDropdown.value = activeIndex;
                _languageDropdown.onValueChanged.AddListener(delegate { OnLanguageDropdownValueChanges(_languageDropdown); });
            }
        }

        #endregion

        #region Unity lifecycle

        /// <summary>
        /// InitLanguageDropdown runs before ConfigureLanguageDropdown so its initial value
        /// assignment happens before the value-changed listener exists and does not open a
        /// confirmation.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            var parentState = this.ParentState;
            if (parentState != null)
            {
                InitLanguageDropdown();
                ConfigureLanguageDropdown();
                InitSound(parentState);
                InitGraphics(parentState);
                InitMapRotation(parentState);
                LocalizeStaticText();
            }
        }

        /// <summary>
        /// Also clears the callbacks of all EventTrigger entries; the dropdown must carry an
        /// EventTrigger here and in ConfigureLanguageDropdown.
        /// </summary>
        private void OnDestroy()
        {
            _mapViewRotationToggle.onValueChanged.RemoveAllListeners();
            _languageDropdown.onValueChanged.RemoveAllListeners();
            foreach (var item in _languageDropdown.GetComponent<EventTrigger>().triggers)
            {
                item.callback.RemoveAllListeners();
            }
        }

        #endregion

        #region Implementations

        private void LocalizeStaticText()
        {
            _soundText.text = "settings.sound_volume".Localized();
            _musicText.text = "settings.music_volume".Localized();
            _graphicsText.text = "settings.graphics_quality".Localized();
            _gameSettingsText.text = "settings.game_controls".Localized();
            _mapViewRotateText.text = "settings.map_rotate".Localized();
            _feedbackButtonText.text = "feedback.feedback_label_button".Localized();
            _caption.text = "buttons.settings".Localized().ToUpper();
            _lowShadowsText.text = "settings.low".Localized();
            _midShadowsText.text = "settings.mid".Localized();
            _highShadowsText.text = "settings.high".Localized();
            _languageText.text = "settings.language".Localized().ToUpper();
        }

        private void InitSound(SettingsState parentState)
        {
            this._musicVolumeSlider.value = parentState.MusicVolume;
            this._soundVolumeSlider.value = parentState.SoundVolume;
        }

        private void InitGraphics(SettingsState parentState)
        {
            this._graphicsQualitySlider.value = parentState.GraphicsQuality;
            // The ShadowsQualityId value is used as the toggle index and the click handler casts
            // the index back, so the toggle order must match the enum values.
            _shadowsQualityToggleGroup.SetToggleIndex((int)parentState.ShadowsQuality);
            _shadowsQualityToggleGroup.SubscribeOnToggleClick(OnShadowsQualityToggleClicked);
        }

        private void InitMapRotation(SettingsState parentState)
        {
            this._mapViewRotationToggle.isOn = parentState.MapViewRotationEnabled;
            // The toggle is set before the listener is added, so loading the stored value does not
            // fire it; the listener ignores the new value.
            _mapViewRotationToggle.onValueChanged.AddListener(flag => { OnButtonClick(); });
        }

        /// <summary>
        /// Acts only when isCorrect is true, casting the toggle index straight to ShadowsQualityId.
        /// </summary>
        private void OnShadowsQualityToggleClicked(bool isCorrect, int index)
        {
            if (isCorrect && ParentState != null)
            {
                ParentState.ShadowsQuality = (ShadowsQualityId)index;
            }
        }

        /// <summary>
        /// Adds the value-changed listener and two EventTrigger entries on the dropdown.
        /// PointerClick finds the first active toggle in the dropdown's ToggleGroup and does
        /// nothing if there is none. Otherwise it turns the arrow to -270 degrees, gives each
        /// active sibling under that toggle's parent the next sprite from _languageDropdownImages,
        /// and then hides the active toggle itself. Select turns the arrow to -90 degrees.
        /// </summary>
        private void ConfigureLanguageDropdown()
        {
            _languageDropdown.onValueChanged.AddListener(delegate
            {
                OnLanguageDropdownValueChanges(_languageDropdown);
            });
            var eventTrigger = _languageDropdown.GetComponent<EventTrigger>();

            EventTrigger.Entry pointerClickEvent = new EventTrigger.Entry();
            pointerClickEvent.eventID = EventTriggerType.PointerClick;
            eventTrigger.triggers.Add(pointerClickEvent);
            pointerClickEvent.callback.AddListener((eventData) =>
            {
                var toggleGroup = _languageDropdown.GetComponent<ToggleGroup>();
                var activeToggle = GetFirstActiveToggle(toggleGroup);
                if (activeToggle == null) return;
                var toggleTransformPanel = activeToggle.transform.parent;
                var activeIndex = 0;
                _languageDropdownArrow.transform.localEulerAngles = new Vector3(0, 0, -270);
                foreach (Transform child in toggleTransformPanel)
                {
                    if (child.gameObject.activeInHierarchy)
                    {
                        // Every active row needs a SettingsLanguageDropdownImagePrefab component,
                        // and the sprite list needs at least as many entries as there are active
                        // rows, including the active toggle, which is counted before it is hidden.
                        child.GetComponent<SettingsLanguageDropdownImagePrefab>().ItemImage.sprite =
                            _languageDropdownImages[activeIndex];
                        activeIndex++;
                    }
                }
                activeToggle.gameObject.SetActive(false);
            });
            pointerClickEvent = new EventTrigger.Entry();
            pointerClickEvent.eventID = EventTriggerType.Select;
            eventTrigger.triggers.Add(pointerClickEvent);
            pointerClickEvent.callback.AddListener((eventData) =>
            {
                _languageDropdownArrow.transform.localEulerAngles = new Vector3(0, 0, -90);
            });
        }

        /// <summary>
        /// Returns the first toggle ActiveToggles yields, or null when none is on.
        /// </summary>
        private static Toggle GetFirstActiveToggle(ToggleGroup toggleGroup)
        {
            var toggles = toggleGroup.ActiveToggles();
            foreach (var toggle in toggles)
            {
                return toggle;
            }
            return null;
        }

        /// <summary>
        /// Does nothing when there are no known localizations. Each option's text is the culture's
        /// native name cut at the first space, e.g. "English (United States)" becomes "English",
        /// and its image comes from the sprite list by the same index, so the list needs one sprite
        /// per localization. Options are replaced only when the current culture is among them;
        /// otherwise the dropdown keeps its existing options.
        /// </summary>
        private void InitLanguageDropdown()
        {
            if (ParentState.KnownLocalizations.Count == 0) return;
            var dropdownData = new List<Dropdown.OptionData>();
            var activeIndex = -1;
            var counter = 0;
            foreach (CultureInfo item in ParentState.KnownLocalizations)
            {
                if (item.Name == ParentState.CurrentCulture.Name)
                {
                    activeIndex = counter;
                }
                var spaceIndex = item.NativeName.IndexOf(" ");
                Dropdown.OptionData newData = new Dropdown.OptionData(spaceIndex >= 0 ? item.NativeName.Remove(spaceIndex) : item.NativeName);
                newData.image = _languageDropdownImages[counter];
                dropdownData.Add(newData);
                counter++;
            }
            if (activeIndex > -1)
            {
                _languageDropdown.ClearOptions();
                _languageDropdown.AddOptions(dropdownData);
                _languageDropdown.value = activeIndex;
            }
        }

        #endregion
    }
}
