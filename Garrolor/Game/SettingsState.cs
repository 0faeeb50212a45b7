/*
 * Dialog state behind the settings screen. OnInitDependencies resolves the settings and command
 * services, OnPush keeps a PushParams passed as the only argument, and OnLevelLoaded configures
 * the behaviour: home button, language panel when a profile exists, and HUD hiding. Property
 * setters forward to IGameSettings only while the state is active. Changing CurrentCulture asks
 * for confirmation and, on Yes, applies and saves the culture, then restarts at the main menu on
 * the next frame. On deactivation it pushes any return state from PushParams, and on pop it
 * restores the HUD and drops its service references.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using Object = System.Object;

namespace Garrolor.Game
{
    public class SettingsState : GarrolorState
    {
        #region Embedded Types
        /// <summary>
        /// The two constructors fill separate fields: one sets the return state type and its
        /// arguments, the other the HUD and the extra-buttons flag. Fields not set stay null or
        /// false.
        /// </summary>
        public class PushParams
        {
            public readonly Type SetStateBackType;
            public readonly object[] SetStateBackParams;
            public readonly IGameUi_Hud Hud;
            public readonly bool HasExtraButtons;
            public PushParams(Type setStateBackType, params object[] setStateBackParams)
            {
                SetStateBackType = setStateBackType;
                SetStateBackParams = setStateBackParams;
            }
            public PushParams(IGameUi_Hud hud, bool hasExtraButtons)
            {
                Hud = hud;
                HasExtraButtons = hasExtraButtons;
            }
        }
        #endregion

        #region Instance variables
        private IGameSettings _settingsManager;
        private IGameCommands _gameCommands;
        private PushParams _pushParams;
        /// <summary>
        /// Culture picked in the dropdown, held until the confirmation popup closes.
        /// </summary>
        private CultureInfo _selectedCulture;
        #endregion

        #region Properties
        public float MusicVolume
        {
            get { return this._settingsManager.MusicVolume; }
            // Writes are dropped while the state is inactive, so control events fired then leave
            // the stored settings unchanged.
            set
            {
                if (this.IsActive)
                {
                    this._settingsManager.MusicVolume = value;
                }
            }
        }

        public float SoundVolume
        {
            get { return this._settingsManager.SoundVolume; }
            set
            {
                if (this.IsActive)
                {
                    this._settingsManager.SoundVolume = value;
                }
            }
        }

        public int GraphicsQuality
        {
            get { return this._settingsManager.GraphicsQualityLevel; }
            set
            {
                if (this.IsActive)
                {
                    this._settingsManager.GraphicsQualityLevel = value;
                }
            }
        }

        public bool MapViewRotationEnabled
        {
            get { return this._settingsManager.MapViewRotationEnabled; }
            set
            {
                if (this.IsActive)
                {
                    this._settingsManager.MapViewRotationEnabled = value;
                }
            }
        }

        public ShadowsQualityId ShadowsQuality
        {
            get { return this._settingsManager.ShadowsQuality; }
            set
            {
                if (this.IsActive)
                {
                    this._settingsManager.ShadowsQuality = value;
                }
            }
        }
        /// <summary>
        /// The setter acts only for a known localization whose Name differs from the current one.
        /// It does not switch the culture; it opens a yes/no confirmation and remembers the choice,
        /// so the getter keeps returning the old culture until Yes is chosen.
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get { return this._settingsManager.CurrentLocalization; }
            set
            {
                if (this._settingsManager.KnownLocalizations.Contains(value) &&
                    this._settingsManager.CurrentLocalization.Name != value.Name)
                {
                    
                    var popup = this.AppTools.ConfirmationBox("reset_language.text".Localized(),
                        "reset_language.title".Localized(),
                        PopupMessageTypeId.OnlyYesNoButtons);
                    popup.PopupClosed += this.OnChangeLanguageConfirmed;
                    this._selectedCulture = value;
                }
            }
        }
        public ICollection<CultureInfo> KnownLocalizations
        {
            get { return this._settingsManager.KnownLocalizations; }
        }
        #endregion

        #region Public Interface
        public void OpenFeedbackWindow()
        {
            this.StateManager.PushState<SendFeedbackState>();
        }

        public void OpenMainMenu()
        {
            // Replaces the state stack with the main menu, with login not required.
            this.StateManager.SetState<MainMenuState>(new MainMenuState.PushParams { IsLoginRequired = false });
        }

        public override StatePresentationModeId PresentationMode
        {
            get { return StatePresentationModeId.Dialog; }
        }
        #endregion Public Interface

        #region Implementation

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();
            this._settingsManager = ResolveDependency<IGameSettings>();
            this._gameCommands = ResolveDependency<IGameCommands>();
        }

        /// <summary>
        /// PushParams is taken only when it is the sole argument; otherwise the field is left as it
        /// was.
        /// </summary>
        protected override void OnPush(object[] args)
        {
            base.OnPush(args);
            if (args.Length == 1 && args[0] is PushParams)
            {
                this._pushParams = args[0] as PushParams;
            }
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();
            var behaviour = this.ContentManager.GetComponent<SettingsBehaviour>();
            behaviour.EnableExtraButtons(_pushParams != null && _pushParams.HasExtraButtons);
            // The language panel is shown only with a profile, which OnChangeLanguageConfirmed
            // uses to save the new culture.
            behaviour.EnableLanguagePanel(_gameCommands.Profile != null);
            if (_pushParams != null && _pushParams.Hud != null)
                _pushParams.Hud.SetHudVisible(false);
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            // Pushes the return state given to the first PushParams constructor, together with its
            // arguments, whenever this state is deactivated.
            if (this._pushParams != null && this._pushParams.SetStateBackType != null)
            {
                this.StateManager.PushState(this._pushParams.SetStateBackType, this._pushParams.SetStateBackParams);
            }
        }

        protected override void OnPop()
        {
            base.OnPop();
            if (_pushParams != null && _pushParams.Hud != null)
                _pushParams.Hud.SetHudVisible(true);
            // After these are cleared, the properties above must not be used.
            this._settingsManager = null;
            this._gameCommands = null;
        }

        /// <summary>
        /// Yes applies the culture, saves the player info with the culture name, and restarts. No
        /// only logs. Any other command does nothing and leaves _selectedCulture as it was.
        /// </summary>
        private void OnChangeLanguageConfirmed(object sender, PopupEventArgs args)
        {
            if (args.Command == PopupCommandId.Yes)
            {
                _settingsManager.CurrentLocalization = _selectedCulture;
                _gameCommands.Profile.SaveUserInfo(GameInfo.Instance.Player, _settingsManager.CurrentLocalization.Name );
                StartCoroutine(RestartGame());
            }
            else if (args.Command == PopupCommandId.No)
            {
                Debug.Log("Decline culture changes");
            }
        }

        private IEnumerator RestartGame()
        {
            // Waiting one frame lets the popup's close handling return before the whole state
            // stack is popped and the main menu is pushed.
            yield return null;
            StateManager.PopAll();
            StateManager.PushState<MainMenuState>();
        }

        #endregion
    }
}
