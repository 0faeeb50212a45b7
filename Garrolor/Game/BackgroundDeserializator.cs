/*
 * Moves response deserialization off Unity's main thread. The DeserializeAsync coroutine puts a
 * BackgroundDeserializationArgs into an incoming queue. One background thread takes each item,
 * passes it to WwwServerApi.DeserializeResponse and moves it to a ready queue. The coroutine polls
 * that queue once per frame until its own item appears or the time limit passes. Enqueue and
 * Dequeue on each queue happen under a lock on that queue, and the thread runs from the
 * constructor until Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using PrineFen.Foundation;
using UnityEngine;

namespace Garrolor.Game
{
    /// <summary>
    /// The three constructor values are fixed, while DataContext and IsSuccessful stay writable,
    /// with IsSuccessful starting false. Equals is not overridden, so the ready queue finds an
    /// instance by reference.
    /// </summary>
    internal class BackgroundDeserializationArgs
    {
        private readonly string _requestName;
        private readonly string _responceText;
        private readonly object _result;
        private ServerDataContext _dataContext;
        private bool _isSuccessful;

        public string RequestName { get { return _requestName; } }
        public string ResponceText { get { return _responceText; } }
        public object Result { get { return _result; } }
        public ServerDataContext DataContext { get { return _dataContext; } set { _dataContext = value; } }
        public bool IsSuccessful { get { return _isSuccessful; } set { _isSuccessful = value; } }

        public BackgroundDeserializationArgs(string requestName, string responseText, object result)
        {
            _requestName    = requestName;
            _responceText   = responseText;
            _result         = result;

            _isSuccessful   = false;
        }
    }

    internal class BackgroundDeserializator : IDisposable
    {
        /// <summary>
        /// Seconds, summed from Time.deltaTime, which is scaled game time; with Time.timeScale at 0
        /// this limit is never reached.
        /// </summary>
        private const float _timeToLive = 30f;

        private WwwServerApi _serverApi;
        private Thread _deserializationTask;
        private volatile bool _stopped;
        private Queue<BackgroundDeserializationArgs> _incomeQueue = new Queue<BackgroundDeserializationArgs>(64);
        private Queue<BackgroundDeserializationArgs> _readyQueue = new Queue<BackgroundDeserializationArgs>(64);

        public BackgroundDeserializator(WwwServerApi serverApi)
        {
            _serverApi = serverApi;

            // IsBackground lets the process exit even if Dispose never stops the loop.
            _deserializationTask = new Thread(DeserializationTaskMethod);
            _deserializationTask.IsBackground = true;
            _deserializationTask.Start();
        }

        public IEnumerator DeserializeAsync(BackgroundDeserializationArgs args)
        {
            var processTime = 0f;
            var endOfFrame = new WaitForEndOfFrame();

            if (_incomeQueue != null)
            {
                lock (_incomeQueue)
                    _incomeQueue.Enqueue(args);
            }

            yield return endOfFrame;

            while (processTime < _timeToLive)
            {
                // Null after Dispose, which ends the wait early.
                if (_readyQueue == null)
                    yield break;

                if (_readyQueue.Count > 0)
                {
                    lock (_readyQueue)
                    {
                        if (_readyQueue.Contains(args))
                        {
                            // Rotates the queue once, putting back every item except args, so [A,
                            // args, B] becomes [A, B].
                            for (var i = _readyQueue.Count; i > 0; i--)
                            {
                                var item = _readyQueue.Dequeue();
                                if (item != args)
                                    _readyQueue.Enqueue(item);
                            }
                            // A timeout ends the coroutine the same way, so its finishing alone
                            // does not tell the two outcomes apart.
                            yield break;
                        }
                    }
                }

                processTime += Time.deltaTime;
                yield return endOfFrame;
            }
        }

        public void Dispose()
        {
            // the thread stops itself (Thread.Abort is not supported on this runtime)
            _stopped = true;
            // Join waits out at most one 60 ms sleep plus any deserialization in progress. It is
            // skipped on the worker thread itself, which would otherwise wait on itself.
            if (_deserializationTask != null && _deserializationTask != Thread.CurrentThread)
                _deserializationTask.Join();

            if (_serverApi != null)
                _serverApi = null;

            if (_deserializationTask != null)
            {
                _deserializationTask = null;
            }

            // The queues are dropped only after the worker has stopped, because its loop reads
            // them without null checks.
            if (_incomeQueue != null)
            {
                _incomeQueue.Clear();
                _incomeQueue = null;
            }

            if (_readyQueue != null)
            {
                _readyQueue.Clear();
                _readyQueue = null;
            }
        }

        /// <summary>
        /// Takes at most one item per pass and sleeps 60 ms between passes, so about 16 items a
        /// second at most. Deserialization runs outside both locks.
        /// </summary>
        private void DeserializationTaskMethod()
        {
            while (!_stopped)
            {
                var queueItem = default(BackgroundDeserializationArgs);

                if (_incomeQueue.Count > 0)
                {
                    lock(_incomeQueue)
                        queueItem = _incomeQueue.Dequeue();
                }

                if (queueItem != null)
                {
                    _serverApi.DeserializeResponse(queueItem);

                    lock(_readyQueue)
                        _readyQueue.Enqueue(queueItem);
                }

                Thread.Sleep(60);
            }
        }
    }
}
