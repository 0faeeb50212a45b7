/*
 * Lets a holder register its timed operations and unregister them later.
 */
#region Using Directives


using PrineFen.Foundation;

#endregion

namespace Garrolor.Game
{
    internal interface ITimedOperationsHolder
    {
        /// <summary>
        /// Returns the delegates it registered.
        /// </summary>
        ITimedOperationDelegate[] RegisterTimedOperations();
        void UnregisterTimedOperations();
    }
}
