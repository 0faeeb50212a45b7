/*
 * Queues requests to push app states and forwards them to the state manager of the state given to
 * Initialize. It forwards at most one per frame, and only while that state is active. AddStateCall
 * stores the state type and arguments, and Update dequeues the oldest and pushes it. OnDestroy
 * disposes, which clears the state so later frames push nothing.
 */
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Garrolor.Game
{
    public class StateQueueManager : UnityDisposableBehaviour
    {
        private IAppState _state;
        private struct StateData
        {
            public Type Type;
            public object[] Args;
        }

        /// <summary>
        /// Requests wait here in call order until the owning state is active; 16 is only the
        /// initial capacity.
        /// </summary>
        private Queue<StateQueueManager.StateData> _dialogQueue = new Queue<StateData>(16);

        public void Initialize(IAppState state)
        {
            _state = state;
        }

        public void AddStateCall<T>(params object[] args) where T : IAppState
        {
            _dialogQueue.Enqueue(new StateData
            {
                Type = typeof (T),
                Args = args
            });
        }

        private void Update()
        {
            if (_state != null && _state.IsActive && _dialogQueue.Count>0)
            {
                var stateData = _dialogQueue.Dequeue();
                _state.StateManager.PushState(stateData.Type, stateData.Args);
            }
        }

        private void OnDestroy()
        {
            Dispose();
        }

        protected override void Dispose(bool disposing)

        {
            _state = null;
        }
    }
}
