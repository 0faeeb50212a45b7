/*
 * Provides the base parameter type and the base popup state for info dialogs. The state takes its
 * parameters from the first push argument and presents itself as a popup.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using System;
using UnityEngine;

namespace Garrolor.Game
{
    public abstract class InfoDialogStateParams
    {
        protected InfoDialogStateParams()
        {
        }
    }

    public abstract class InfoDialogState<TParams> : GarrolorState where TParams : InfoDialogStateParams
    {
        protected InfoDialogState()
        {
        }

        protected TParams StateParams { get; private set; }

        protected override void OnPush(object[] args)
        {
            base.OnPush(args);

            // The first push argument must exist and be of type TParams; otherwise `as` gives null
            // and the state refuses to open by throwing.
            StateParams = (args[0] as TParams);
            if(StateParams == null)
            {
                throw new Exception(this.GetType() + ": incorrect args type (" + args[0].GetType().FullName + ")");
            }
        }

        /// <summary>
        /// Every info dialog opens as a popup.
        /// </summary>
        public override StatePresentationModeId PresentationMode
        {
            get { return StatePresentationModeId.Popup; }
        }
    }
}
