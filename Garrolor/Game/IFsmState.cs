/*
 * A state that reports whether it is active, and a switcher that sets a state by Type or by
 * generic parameter, passing arguments.
 */
namespace Garrolor.Game
{
    using System;

    internal interface IFsmState
    {
        bool IsActive { get; }
    }

    internal interface IFsmStateSwitcher
    {
        bool CanSwitchState { get; }
        IFsmState ActiveState { get; }

        void SetState(Type stateType, params object[] args);
        void SetState<T>(params object[] args) where T : class, IFsmState;
    }
}
