// Part of the plain stand-in for the Unity engine (not Unity's code).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class UnityPlayer
    {
        public static void Run(double seconds, Func<bool> until = null)
        {
            var clock = Stopwatch.StartNew();
            double last = 0;
            Application.isPlaying = true;
            try
            {
                while (!Application.QuitRequested && (until == null || !until()) && clock.Elapsed.TotalSeconds < seconds)
                {
                    double now = clock.Elapsed.TotalSeconds;
                    Engine.Frame((float)(now - last));
                    last = now;
                    if (!Application.QuitRequested)
                    {
                        Thread.Sleep(10);
                    }
                }
                // Only OnApplicationQuit is sent here and the objects stay alive; Unity follows it
                // with OnDisable and OnDestroy as the player shuts down.
                if (Application.QuitRequested && !Engine.QuitSent)
                {
                    Engine.QuitSent = true;
                    foreach (Behaviour b in Engine.Behaviours.ToArray())
                    {
                        if (b.Awoken && !b.IsDestroyed && b.gameObject.activeInHierarchy)
                        {
                            Engine.Send(b, "OnApplicationQuit");
                        }
                    }
                }
            }
            finally
            {
                Application.isPlaying = false;
            }
        }

        public static void Reset()
        {
            foreach (SceneData scene in SceneManager.AllScenes())
            {
                foreach (GameObject go in scene.Roots.ToArray())
                {
                    Engine.DestroyNow(go);
                }
            }
            foreach (Object asset in Resources.Cache.Values)
            {
                Engine.DestroyNow(asset);
            }
            Resources.Cache.Clear();
            Engine.Behaviours.Clear();
            Engine.LiveBehaviours.Clear();
            Engine.Coroutines.Clear();
            Engine.PendingStarts.Clear();
            Engine.PendingDestroys.Clear();
            Engine.PendingOps.Clear();
            Engine.QuitSent = false;
            Application.QuitRequested = false;
            Application.isPlaying = false;
            SceneManager.ResetScenes();
            Time.ResetTime();
            PlayerPrefs.Invalidate();
            RenderSettings.ResetDefaults();
            EventSystems.EventSystem.current = null;
        }
    }

    internal static class Engine
    {
        internal static readonly List<Behaviour> Behaviours = new List<Behaviour>();
        // those attached to an object that was no placeholder then (the placeholders' blanks are most of them)
        internal static readonly List<Behaviour> LiveBehaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<Behaviour> PendingStarts = new List<Behaviour>();
        internal static readonly List<KeyValuePair<Object, float>> PendingDestroys = new List<KeyValuePair<Object, float>>();
        internal static readonly List<KeyValuePair<AsyncOperation, Action>> PendingOps = new List<KeyValuePair<AsyncOperation, Action>>();
        internal static bool QuitSent;
        private static readonly Dictionary<(Type, string, int), MethodInfo> _messages = new Dictionary<(Type, string, int), MethodInfo>();

        internal static object Send(Behaviour target, string message, params object[] args)
        {
            MethodInfo m = FindMessage(target.GetType(), message, args.Length);
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(target, args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        private static MethodInfo FindMessage(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (_messages.TryGetValue(key, out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argCount)
                    {
                        found = m;
                        break;
                    }
                }
            }
            _messages[key] = found;
            return found;
        }

        internal static void Start(Behaviour b)
        {
            if (!b.Started && b.EnabledState && !b.IsDestroyed)
            {
                b.Started = true;
                if (Send(b, "Start") is IEnumerator routine && b is MonoBehaviour mb)
                {
                    mb.StartCoroutine(routine);
                }
            }
        }

        internal static void Frame(float realDelta)
        {
            Time.Advance(realDelta);
            foreach (var op in PendingOps.ToArray())
            {
                PendingOps.Remove(op);
                try
                {
                    op.Value();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                op.Key.Complete();
            }
            Behaviour[] starts = PendingStarts.ToArray();
            PendingStarts.Clear();
            foreach (Behaviour b in starts)
            {
                Start(b);
            }
            CallAll("FixedUpdate"); // one fixed step a frame
            CallAll("Update");
            foreach (Coroutine c in Coroutines.ToArray())
            {
                if (c.IsReady())
                {
                    c.Resume();
                }
            }
            CallAll("LateUpdate");
            foreach (Coroutine c in Coroutines.ToArray())
            {
                if (c.AtEndOfFrame && !c.Finished)
                {
                    c.Resume();
                }
            }
            for (int pass = 0; pass < 10; pass++)
            {
                var due = PendingDestroys.FindAll(d => d.Value <= Time.time);
                if (due.Count == 0)
                {
                    break;
                }
                PendingDestroys.RemoveAll(d => d.Value <= Time.time);
                foreach (var d in due)
                {
                    DestroyNow(d.Key);
                }
            }
            Coroutines.RemoveAll(c => c.Finished);
            Behaviours.RemoveAll(b => b.IsDestroyed);
            LiveBehaviours.RemoveAll(b => b.IsDestroyed);
        }

        private static void CallAll(string message)
        {
            foreach (Behaviour b in Behaviours.ToArray())
            {
                if (b.Started && b.EnabledState && !b.IsDestroyed)
                {
                    Send(b, message);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj)
            {
                return;
            }
            if (obj is GameObject go)
            {
                if (go.BeingDestroyed)
                {
                    return;
                }
                go.BeingDestroyed = true;
                go.RefreshActivation();
                var all = new List<GameObject>();
                CollectTree(go, all);
                foreach (GameObject g in all)
                {
                    g.BeingDestroyed = true;
                    foreach (Component c in g.Components.ToArray())
                    {
                        if (c is Behaviour b && b.Awoken)
                        {
                            Send(b, "OnDestroy");
                        }
                        c.IsDestroyed = true;
                    }
                }
                go.transform.Detach();
                foreach (GameObject g in all)
                {
                    g.IsDestroyed = true;
                }
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed: " + obj.name);
            }
            else if (obj is Component comp)
            {
                comp.Dying = true;
                if (comp is Behaviour b)
                {
                    b.RefreshEnabledState();
                    if (b is MonoBehaviour mb)
                    {
                        mb.StopAllCoroutines();
                    }
                    if (b.Awoken)
                    {
                        Send(b, "OnDestroy");
                    }
                }
                comp.gameObject.Components.Remove(comp);
                comp.IsDestroyed = true;
            }
            else
            {
                obj.IsDestroyed = true;
            }
        }

        private static void CollectTree(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform child in go.transform.Children)
            {
                CollectTree(child.gameObject, all);
            }
        }
    }
}
