/*
 * Wraps a Unity Scene handle for the app's scene interface. Every property first checks that the
 * handle is still valid, and otherwise returns a fallback (null, empty string, -1 or false)
 * instead of touching Unity. Activating and unloading go back through the owning
 * UnityAppSceneManager. An owner object is attached to a scene by storing it on a
 * UnitySceneBehaviour among the scene's root objects; the static helpers find or create that
 * component and Owner reads it back.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PrineFen.Foundation.Unity
{
    internal class UnityAppScene : IUnityScene
    {
        #region Data

        private readonly UnityAppSceneManager _sceneManager;
        private readonly Scene _scene;

        #endregion

        public UnityAppScene(UnityAppSceneManager sceneManager, Scene sceneInfo)
        {
            _sceneManager = sceneManager;
            _scene = sceneInfo;
        }

        #region Public Static Methods

        /// <summary>
        /// Returns the first UnitySceneBehaviour found on the given objects in array order, adding
        /// one to the first object if none has it. Returns null for a null or empty array. Only the
        /// objects themselves are searched, not their children.
        /// </summary>
        public static UnitySceneBehaviour GetBehaviour(GameObject[] sceneContent)
        {
            if (sceneContent != null && sceneContent.Length > 0)
            {
                UnitySceneBehaviour behaviour = null;
                foreach (GameObject go in sceneContent)
                {
                    behaviour = go.GetComponent<UnitySceneBehaviour>();
                    if (behaviour != null)
                    {
                        break;
                    }
                }
                if (behaviour == null)
                {
                    behaviour = sceneContent[0].AddComponent<UnitySceneBehaviour>();
                }

                return behaviour;
            }

            return null;
        }

        /// <summary>
        /// Does nothing when the array is null or empty, since then no behaviour can be found or
        /// added.
        /// </summary>
        public static void SetOwner(GameObject[] sceneContent, object owner)
        {
            UnitySceneBehaviour behaviour = GetBehaviour(sceneContent);
            if (behaviour != null)
            {
                behaviour.Owner = owner;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Reads the owner from the first root object carrying a UnitySceneBehaviour, which is
        /// where GetBehaviour looks. It is null when the scene is invalid or no root has the
        /// component.
        /// </summary>
        public object Owner
        {
            get
            {
                if (_scene.IsValid())
                {
                    foreach (GameObject go in _scene.GetRootGameObjects())
                    {
                        var behaviour = go.GetComponent<UnitySceneBehaviour>();
                        if (behaviour != null)
                        {
                            return behaviour.Owner;
                        }
                    }
                }
                return null;
            }
        }

        public string Path
        {
            get
            {
                if (_scene.IsValid())
                {
                    return _scene.path;
                }
                return string.Empty;
            }
        }

        public int BuildIndex
        {
            get
            {
                if (_scene.IsValid())
                {
                    return _scene.buildIndex;
                }
                return -1;
            }
        }

        public bool IsActive
        {
            get
            {
                return _scene.IsValid() && SceneManager.GetActiveScene() == _scene;
            }
        }

        public bool IsLoaded
        {
            get
            {
                if (_scene.IsValid())
                {
                    return _scene.isLoaded;
                }
                return false;
            }
        }

        public GameObject[] Content
        {
            get
            {
                if (_scene.IsValid())
                {
                    return _scene.GetRootGameObjects();
                }
                return null;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Fails without calling the manager when the handle is invalid, for example after the
        /// scene was unloaded.
        /// </summary>
        public bool SetActive()
        {
            return _scene.IsValid() && _sceneManager.SetActiveScene(_scene);
        }

        public bool Unload()
        {
            return _scene.IsValid() && _sceneManager.UnloadScene(_scene);
        }

        /// <summary>
        /// Checks root objects only and returns the first match in root order.
        /// GetComponentRecursive below also searches each root's children before moving on to the
        /// next root.
        /// </summary>
        public T GetComponent<T>() where T : class
        {
            if (_scene.IsValid())
            {
                foreach (GameObject sceneObject in _scene.GetRootGameObjects())
                {
                    var component = sceneObject.GetComponent<T>();
                    if (component != null)
                    {
                        return component;
                    }
                }
            }
            return default(T);
        }

        public T GetComponentRecursive<T>(bool includeInactive) where T : class
        {
            if (_scene.IsValid())
            {
                foreach (GameObject sceneObject in _scene.GetRootGameObjects())
                {
                    var component = sceneObject.GetComponentInChildren<T>(includeInactive);
                    if (component != null)
                    {
                        return component;
                    }
                }
            }
            return default(T);
        }

        #endregion

        #region INamedContext Members

        public string Name { get { return _scene.name; } }

        #endregion
    }
}
