/*
 * Runs the foundation's app services inside a freshly started test app and checks their observable
 * effects: an async queue of coroutine operations, a repeating timed operation, nested main-thread
 * actions, user settings that persist across a restart, and localized text lookup. Each test
 * starts its own app with TestApp.Start, advances time with TestApp.RunUntil or UnityPlayer.Run,
 * and then asserts on logs or counters that the test's own helper classes record. TestOperation
 * writes a start entry and a done entry into a shared list, so the order of entries shows how the
 * queue's items interleave.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using Xunit;

namespace Garrolor.Tests.Framework
{
    public class ServicesTests
    {
        /// <summary>
        /// Logs its start, waits 0.05 s, logs its end, then reports failure or success according to
        /// the flag given at construction.
        /// </summary>
        private class TestOperation : UnityAsyncOperation
        {
            private readonly List<string> _log;
            private readonly bool _fail;

            public TestOperation(string name, List<string> log, bool fail) : base(name)
            {
                _log = log;
                _fail = fail;
            }

            protected override IEnumerator Execute()
            {
                _log.Add(Name + " started");
                // This wait between the two log entries gives another queued item time to start
                // before this one finishes, and the queue test's expected log order depends on it.
                yield return new WaitForSeconds(0.05f);
                _log.Add(Name + " done");
                if (_fail)
                {
                    // The message passed here is what the queue test reads back as the failing
                    // item's StatusText, "second failed".
                    Fail(Name + " failed");
                }
                else
                {
                    Success();
                }
            }
        }

        /// <summary>
        /// Counts how often it is started and completed; because each start returns an operation
        /// that is already complete, every start can be matched by a completion.
        /// </summary>
        private class CountingDelegate : ITimedOperationDelegate
        {
            public int Started;
            public int Completed;

            public object OnOperationStarted(float timeSinceLast)
            {
                Started++;
                return new WaitHandleDone();
            }

            public bool OnOperationCompleted(object asyncResult)
            {
                Completed++;
                return true;
            }
        }

        /// <summary>
        /// An operation result that is complete and successful from the outset, with progress 1 and
        /// no wait handle.
        /// </summary>
        private class WaitHandleDone : IAsyncOperation
        {
            public bool IsCompleted { get { return true; } }
            public object WaitHandle { get { return null; } }
            public bool IsCompletedSuccessfully { get { return true; } }
            public float Progress { get { return 1f; } }
            public AsyncOperationStatusId Status { get { return AsyncOperationStatusId.CompletedSuccessfully; } }
            public string StatusText { get { return string.Empty; } }
            public string Name { get { return "done"; } }
        }

        /// <summary>
        /// The factory creates and starts the operation on the owner only when the queue calls it,
        /// not when the item is added.
        /// </summary>
        private static IAsyncQueueItem AddItem(IAsyncQueue queue, MonoBehaviour owner, string name, List<string> log, bool fail = false)
        {
            return queue.CreateItem(name, () =>
            {
                var op = new TestOperation(name, log, fail);
                op.Start(owner);
                return op;
            });
        }

        /// <summary>
        /// The expected log shows the second item starting before the first one is done, so the
        /// queue starts items without waiting for earlier ones to finish; the last item fails,
        /// which leaves the queue completed but unsuccessful, with FailedItem pointing to that
        /// item.
        /// </summary>
        [Fact]
        public void AnAsyncQueueRunsItsItemsInOrderAndStopsAtAFailingOne()
        {
            var owner = (MonoBehaviour)TestApp.Start().SceneManager;
            var log = new List<string>();

            IAsyncQueue queue = owner.CreateAsyncQueue("load");
            AddItem(queue, owner, "first", log);
            IAsyncQueueItem failing = AddItem(queue, owner, "second", log, fail: true);
            bool failedRaised = false;
            failing.OperationFailed += (s, e) => failedRaised = true;
            // The queue's wait handle is yielded from a coroutine on the same owner while RunUntil
            // advances frames until IsCompleted becomes true.
            owner.StartCoroutine(Wait(queue));
            TestApp.RunUntil(() => queue.IsCompleted);

            Assert.Equal(new[] { "first started", "second started", "first done", "second done" }, log);
            Assert.False(queue.IsCompletedSuccessfully);
            Assert.Same(failing, queue.FailedItem);
            Assert.True(failedRaised);
            Assert.Equal("second failed", failing.Operation.StatusText);
        }

        private static IEnumerator Wait(IAsyncQueue queue)
        {
            yield return queue.WaitHandle;
        }

        [Fact]
        public void ATimedOperationRepeats()
        {
            IThreadManager threads = TestApp.Start().ThreadManager;
            var op = new CountingDelegate();

            // Over 2.5 s of play the start count is accepted anywhere from 2 to 3, which allows
            // for frame timing; equal start and completion counts confirm that every started
            // operation was completed.
            threads.TimedOperations.Add(1, 0, op, TimedOperationFlags.InvokeFirstTime);
            UnityPlayer.Run(2.5);

            Assert.InRange(op.Started, 2, 3);
            Assert.Equal(op.Started, op.Completed);
        }

        [Fact]
        public void AnActionRunOnTheMainThreadRunsOnceAlsoWhenItQueuesAnother()
        {
            IThreadManager threads = TestApp.Start().ThreadManager;
            int first = 0, second = 0;

            // The inner action is queued from inside the outer one, and both counters must end at
            // exactly 1: the inner action runs within the same 0.5 s, and the outer action does
            // not run a second time.
            threads.RunOnMainThread(() => { first++; threads.RunOnMainThread(() => second++); });
            UnityPlayer.Run(0.5);

            Assert.Equal(1, first);
            Assert.Equal(1, second);
        }

        [Fact]
        public void UserSettingsAreKeptAcrossARestart()
        {
            string dataPath = TestApp.NewDataPath();
            IUnityAppServices services = TestApp.Start(dataPath);
            services.AudioManager.SoundOn = false;
            services.UserSettings.SetValue("Player.Name", "Ada");

            // The app is started again on the same data path, so any value that survives must have
            // been read back from storage there; MusicOn was never changed and stays at true.
            services = TestApp.Start(dataPath);

            Assert.False(services.AudioManager.SoundOn);
            Assert.True(services.AudioManager.MusicOn);
            string name;
            Assert.True(services.UserSettings.GetValue("Player.Name", out name));
            Assert.Equal("Ada", name);
        }

        [Fact]
        public void LocalizedTextComesFromTheCultureFile()
        {
            ILocalizationManager localization = TestApp.Start().LocalizationManager;

            // The expected texts belong to the en-US culture file; a key with no entry is returned
            // unchanged as its own text.
            localization.Culture = new CultureInfo("en-US");

            Assert.Equal("OK", "buttons.ok".Localized());
            Assert.Equal("Please wait", localization.GetText("wait_window.message"));
            Assert.Equal("no.such.text", localization.GetText("no.such.text"));
        }
    }
}
