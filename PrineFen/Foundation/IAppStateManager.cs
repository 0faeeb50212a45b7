/*
 * Models application states as a push-down automaton. IPdaStateSwitcher pushes a state, replaces
 * the current one with Set, pops one, or pops them all. IAppStateManager adds the active state and
 * raises events whose arguments carry the state and a PdaStackOperationId naming the operation.
 * IAppState gives each state its manager, an active flag and an Exit call.
 */
using System;

namespace PrineFen.Foundation
{
    // A state of a push-down automaton.
    public interface IPdaState
    {
    }

    // Switches the states of a push-down automaton.
    public interface IPdaStateSwitcher
    {
        /// <summary>
        /// The generic forms require a class implementing IPdaState; the Type forms take the state
        /// type at run time.
        /// </summary>
        void PushState<T>(params object[] args) where T : class, IPdaState;
        void PushState(Type stateType, params object[] args);
        void SetState<T>(params object[] args) where T : class, IPdaState;
        void SetState(Type stateType, params object[] args);
        void PopState();
        void PopAll();
    }

    public interface IAppState : IPdaState, INamedContext
    {
        IAppStateManager StateManager { get; }
        bool IsActive { get; }

        void Exit();
    }

    public interface IAppStateManager : IPdaStateSwitcher
    {
        event EventHandler<StateManagerEventArgs> StatePushed;
        event EventHandler<StateManagerEventArgs> StatePopped;

        IAppState ActiveState { get; }
    }

    public enum PdaStackOperationId
    {
        Push,
        Set,
        Pop,
        PopAll,
        /// <summary>
        /// Clear equals PopAll, so both names compare equal and switch on the same value.
        /// </summary>
        Clear = PopAll,
        Break,
        WaitForPoppedState,
    }

    public enum StatePresentationModeId
    {
        Fullscreen,
        /// <summary>
        /// Overlapped shares Fullscreen's value, so a switch cannot list both as separate cases.
        /// </summary>
        Overlapped = Fullscreen,
        Popup,
        PopupNotOverlapped,
        Dialog,
        Modal,
        Window,
        Push,
        SuperDialog,
        PopupDialog,
        OverlayParent,
        BlurAndDim,
    }

    public class StateManagerEventArgs : EventArgs
    {
        public StateManagerEventArgs(IAppState state, PdaStackOperationId opType)
        {
            State = state;
            OpType = opType;
        }

        public IAppState State { get; private set; }
        public PdaStackOperationId OpType { get; private set; }
    }
}
