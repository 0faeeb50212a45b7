/*
 * Keeps a process-wide list of service objects and resolves them by type, plus helpers that build
 * wait handles and async queues on a MonoBehaviour, forward work to the main thread and switch UI
 * input. A service is looked up by walking the list in registration order and taking the first one
 * that casts to the requested type. CreateServiceManager puts the new component on its own child
 * object and registers it before calling Initialize. RunOnMainThread only works once an
 * IThreadManager has been registered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    public static class UnityUtility
    {
        // The application services, in registration order.
        private static readonly List<object> _services = new List<object>();

        internal static void RegisterService(object service)
        {
            _services.Add(service);
        }

        internal static void ClearServices()
        {
            _services.Clear();
        }

        internal static T ResolveService<T>() where T : class
        {
            foreach (object service in _services)
            {
                var result = service as T;
                // Unity's bool conversion treats a destroyed UnityEngine.Object as false, so a
                // destroyed component stays in the list but is passed over. Resolution then falls
                // through to a later match, or to null.
                if (result != null && !(service is UnityEngine.Object && !(service as UnityEngine.Object)))
                {
                    return result;
                }
            }

            return null;
        }

        // Creates a service on a child of the service root, registers it (if asked) and initializes it.
        public static T CreateServiceManager<T>(GameObject serviceRoot, bool register) where T : UnityServiceManager
        {
            var service = serviceRoot.CreateChild(typeof(T).Name).AddComponent<T>();
            if (register)
            {
                RegisterService(service);
            }
            service.Initialize();
            return service;
        }

        public static IAsyncWaitHandle CreateWaitObject(this MonoBehaviour parentBehaviour, IEnumerator method)
        {
            return new UnityWaitHandle(parentBehaviour, method);
        }

        public static IAsyncWaitHandle CreateWaitObject(this MonoBehaviour parentBehaviour, Coroutine method)
        {
            return new UnityWaitHandle(parentBehaviour, method);
        }

        public static IAsyncQueue CreateAsyncQueue(this MonoBehaviour parentBehaviour, string name = null)
        {
            return new UnityAsyncQueue(name, parentBehaviour);
        }

        public static void RunOnMainThread(Action action)
        {
            // Precondition: an IThreadManager must be registered, since ResolveService returns
            // null when none matches.
            ResolveService<IThreadManager>().RunOnMainThread(action);
        }

        // Lets the UI under the object take input, or not.
        public static void EnableUiInput(GameObject go, bool enabled)
        {
            // Passing true also collects groups on inactive children, so their state is already
            // set when they are activated.
            foreach (var group in go.GetComponentsInChildren<CanvasGroup>(true))
            {
                group.interactable = enabled;
                group.blocksRaycasts = enabled;
            }
        }
    }
}
