// Part of the plain stand-in for the Unity engine (not Unity's code).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Routine;
        internal readonly List<Coroutine> Waiters = new List<Coroutine>();
        internal object Waiting;
        internal int YieldFrame;
        internal float ResumeTime;
        internal bool AtEndOfFrame;
        internal bool Finished;
        private Coroutine _child;
        private bool _running;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
            owner.Coroutines.Add(this);
            Engine.Coroutines.Add(this);
        }

        internal void Step()
        {
            if (Finished || _running)
            {
                return;
            }
            _running = true;
            try
            {
                while (true)
                {
                    bool more;
                    try
                    {
                        more = Routine.MoveNext();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        more = false;
                    }
                    if (Finished)
                    {
                        return;
                    }
                    if (!more)
                    {
                        Stop(true);
                        return;
                    }
                    object y = Routine.Current;
                    if (y is IEnumerator e2 && !(y is CustomYieldInstruction))
                    {
                        var child = new Coroutine(Owner, e2);
                        _child = child;
                        Waiting = child;
                        child.Waiters.Add(this);
                        child.Step();
                        if (Finished)
                        {
                            return;
                        }
                        if (child.Finished)
                        {
                            _child = null;
                            Waiting = null;
                            continue;
                        }
                        return;
                    }
                    Waiting = y;
                    YieldFrame = Time.frameCount;
                    AtEndOfFrame = y is WaitForEndOfFrame;
                    if (y is WaitForSeconds w)
                    {
                        ResumeTime = Time.time + w.Seconds;
                    }
                    else if (y is Coroutine c && !c.Finished)
                    {
                        c.Waiters.Add(this);
                    }
                    return;
                }
            }
            finally
            {
                _running = false;
            }
        }

        internal bool IsReady()
        {
            if (Finished || AtEndOfFrame || YieldFrame >= Time.frameCount)
            {
                return false;
            }
            switch (Waiting)
            {
                case WaitForSeconds _:
                    return Time.time >= ResumeTime;
                case Coroutine c:
                    return c.Finished;
                case AsyncOperation op:
                    return op.isDone;
                case CustomYieldInstruction cy:
                    try
                    {
                        return !cy.keepWaiting;
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        Stop(true);
                        return false;
                    }
                default:
                    return true;
            }
        }

        internal void Resume()
        {
            Waiting = null;
            AtEndOfFrame = false;
            _child = null;
            Step();
        }

        internal void Stop(bool notify)
        {
            if (Finished)
            {
                return;
            }
            Finished = true;
            Owner.Coroutines.Remove(this);
            _child?.Stop(notify);
            if (notify)
            {
                NotifyWaiters();
            }
        }

        internal void NotifyWaiters()
        {
            Coroutine[] waiters = Waiters.ToArray();
            Waiters.Clear();
            foreach (Coroutine w in waiters)
            {
                if (!w.Finished && w.Waiting == this)
                {
                    w.Resume();
                }
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // No physics steps here: it waits for the next frame.
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting => !_predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        private bool _isDone;

        public virtual bool isDone { get { return _isDone; } }
        public float progress { get; private set; }

        /// <summary>
        /// Only sets progress and isDone. Unlike Unity's AsyncOperation, there is no completed
        /// event for callers to subscribe to, so code that waits on an operation here can only
        /// yield it or poll isDone.
        /// </summary>
        internal void Complete()
        {
            progress = 1f;
            _isDone = true;
        }
    }

    // Nothing creates one (there is no Resources.LoadAsync here): the game only tests for the type, so asset is null.
    public class ResourceRequest : AsyncOperation
    {
        public Object asset => null;
    }

    // Nothing in the build creates a WWW (the game only tests for the type, reads these and calls EscapeURL),
    // so it does no HTTP: the members give plain values.
    public class WWW
    {
        public string url => string.Empty;

        public bool isDone => false;

        public float progress => 0f;

        public string error => null;

        public static string EscapeURL(string s)
        {
            return System.Net.WebUtility.UrlEncode(s);
        }
    }
}
