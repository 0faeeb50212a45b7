using UnityEngine;
using System;
using System.Threading;
using System.Collections.Generic;

namespace PrineFen.Foundation.Unity
{
    // Class represents Unity-based service manager that provides task running services.
    internal sealed class UnityThreadManager : UnityServiceManager, IThreadManager
    {
        private List<Action> _actions = new List<Action>();
        private UnityTimedOperationCollection _timedOperations;
        private bool _isQuitting;

        // Called when service needs to initialize itself.
        protected override void OnInitialize()
        {
            base.OnInitialize();
            var timedOpGameObject = gameObject.CreateChild("TimedOperations");
            _timedOperations = timedOpGameObject.AddComponent<UnityTimedOperationCollection>();
        }

        // Unity's update loop function.
        void Update()
        {
            if (Application.isPlaying)
            {
                lock (_actions)
                {
                    // Copying and clearing before running means an action that queues another from
                    // this thread (the lock is reentrant) has it run next frame, not in this loop.
                    // Other threads block on the lock until the whole batch has run.
                    var pending = _actions.ToArray();
                    _actions.Clear();

                    foreach (var action in pending)
                    {
                        ExecuteAction(action);
                    }
                }
            }
            else
            {
                // Outside play mode, queued actions and timed operations are dropped and never
                // run.
                Clear();
            }
        }

        // Unity's application quit event handler.
        void OnApplicationQuit()
        {
            // From here on, RunOnMainThread and RunAsync ignore new actions, and already queued
            // ones never run.
            _isQuitting = true;
            _actions.Clear();
        }

        // Gets the timed operation collection.
        public ITimedOperationCollection TimedOperations { get { return _timedOperations; } }

        // Runs a specified action on main thread.
        public void RunOnMainThread(Action action)
        {
            if (!_isQuitting)
            {
                lock (_actions)
                {
                    _actions.Add(action);
                }
            }
        }

        // Runs a specified action asynchronously.
        public void RunAsync(Action action)
        {
            if (!_isQuitting)
            {
                // Each call starts a new thread. An exception here does not pass through
                // ExecuteAction, so it is not logged like one on the main thread.
                Thread thread = new Thread(RunAction);
                thread.Start(action);
            }
        }

        // Clears the queue of scheduled actions.
        public void Clear()
        {
            lock (_actions)
            {
                _actions.Clear();
            }

            // Needs OnInitialize to have run first; otherwise _timedOperations is null and this
            // throws.
            _timedOperations.Clear();
        }

        // Gets the name of service manager.
        public override string Name
        {
            get { return "ThreadManager"; }
        }

        /// <summary>
        /// A failing action is logged and does not stop the rest of the batch.
        /// </summary>
        private void ExecuteAction(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                AppTools.Console.LogException(ex);
            }
        }

        private static void RunAction(object action)
        {
            ((Action)action)();
        }
    }
}
