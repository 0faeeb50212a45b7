/*
 * A dialog state with a caption, a message and a set of buttons whose actions lead back to the
 * server or the menu. OnPush takes the PushParams. OnLevelLoaded passes the buttons and texts to
 * the view and subscribes to its click event. OnPop unsubscribes and clears every reference. A
 * click does one of four things: it exits the dialog, opens the main menu without a login,
 * restarts at the main menu with a fresh login to the same server, or asks the server to reset the
 * game and restarts the same way once that succeeds.
 */
using System;
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public class DisconnectDialogState : GarrolorState
    {
        #region inner types

        /// <summary>
        /// Everything the view shows: which buttons, the dialog caption, and the caption and text
        /// of the message.
        /// </summary>
        public class PushParams
        {
            public readonly DisconnectDialogButtonId Buttons;
            public readonly string Caption;
            public readonly string MessageCaption;
            public readonly string Description;

            public PushParams(DisconnectDialogButtonId buttons, string caption, string messageCaption, string description)
            {
                Buttons = buttons;
                Caption = caption;
                MessageCaption = messageCaption;
                Description = description;
            }
        }

        #endregion inner types

        #region variables

        private IServerApi _serverApi;
        private DisconnectDialogBehaviour _stateBehaviour;
        private PushParams _pushParams;

        #endregion variables

        #region state interface

        public override StatePresentationModeId PresentationMode
        {
            get { return StatePresentationModeId.Dialog; }
        }

        #endregion state interface

        #region GarrolorState methods

        protected override void OnInitDependencies()
        {
            base.OnInitDependencies();
            _serverApi = this.ResolveDependency<IServerApi>();
        }

        protected override void OnPush(params object[] args)
        {
            base.OnPush(args);

            // Arguments may come in any order; the last PushParams wins, and none at all makes the
            // push throw.
            foreach (var arg in args)
            {
                if (arg is PushParams)
                {
                    _pushParams = arg as PushParams;
                }
            }

            if (_pushParams == null)
            {
                throw new Exception("DisconnectDialogState.PushParams is expected as state argument");
            }
        }

        protected override void OnPop()
        {
            base.OnPop();

            if (_stateBehaviour != null)
            {
                _stateBehaviour.DialogButtonClicked -= OnDialogButtonClicked;
            }

            _stateBehaviour = null;
            _pushParams = null;
            _serverApi = null;
        }

        protected override void OnLevelLoaded()
        {
            base.OnLevelLoaded();

            // Reads _pushParams, so OnPush must have run before the level loads.
            _stateBehaviour = ContentManager.GetComponent<DisconnectDialogBehaviour>();
            _stateBehaviour.SetButtons(_pushParams.Buttons);
            _stateBehaviour.SetCaption(_pushParams.Caption);
            _stateBehaviour.SetMessageCaption(_pushParams.MessageCaption);
            _stateBehaviour.SetMessageDescription(_pushParams.Description);
            _stateBehaviour.DialogButtonClicked += OnDialogButtonClicked;
        }

        #endregion GarrolorState methods

        #region events handlers

        private void OnDialogButtonClicked(object sender, DataEventArgs<DisconnectDialogButtonId> e)
        {
            // A button value with no case here is ignored.
            switch (e.Value)
            {
                case DisconnectDialogButtonId.Ok:
                    {
                        Exit();
                        break;
                    }

                case DisconnectDialogButtonId.Menu:
                    {
                        // Pushes the main menu onto the current stack without asking for a login.
                        StateManager.PushState<MainMenuState>(new MainMenuState.PushParams
                            {
                                IsLoginRequired = false
                            });
                        break;
                    }

                case DisconnectDialogButtonId.Reset:
                    {
                        StartCoroutine(ResetGameRequest());
                        break;
                    }

                case DisconnectDialogButtonId.Reload:
                    {
                        Reload();
                        break;
                    }
            }
        }

        #endregion events handlers

        #region methods

        /// <summary>
        /// Empties the state stack and starts again at the main menu, which logs in again to the
        /// server in use now.
        /// </summary>
        private void Reload()
        {
            StateManager.PopAll();
            StateManager.PushState<MainMenuState>(new MainMenuState.PushParams
                {
                    IsLoginRequired = true,
                    ServerId = _serverApi.ServerId
                });
        }

        /// <summary>
        /// Holds a wait box over the reset request. A success restarts the session through Reload;
        /// a failure shows the server's status text as an error and leaves the dialog open.
        /// </summary>
        private IEnumerator ResetGameRequest()
        {
            IPopupController waitBox = AppTools.WaitBox();
            IServerRequest resetGameRequest = _serverApi.ResetGame();

            yield return resetGameRequest.WaitHandle;
            waitBox.Close();

            if (resetGameRequest.IsCompletedSuccessfully)
            {
                Reload();
            }
            else
            {
                AppTools.MessageBox(resetGameRequest.StatusText, type: PopupMessageTypeId.Error);
            }
        }

        #endregion methods
    }
}
