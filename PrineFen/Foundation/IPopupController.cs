using System;

namespace PrineFen.Foundation
{
    // Two framework versions name the popup kinds differently: Inform is Regular, Interactive is Confirmation.
    public enum PopupTypeId
    {
        Regular,
        Inform = Regular,
        Confirmation,
        Interactive = Confirmation,
        Wait,
    }

    public enum PopupMessageTypeId
    {
        None,
        Information,
        Warning,
        WarningMessage = Warning,
        Error,
        Fatal,
        Other,
        Confirmation,
        /// <summary>
        /// OK and Ok are one value; either spelling matches in a switch, but only one may be
        /// listed.
        /// </summary>
        OK,
        Ok = OK,
        YesNo,
        OnlyYesNoButtons = YesNo,
        OneWay,
    }

    public enum PopupCommandId
    {
        /// <summary>
        /// Ok is 0, so a new PopupEventArgs reports Ok until Command is set.
        /// </summary>
        Ok,
        OK = Ok,
        Cancel,
        // The game's boxes have an OK and a Cancel button; the callers of a Yes/No box read them as Yes and No.
        Yes = Ok,
        No = Cancel,
        /// <summary>
        /// Close is a value of its own, so a closed box does not read as Cancel or No.
        /// </summary>
        Close,
    }

    public class PopupEventArgs : EventArgs
    {
        public PopupCommandId Command { get; set; }
    }

    public interface IPopupWaitHandle : IAsyncWaitHandle
    {
        PopupCommandId Result { get; }
    }

    public interface IPopupController : IDisposable
    {
        event EventHandler<PopupEventArgs> PopupClosed;

        PopupMessageTypeId MessageType { get; }
        IPopupWaitHandle WaitOp { get; }
        PopupTypeId PopupType { get; }
        string Text { get; }
        string TitleText { get; }

        void Close();
    }
}
