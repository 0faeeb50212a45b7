/*
 * Tracks one popup's text and outcome. The popup state calls OnClose with the chosen command,
 * which stores it as Result, marks the handle completed and raises PopupClosed. Callers can wait
 * through WaitOp, whose WaitHandle is a WaitUntil on IsCompleted. Close and Dispose both end the
 * popup by exiting its parent state, and only the first call does so.
 */
using System;
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    internal class UnityPopupController : Disposable, IPopupController, IPopupWaitHandle
    {
        #region Data

        private string _text;
        private string _title;
        private PopupTypeId _type;
        private PopupMessageTypeId _messageType;

        private EventHandler<PopupEventArgs> _closeHandler;
        /// <summary>
        /// One args object is reused for every close, so handlers should not keep it.
        /// </summary>
        private PopupEventArgs _arg = new PopupEventArgs();

        #endregion

        internal UnityPopupState ParentState { get; set; }

        internal UnityPopupController(
            PopupTypeId type, 
            string text, string title, 
            PopupMessageTypeId messageType)
        {
            _text = text;
            _title = title;
            _type = type;
            _messageType = messageType;
        }

        internal void OnClose(PopupCommandId cmd)
        {
            Result = cmd;
            IsCompleted = true;
            if (_closeHandler != null)
            {
                _arg.Command = cmd;
                _closeHandler(this, _arg);
            }
        }

        #region IPopupController Members

        public event EventHandler<PopupEventArgs> PopupClosed
        {
            add { _closeHandler += value; }
            remove { _closeHandler -= value; }
        }

        public PopupMessageTypeId MessageType
        {
            get { return _messageType; }
        }

        public IPopupWaitHandle WaitOp
        {
            get 
            {
                if (WaitHandle == null)
                {
                    // Created on first access only; the getter returns this controller, whose
                    // WaitHandle a coroutine can yield on.
                    WaitHandle = new WaitUntil(() => { return IsCompleted; });
                }
                return this; 
            }
        }

        public PopupTypeId PopupType
        {
            get { return _type; }
        }

        public string Text
        {
            get { return _text; }
        }

        public string TitleText
        {
            get { return _title; }
        }

        public void Close()
        {
            if (ParentState != null)
            {
                // ParentState is cleared after exiting, so later calls to Close or Dispose do
                // nothing.
                ParentState.Exit();
                ParentState = null;
            }
        }

        #endregion

        #region IPopupWaitHandle Members

        public PopupCommandId Result { get; set; }
        public bool IsCompleted { get; set; }
        public object WaitHandle { get; set; }

        #endregion

        #region Disposable Members

        /// <summary>
        /// Disposing only exits the parent state; the disposing flag is not used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (ParentState != null)
            {
                ParentState.Exit();
                ParentState = null;
            }
        }

        #endregion
    }
}
