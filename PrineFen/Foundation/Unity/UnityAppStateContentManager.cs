/*
 * Collects a state's content: an optional root object, objects added one by one, and loaded
 * scenes. Content flattens them into one fresh array on every read. Enabled, GetComponent and
 * GetComponentRecursive all walk that array in order. Remove and RemoveAll unload the scenes and
 * destroy the added objects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    // A state's content: its root object and the scenes and objects loaded for it.
    internal class UnityAppStateContentManager : IUnityAppStateContentManager
    {
        #region Data

        private readonly GameObject _root;
        private readonly List<IUnityScene> _scenes = new List<IUnityScene>();
        private readonly List<GameObject> _objects = new List<GameObject>();
        /// <summary>
        /// Setting Enabled changes only the objects present at that moment. Objects or scenes added
        /// later keep their own active state.
        /// </summary>
        private bool _enabled = true;

        #endregion

        public UnityAppStateContentManager(GameObject root)
        {
            _root = root;
        }

        #region IUnityAppStateContentManager Members

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                foreach (GameObject go in Content)
                {
                    go.SetActive(value);
                }
            }
        }

        public GameObject Root { get { return _root; } }

        // The root object, the added objects and the root objects of the scenes.
        public GameObject[] Content
        {
            get
            {
                // The order is the root, then added objects, then each scene's root objects.
                // Component lookups take the first match in this order.
                var content = new List<GameObject>();
                if (_root != null)
                {
                    content.Add(_root);
                }
                content.AddRange(_objects);
                foreach (IUnityScene scene in _scenes)
                {
                    GameObject[] sceneContent = scene.Content;
                    // A scene whose Content is null adds nothing.
                    if (sceneContent != null)
                    {
                        content.AddRange(sceneContent);
                    }
                }
                return content.ToArray();
            }
        }

        public IUnityScene[] Scenes { get { return _scenes.ToArray(); } }

        public void Add(IUnityScene scene)
        {
            _scenes.Add(scene);
        }

        public void Add(GameObject go)
        {
            _objects.Add(go);
        }

        public bool Remove(IUnityScene scene)
        {
            // If the scene is not in the list, the && stops early: Unload is not called and the
            // result is false. The result is true only when the scene was listed and unloaded.
            return _scenes.Remove(scene) && scene.Unload();
        }

        public bool Remove(GameObject go)
        {
            if (_objects.Remove(go))
            {
                // Only objects that were added through Add are destroyed here.
                Object.Destroy(go);
                return true;
            }
            return false;
        }

        public bool RemoveAll()
        {
            bool result = true;
            foreach (IUnityScene scene in _scenes)
            {
                // &= does not short-circuit, so every scene is unloaded even after one fails. With
                // results true, false, true, the method returns false.
                result &= scene.Unload();
            }
            foreach (GameObject go in _objects)
            {
                Object.Destroy(go);
            }
            // Both lists are emptied whether or not every unload succeeded.
            _scenes.Clear();
            _objects.Clear();
            return result;
        }

        public bool Contains(IUnityScene scene)
        {
            return _scenes.Contains(scene);
        }

        #endregion

        #region IUnityComponentContainer Members

        public T GetComponent<T>() where T : class
        {
            foreach (GameObject go in Content)
            {
                T component = go.GetComponent<T>();
                if (component != null)
                {
                    // A view found this way gets its scene's owner if it had none.
                    SetSceneOwner(component as UnitySceneBehaviour, go);
                    return component;
                }
            }
            return null;
        }

        // A scene's view that was not there when the scene was loaded (a blank one) belongs to the scene's owner too.
        private void SetSceneOwner(UnitySceneBehaviour view, GameObject go)
        {
            if (view == null || view.Owner != null)
            {
                return;
            }
            foreach (IUnityScene scene in _scenes)
            {
                // Only scene root objects are matched. If several scenes hold the object, the last
                // one in the list sets the owner.
                if (scene.Content != null && System.Array.IndexOf(scene.Content, go) >= 0)
                {
                    view.Owner = scene.Owner;
                }
            }
        }

        public T GetComponentRecursive<T>(bool includeInactive = false) where T : class
        {
            foreach (GameObject go in Content)
            {
                // Searches the children too, and unlike GetComponent it does not set a scene
                // owner.
                T component = go.GetComponentInChildren<T>(includeInactive);
                if (component != null)
                {
                    return component;
                }
            }
            return null;
        }

        #endregion
    }
}
