/*
 * Keeps a stack of Unity app states and changes it only through a queue of push, set, pop and
 * pop-all requests. The public switching methods call AddStackOperation, which merges each request
 * with the last pending one. When the queue was empty and the component is active, it also starts
 * ProcessStackOperations. That coroutine waits for the end of the frame, deactivates the current
 * top state, then drains the queue, creating, loading, animating and releasing states and raising
 * StatePushed and StatePopped. Once the queue is drained it sets which states are enabled and
 * activates the new top; OnEnable resumes a queue left pending while inactive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    internal abstract class UnityAppStateManagerBase : UnityMonoBehaviour, IAppStateManager, IPdaStateSwitcher, INamedContext
    {
        #region Data

        /// <summary>
        /// One queued request; StateType and StateArgs are set only for Push and Set, and are left
        /// empty for Pop and PopAll.
        /// </summary>
        private struct PdaStackOperation
        {
            public PdaStackOperationId Operation;
            public Type StateType;
            public object[] StateArgs;
        }

        private IConsole _console;

        /// <summary>
        /// States from bottom to top; the last entry is the top, active state.
        /// </summary>
        private List<UnityAppStateBase> _states = new List<UnityAppStateBase>(4);
        /// <summary>
        /// Pending requests in FIFO order; index 0 runs next. Processing removes each entry before
        /// running it, so the request in progress is no longer here and later requests cannot merge
        /// with it.
        /// </summary>
        private List<PdaStackOperation> _stackOperations = new List<PdaStackOperation>(4);

        private EventHandler<StateManagerEventArgs> _statePushed;
        private EventHandler<StateManagerEventArgs> _statePopped;

        #endregion

        /// <summary>
        /// Must build the state for the given type; stackIndex is its 1-based place, either Count +
        /// 1 or, for a Set, the index of the state it replaces.
        /// </summary>
        protected abstract UnityAppStateBase CreateState(Type stateType, int stackIndex);
        /// <summary>
        /// Called after a state has been popped; the default destroys the state's GameObject, and
        /// overrides may release it another way.
        /// </summary>
        protected virtual void ReleaseState(UnityAppStateBase state)
        {
            Destroy(state.gameObject);
        }

        #region Unity Messages

        private void Awake()
        {
            // Cached here so the logging in PushState, PopState and the PopAll branch has a
            // console.
            _console = AppTools.Console;
        }

        private void OnEnable()
        {
            // Requests added while inactive did not start processing, because AddStackOperation
            // and ProcessStackOperations check IsActive, so processing starts now; with nothing
            // pending, the top state is simply reactivated.
            if (_stackOperations.Count > 0)
            {
                StartCoroutine(ProcessStackOperations());
            }
            else if (_states.Count > 0)
            {
                _states[_states.Count - 1].Activate();
            }
        }

        private void OnDisable()
        {
            if (_states.Count > 0)
            {
                DeactivateTopState();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// True only while this component is enabled and its GameObject is active in the hierarchy.
        /// </summary>
        internal bool IsActive { get { return isActiveAndEnabled; } }

        #endregion

        #region Methods

        // Pops the state and those above it, unless the pops already asked for do (a state leaves right after closing
        // its wait box, or just before); while other operations are pending, pops it only when it is on top, before
        // them (a wait box closed just after its message box was asked for).
        internal void PopStateAndAbove(UnityAppStateBase state)
        {
            // n tracks the stack size left after the leading pending Pops; with states [A, B, C]
            // and one pending Pop, n becomes 2.
            int n = _states.Count;
            foreach (PdaStackOperation op in _stackOperations)
            {
                if (op.Operation != PdaStackOperationId.Pop)
                {
                    // Only when no Pop precedes the first other request and the state is still on
                    // top is a Pop inserted at the front, bypassing the merging in
                    // AddStackOperation; otherwise, with a non-Pop pending, nothing is queued.
                    if (n == _states.Count && ReferenceEquals(GetTopState(), state))
                    {
                        _stackOperations.Insert(0, new PdaStackOperation() { Operation = PdaStackOperationId.Pop });
                    }
                    return;
                }
                n--;
            }
            // Queues one Pop per state from the given one up to index n - 1: with [A, B, C], one
            // pending Pop and state B, i is 1 and n is 2, so one more Pop is queued and B and C
            // both leave. A state not on the stack (index -1) or already covered by pending Pops
            // (i >= n) adds nothing.
            for (int i = _states.IndexOf(state); i >= 0 && i < n; n--)
            {
                PopState();
            }
        }

        internal UnityAppStateBase GetTopState()
        {
            // Returns null on an empty stack, which ActiveState passes on.
            int n = _states.Count;
            if (n > 0)
            {
                return _states[n - 1];
            }

            return null;
        }

        internal IEnumerator PopAllEx()
        {
            // Discards every pending request, then queues PopAll directly without
            // AddStackOperation, so no coroutine is started here: the caller must run the returned
            // enumerator, which is null when the stack is already empty.
            _stackOperations.Clear();

            if (_states.Count > 0)
            {
                _stackOperations.Add(new PdaStackOperation() { Operation = PdaStackOperationId.PopAll });
                return ProcessStackOperations();
            }

            return null;
        }

        internal void DeactivateTopState()
        {
            if (_states.Count > 0)
            {
                _states[_states.Count - 1].Deactivate();
            }
        }

        internal void ActivateTopState()
        {
            // Skipped while requests are pending, because ProcessStackOperations activates the new
            // top once it has drained the queue.
            if (_stackOperations.Count == 0 && _states.Count > 0)
            {
                _states[_states.Count - 1].Activate();
            }
        }

        #endregion

        #region IAppStateManager Members

        public event EventHandler<StateManagerEventArgs> StatePushed
        {
            add { _statePushed += value; }
            remove { _statePushed -= value; }
        }

        public event EventHandler<StateManagerEventArgs> StatePopped
        {
            add { _statePopped += value; }
            remove { _statePopped -= value; }
        }

        public IAppState ActiveState { get { return GetTopState(); } }

        #endregion

        #region IPdaStateSwitcher Members

        public void PushState<T>(params object[] args) where T : class, IPdaState
        {
            // Like the other switching methods, this only queues; the stack changes later in
            // ProcessStackOperations, at the end of the frame.
            AddStackOperation(new PdaStackOperation() { Operation = PdaStackOperationId.Push, StateType = typeof(T), StateArgs = args });
        }

        public void PushState(Type stateType, params object[] args)
        {
            AddStackOperation(new PdaStackOperation() { Operation = PdaStackOperationId.Push, StateType = stateType, StateArgs = args });
        }

        public void SetState<T>(params object[] args) where T : class, IPdaState
        {
            AddStackOperation(new PdaStackOperation() { Operation = PdaStackOperationId.Set, StateType = typeof(T), StateArgs = args });
        }

        public void SetState(Type stateType, params object[] args)
        {
            AddStackOperation(new PdaStackOperation() { Operation = PdaStackOperationId.Set, StateType = stateType, StateArgs = args });
        }

        public void PopState()
        {
            AddStackOperation(new PdaStackOperation() { Operation = PdaStackOperationId.Pop });
        }

        public void PopAll()
        {
            AddStackOperation(new PdaStackOperation() { Operation = PdaStackOperationId.PopAll });
        }

        #endregion
        #region INamedContext Members

        public virtual string Name { get { return "StateManager"; } }

        #endregion

        #region Private Methods

        private void AddStackOperation(PdaStackOperation op)
        {
            // A Push or Set for a type whose existing instance forbids multiples is dropped here
            // unless a PopAll is pending; the check repeats when the request runs.
            if (CanAddOperation(op))
            {
                if (_stackOperations.Count > 0)
                {
                    int i = _stackOperations.Count - 1;
                    PdaStackOperation last = _stackOperations[i];
                    // A Push right after a pending Pop turns that Pop into a single Set of the new
                    // type; after any other request it is appended.
                    if (op.Operation == PdaStackOperationId.Push)
                    {
                        if (last.Operation == PdaStackOperationId.Pop)
                        {
                            op.Operation = PdaStackOperationId.Set;
                            _stackOperations[i] = op;
                        }
                        else
                        {
                            _stackOperations.Add(op);
                        }
                    }
                    else if (op.Operation == PdaStackOperationId.Set)
                    {
                        // A Set after a Push keeps the Push but takes the new type and arguments,
                        // after a Set replaces it, and after a Pop is appended.
                        if (last.Operation == PdaStackOperationId.Push)
                        {
                            op.Operation = PdaStackOperationId.Push;
                            _stackOperations[i] = op;
                        }
                        else if (last.Operation == PdaStackOperationId.Set)
                        {
                            _stackOperations[i] = op;
                        }
                        else if (last.Operation == PdaStackOperationId.Pop)
                        {
                            _stackOperations.Add(op);
                        }
                        else
                        {
                            // After a PopAll the stack will be empty, so the Set has nothing to
                            // replace and is queued as a Push.
                            op.Operation = PdaStackOperationId.Push;
                            _stackOperations.Add(op);
                        }
                    }
                    else if (op.Operation == PdaStackOperationId.Pop)
                    {
                        // A Pop after a Push cancels that Push; after a Set it replaces the Set,
                        // so the old top is popped instead of replaced; after a Pop it is
                        // appended. With PopAll last it matches no branch and is not queued.
                        if (last.Operation == PdaStackOperationId.Push)
                        {
                            _stackOperations.RemoveAt(i);
                        }
                        else if (last.Operation == PdaStackOperationId.Set)
                        {
                            _stackOperations[i] = op;
                        }
                        else if (last.Operation == PdaStackOperationId.Pop)
                        {
                            _stackOperations.Add(op);
                        }
                    }
                    else if (op.Operation == PdaStackOperationId.PopAll)
                    {
                        // PopAll supersedes every pending request.
                        _stackOperations.Clear();
                        _stackOperations.Add(op);
                    }
                }
                else
                {
                    // Only the first request into an empty queue starts processing; later requests
                    // just join the queue.
                    _stackOperations.Add(op);
                    if (IsActive)
                    {
                        StartCoroutine(ProcessStackOperations());
                    }
                }
            }
        }

        private IEnumerator ProcessStackOperations()
        {
            // wait till the end of frame
            yield return new WaitForEndOfFrame();

            // Waiting lets every request made in the same frame be queued and merged before any
            // runs. The check is repeated because the component may have been disabled, or the
            // queue emptied, for example by a Pop cancelling the only Push.
            if (IsActive && _stackOperations.Count > 0)
            {
                if (_states.Count > 0)
                {
                    UnityAppStateBase state = _states[_states.Count - 1];

                    // first prepare state - deactivate top UI elements
                    PdaStackOperationId cid = _stackOperations[0].Operation;
                    // A state about to be popped has its substates popped and awaited; any other
                    // first request only deactivates its substates.
                    if (cid == PdaStackOperationId.Pop || cid == PdaStackOperationId.PopAll)
                    {
                        // pop all subordinate states
                        IEnumerator op = state.PopAllSubstates();
                        if (op != null)
                        {
                            yield return state.StartCoroutine(op);
                        }
                    }
                    else
                    {
                        state.DeactivateSubstates();
                    }

                    state.Deactivate();
                }

                // Requests added while this loop waits on loading or animations are appended and
                // run in the same pass.
                while (_stackOperations.Count > 0)
                {
                    PdaStackOperation stackOp = _stackOperations[0];
                    _stackOperations.RemoveAt(0);

                    // Checked again because the stack may have changed since queuing, for example
                    // when an earlier Push in this pass added a single-instance state of the same
                    // type.
                    if (CanAddOperation(stackOp))
                    {
                        if (stackOp.Operation == PdaStackOperationId.Push)
                        {
                            // Count + 1 is the new state's 1-based place, so on an empty stack it
                            // gets 1.
                            UnityAppStateBase state = PushState(stackOp.Operation, stackOp.StateType, _states.Count + 1, stackOp.StateArgs);
                            
                            // load state content
                            {
                                IEnumerator op = state.LoadContentInternal();
                                if (op != null)
                                {
                                    yield return state.StartCoroutine(op);
                                }
                            }

                            // play push animation
                            {
                                var op = state.PlayPushAnimationInternal(stackOp.Operation);
                                if (op != null)
                                {
                                    yield return state.StartCoroutine(op);
                                }
                            }
                        }
                        else if (stackOp.Operation == PdaStackOperationId.Set)
                        {
                            // get the current state
                            UnityAppStateBase prevState = GetTopState();

                            // create a new state
                            int stackIndex = _states.Count + 1;
                            // During a Set the old top plays its pop animation first. The new
                            // state takes its stack index and loads while both are on the list,
                            // and only then is the old state popped, before the push animation
                            // plays.
                            if (prevState != null)
                            {
                                // play pop animation
                                var opop = prevState.PlayPopAnimationInternal(stackOp.Operation);
                                if (opop != null)
                                {
                                    yield return prevState.StartCoroutine(opop);
                                }

                                stackIndex = prevState.StackIndex;
                            }
                            UnityAppStateBase state = PushState(stackOp.Operation, stackOp.StateType, stackIndex, stackOp.StateArgs);

                            // load state content
                            {
                                IEnumerator op = state.LoadContentInternal();
                                if (op != null)
                                {
                                    yield return state.StartCoroutine(op);
                                }
                            }

                            // remove previous state
                            if (prevState != null)
                            {
                                PopState(prevState, stackOp.Operation);
                            }

                            // play push animation
                            {
                                var op = state.PlayPushAnimationInternal(stackOp.Operation);
                                if (op != null)
                                {
                                    yield return state.StartCoroutine(op);
                                }
                            }
                        }
                        else if (stackOp.Operation == PdaStackOperationId.Pop)
                        {
                            UnityAppStateBase state = GetTopState();
                            // A Pop on an empty stack does nothing.
                            if (state != null)
                            {
                                // play pop animation
                                {
                                    var op = state.PlayPopAnimationInternal(stackOp.Operation);
                                    if (op != null)
                                    {
                                        yield return state.StartCoroutine(op);
                                    }
                                }

                                PopState(state, stackOp.Operation);

                            }
                        }
                        else if (stackOp.Operation == PdaStackOperationId.PopAll)
                        {
                            if (_states.Count > 0)
                            {
                                _console.Log(this, "PopAll");
                                UnityAppStateBase state = _states[_states.Count - 1];

                                // play pop animation on top state
                                {
                                    var op = state.PlayPopAnimationInternal(stackOp.Operation);
                                    if (op != null)
                                    {
                                        yield return state.StartCoroutine(op);
                                    }
                                }

                                // Only the top state plays an animation and raises StatePopped;
                                // the rest are popped and released from the bottom up without
                                // events.
                                PopState(state, stackOp.Operation);

                                // process other states
                                foreach (var st in _states)
                                {
                                    st.Pop();
                                    ReleaseState(st);
                                }
                                _states.Clear();
                            }
                        }
                    }
                }
                _stackOperations.Clear();

                // Enabled flags are set before the top state is activated.
                OnSwitchEnd();

                if (_states.Count > 0)
                {
                    _states[_states.Count - 1].Activate();
                }
            }
        }

        private UnityAppStateBase PushState(PdaStackOperationId opType, Type stateType, int stackIndex, object[] args)
        {
            UnityAppStateBase state = CreateState(stateType, stackIndex);

            // The operation name prefixes the message, so a Set logs as SetState.
            _console.Log(this, "{0}State '{1}', {2}", opType, state.Name, Utility.GetObjectArrayInfo(args));

            _states.Add(state);
            // The state is on the list before Push runs, and StatePushed fires after Push, so
            // handlers see it already on the stack.
            state.Push(args);

            if (_statePushed != null)
            {
                _statePushed(this, new StateManagerEventArgs(state, opType));
            }

            return state;
        }

        private void PopState(UnityAppStateBase state, PdaStackOperationId opType)
        {
            // PopAll is logged once by its caller, so only single pops are logged here.
            if (opType == PdaStackOperationId.Pop)
            {
                _console.Log(this, "PopState '{0}'", state.Name);
            }

            // The state is removed and popped before StatePopped fires; ReleaseState comes last so
            // handlers still receive the state before it is released.
            _states.Remove(state);
            state.Pop();

            if (_statePopped != null)
            {
                _statePopped(this, new StateManagerEventArgs(state, opType));
            }

            ReleaseState(state);
        }

        private void PopAllStates()
        {
            _console.Log(this, "PopAll");

            foreach (var state in _states)
            {
                state.Pop();
                ReleaseState(state);
            }
            _states.Clear();
        }

        private void OnSwitchEnd()
        {
            if (_states.Count > 0)
            {
                bool enabled = true;
                // Walks from the top down: states stay enabled through the first Overlapped one,
                // and every state below it is disabled. With [A, B(Overlapped), C], C and B are
                // enabled and A is disabled.
                for (int n = _states.Count - 1; n >= 0; n--)
                {
                    UnityAppStateBase st = _states[n];

                    st.SetEnabled(enabled);

                    if (st.PresentationMode == StatePresentationModeId.Overlapped)
                    {
                        enabled = false;
                    }
                }
            }
        }

        private bool CanAddOperation(PdaStackOperation op)
        {
            // Pop and PopAll always pass; Push and Set pass if a PopAll is pending, since it will
            // empty the stack, or if the type may get another instance.
            return !(op.Operation == PdaStackOperationId.Push || op.Operation == PdaStackOperationId.Set) ||
                (HasStackPopAllOperation() || CanCreateAnotherStateInstance(op.StateType));
        }

        private bool CanCreateAnotherStateInstance(Type stateType)
        {
            // Compares exact runtime types, so a subclass does not match; the first matching
            // state's EnableMultipleInstances flag decides, and a type not on the stack is
            // allowed.
            foreach (UnityAppStateBase state in _states)
            {
                if (state.GetType() == stateType)
                {
                    return (state.GetFlags() & UnityAppStateFlags.EnableMultipleInstances) != 0;
                }
            }

            return true;
        }

        private bool HasStackPopAllOperation()
        {
            // True if any pending request, not only the last one, is PopAll.
            for (int n = 0; n < _stackOperations.Count; n++)
            {
                if (_stackOperations[n].Operation == PdaStackOperationId.PopAll)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
