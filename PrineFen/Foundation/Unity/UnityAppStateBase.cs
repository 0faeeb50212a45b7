/*
 * UnityAppStateBase holds what a state manager needs for each stack entry: its index, whether it
 * is active, and whether it was ever activated. The manager drives it through the internal calls:
 * Push, content loading, Activate and Deactivate, animations, then Pop. These calls wrap the
 * protected hooks that subclasses override. The input manager is a child object created on first
 * use, and activation switches it on and off.
 */
using System;
using System.Collections;
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    // Base of the states and substates that a UnityAppStateManagerBase keeps on its stack.
    public abstract class UnityAppStateBase : UnityMonoBehaviour, IAppState, INamedContext
    {
        #region Data

        private UnityAppStateManagerBase _stateManager;
        private UnityAppStateInputManager _inputManager;
        private int _stackIndex;
        private bool _isActive;
        /// <summary>
        /// Records whether the state was ever activated, so OnActivate receives firstActivate =
        /// true exactly once.
        /// </summary>
        private bool _activated;

        #endregion

        // Raised whenever a state is activated; the sender is the state.
        public static event EventHandler ActivateEvent;

        internal void Initialize(UnityAppStateManagerBase stateManager, int stackIndex)
        {
            _stateManager = stateManager;
            _stackIndex = stackIndex;
        }

        #region Properties

        public virtual string Name { get { return GetType().Name; } }

        /// <summary>
        /// Overlapped unless a subclass overrides it; UnityPopupState returns Popup.
        /// </summary>
        public virtual StatePresentationModeId PresentationMode { get { return StatePresentationModeId.Overlapped; } }

        public IAppStateManager StateManager { get { return _stateManager; } }

        public bool IsActive { get { return _isActive; } }

        internal int StackIndex { get { return _stackIndex; } }

        internal abstract UnityAppStateContentManager ContentManagerInternal { get; }

        public IUnityAppStateContentManager ContentManager { get { return ContentManagerInternal; } }

        /// <summary>
        /// Reads Camera.main again on every access.
        /// </summary>
        protected Camera MainCamera { get { return Camera.main; } }

        protected IUnityAppStateInputManager InputManager
        {
            get
            {
                if (_inputManager == null)
                {
                    // Created on first read. Activate and Deactivate change its Enabled only once
                    // it exists.
                    _inputManager = gameObject.CreateChild("InputManager").AddComponent<UnityAppStateInputManager>();
                    _inputManager.Initialize(AppTools.InputManager, this);
                }
                return _inputManager;
            }
        }

        #endregion

        #region Methods

        // Leaves the state: pops it (and what is above it, as a wait box it closes next), unless the pops asked for do.
        public void Exit()
        {
            if (_stateManager != null)
            {
                // Nothing happens if the state was never initialized by a manager.
                _stateManager.PopStateAndAbove(this);
            }
        }

        public virtual UnityAppStateFlags GetFlags()
        {
            return UnityAppStateFlags.Default;
        }

        #endregion

        #region Hooks

        protected virtual void OnInitDependencies()
        {
        }

        protected virtual void OnPush(object[] args)
        {
        }

        protected virtual void OnPop()
        {
        }

        protected virtual void OnActivate(bool firstActivate)
        {
        }

        protected virtual void OnDeactivate()
        {
        }

        protected virtual IEnumerator PlayPushAnimation(PdaStackOperationId op)
        {
            return null;
        }

        protected virtual IEnumerator PlayPopAnimation(PdaStackOperationId op)
        {
            return null;
        }

        #endregion

        #region Called by the state manager

        internal void Push(object[] args)
        {
            // Dependencies are set up before OnPush, so OnPush can already resolve them.
            OnInitDependencies();
            // A null args becomes an empty array, so OnPush overrides can read args.Length without
            // a null check.
            OnPush(args ?? new object[0]);
        }

        internal virtual void Pop()
        {
            // Deactivate runs before OnPop. A state popped while active therefore gets
            // OnDeactivate first, then OnPop.
            Deactivate();
            OnPop();
        }

        internal void Activate()
        {
            // Calling Activate on an active state does nothing, and none of the hooks or the event
            // run again.
            if (!_isActive)
            {
                _isActive = true;
                if (_inputManager != null)
                {
                    _inputManager.Enabled = true;
                }
                // Activate, Deactivate, Activate calls OnActivate(true) and then
                // OnActivate(false).
                OnActivate(!_activated);
                _activated = true;
                // Substates activate after the state's own OnActivate, and the static event is
                // raised last.
                ActivateSubstates();
                if (ActivateEvent != null)
                {
                    ActivateEvent(this, EventArgs.Empty);
                }
            }
        }

        internal void Deactivate()
        {
            if (_isActive)
            {
                _isActive = false;
                if (_inputManager != null)
                {
                    _inputManager.Enabled = false;
                }
                OnDeactivate();
            }
        }

        internal virtual void SetEnabled(bool enabled)
        {
            // Shows or hides every current content object. UnityAppSubstate overrides this with
            // nothing.
            ContentManagerInternal.Enabled = enabled;
        }

        internal virtual IEnumerator LoadContentInternal()
        {
            // The base state has no content to load and returns a null enumerator.
            return null;
        }

        internal IEnumerator PlayPushAnimationInternal(PdaStackOperationId op)
        {
            return PlayPushAnimation(op);
        }

        internal IEnumerator PlayPopAnimationInternal(PdaStackOperationId op)
        {
            return PlayPopAnimation(op);
        }

        internal virtual void DeactivateSubstates()
        {
        }

        internal virtual void ActivateSubstates()
        {
        }

        internal virtual IEnumerator PopAllSubstates()
        {
            return null;
        }

        #endregion
    }
}
