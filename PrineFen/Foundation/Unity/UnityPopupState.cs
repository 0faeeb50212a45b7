/*
 * Shows a popup whose controller arrives as push argument 0. The chosen command is kept until the
 * popup is popped, then the controller is detached and told the result.
 */
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    // A popup (message, confirmation or wait box): takes its controller as push argument 0.
    public class UnityPopupState : UnityAppState
    {
        private UnityPopupController _controller;
        /// <summary>
        /// A popup popped without Exit(command) reports Close.
        /// </summary>
        private PopupCommandId _result = PopupCommandId.Close;

        public IPopupController Controller { get { return _controller; } }

        public override StatePresentationModeId PresentationMode { get { return StatePresentationModeId.Popup; } }

        public override UnityAppStateFlags GetFlags()
        {
            // Returns only this flag, so more than one popup can be on the stack at once.
            return UnityAppStateFlags.EnableMultipleInstances;
        }

        public void Exit(PopupCommandId command)
        {
            // The command is stored before Exit, because OnPop reads it when the pop happens.
            _result = command;
            Exit();
        }

        protected override void OnPush(object[] args)
        {
            base.OnPush(args);
            // Push never passes null here, and an argument that is not a UnityPopupController
            // leaves the controller null.
            _controller = args.Length > 0 ? args[0] as UnityPopupController : null;
            if (_controller != null)
            {
                _controller.ParentState = this;
            }
        }

        protected override void OnPop()
        {
            base.OnPop();
            if (_controller != null)
            {
                // ParentState is cleared before OnClose runs, so the controller no longer points
                // to the popped state.
                _controller.ParentState = null;
                _controller.OnClose(_result);
            }
        }
    }
}
