/*
 * Exposes scene queries and additive scene loading on top of Unity's SceneManager, wrapping each
 * Scene in a fresh UnityAppScene that points back here for activation and unloading. LoadScene
 * returns a LoadSceneOperation at once and fills it from a coroutine. The coroutine loads the
 * scene additively, decides success by whether a scene with the expected name is loaded, attaches
 * the owner and logs. Loading a name that is already loaded produces a second copy under a
 * numbered name. The console is taken in Awake and is used for unload and load logging.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PrineFen.Foundation.Unity
{
    internal class UnityAppSceneManager : UnityServiceManager, IUnitySceneManager
    {
        #region Data

        /// <summary>
        /// The status record handed to callers of LoadScene. The coroutine writes Status,
        /// StatusText and Result, and IsCompleted turns true once Status is Success or Error.
        /// </summary>
        private class LoadSceneOperation : IAsyncOperation<IUnityScene>
        {
            private readonly string _name;

            private AsyncOperation _op;
            private Coroutine _handle;

            private AsyncOperationStatusId _status;
            private string _statusText;
            private IUnityScene _result;

            public LoadSceneOperation(string name)
            {
                _name = name;
            }

            public void SetHandle(Coroutine handle)
            {
                _handle = handle;
            }

            /// <summary>
            /// Stores the Unity operation so Progress can report it, and passes it through so the
            /// coroutine can yield on it in one expression.
            /// </summary>
            public AsyncOperation Run(AsyncOperation op)
            {
                _op = op;
                return op;
            }

            #region IAsyncOperation<IUnityScene> Members

            public IUnityScene Result { get { return _result; } set { _result = value; } }

            #endregion
            #region IAsyncOperation Members

            public bool IsCompleted { get { return (_status == AsyncOperationStatusId.Error || _status == AsyncOperationStatusId.Success); } }
            public bool IsCompletedSuccessfully { get { return (_status == AsyncOperationStatusId.Success); } }
            /// <summary>
            /// Before Run is called there is no Unity operation, so progress reads as 1.
            /// </summary>
            public float Progress { get { return _op == null ? 1 : _op.progress; } }
            public AsyncOperationStatusId Status { get { return _status; } set { _status = value; } }

            #endregion
            #region IAsyncWaitHandle Members

            public string StatusText { get { return _statusText; } set { _statusText = value; } }
            /// <summary>
            /// The coroutine handle, so a caller can yield on it to wait until the load has
            /// finished.
            /// </summary>
            public object WaitHandle { get { return _handle; } }

            #endregion
            #region INamedContext Members

            public string Name { get { return _name; } }

            #endregion
        }

        private IConsole _console;

        #endregion

        public bool SetActiveScene(Scene scene)
        {
            return SceneManager.SetActiveScene(scene);
        }

        public bool UnloadScene(Scene scene)
        {
            // The name is read before unloading so the log does not depend on the unloaded scene.
            string name = scene.name;

            if (SceneManager.UnloadScene(scene.name))
            {
                _console.Log(this, "Scene unloaded: '{0}'", name);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Wraps any Scene, valid or not; an invalid one gives UnityAppScene's fallback values.
        /// </summary>
        public IUnityScene GetScene(Scene scene)
        {
            return new UnityAppScene(this, scene);
        }

        #region Unity Messages

        private void Awake()
        {
            _console = AppTools.Console;
        }

        #endregion

        #region IUnitySceneManager Members

        /// <summary>
        /// Builds a new wrapper array on each read, one entry per scene Unity currently holds, in
        /// Unity's scene order.
        /// </summary>
        public IUnityScene[] Scenes
        {
            get
            {
                var scenes = new IUnityScene[SceneManager.sceneCount];
                for (int n = 0; n < scenes.Length; n++)
                {
                    scenes[n] = GetScene(SceneManager.GetSceneAt(n));
                }

                return scenes;
            }
        }

        public IUnityScene GetActiveScene()
        {
            Scene scene = SceneManager.GetActiveScene();
            return GetScene(scene);
        }

        /// <summary>
        /// Returns a wrapper even when no scene has that name, because GetSceneByName then gives an
        /// invalid Scene. Only a null or empty name yields null.
        /// </summary>
        public IUnityScene GetScene(string sceneName)
        {
            if (!string.IsNullOrEmpty(sceneName))
            {
                Scene scene = SceneManager.GetSceneByName(sceneName);
                return GetScene(scene);
            }

            return null;
        }

        public bool IsSceneLoaded(string sceneName)
        {
            if (!string.IsNullOrEmpty(sceneName))
            {
                Scene scene = SceneManager.GetSceneByName(sceneName);
                return scene.isLoaded;
            }

            return false;
        }

        public IAsyncOperation<IUnityScene> LoadScene(string sceneName, object owner)
        {
            if (string.IsNullOrEmpty(sceneName))
            {
                throw new ArgumentException("Invalid scene name", "sceneName");
            }

            var op = new LoadSceneOperation(sceneName);

            // StartCoroutine runs LoadSceneInternal up to its first yield before returning. So
            // Status is already Pending and the load has started by the time the handle is
            // attached.
            var handle = StartCoroutine(LoadSceneInternal(op, owner));
            op.SetHandle(handle);

            return op;
        }

        public bool UnloadScene(string sceneName)
        {
            if (!string.IsNullOrEmpty(sceneName))
            {
                Scene scene = SceneManager.GetSceneByName(sceneName);
                if (scene.IsValid())
                {
                    return UnloadScene(scene);
                }
            }
            return false;
        }

        public bool SetActiveScene(string sceneName)
        {
            if (!string.IsNullOrEmpty(sceneName))
            {
                Scene scene = SceneManager.GetSceneByName(sceneName);
                if (scene.IsValid())
                {
                    return SetActiveScene(scene);
                }
            }
            return false;
        }
        #endregion
        #region INamedContext Members


        public override string Name { get { return "SceneManager"; } }

        #endregion

        #region Private Methods

        private IEnumerator LoadSceneInternal(LoadSceneOperation op, object owner)
        {
            op.Status = AsyncOperationStatusId.Pending;
            string sceneName = op.Name;

            Scene sceneInfo = SceneManager.GetSceneByName(sceneName);
            if (sceneInfo.isLoaded)
            {
                // Picks the first free numbered name. If 'Level' and 'Level2' are loaded, count
                // reaches 3 and the copy will be called 'Level3'.
                int count = 1;
                while (sceneInfo.isLoaded)
                {
                    count++;
                    sceneName = op.Name + count.ToString();
                    sceneInfo = SceneManager.GetSceneByName(sceneName);
                }

                // Loads the original name again, so Unity then holds two scenes with that name.
                yield return op.Run(SceneManager.LoadSceneAsync(op.Name, LoadSceneMode.Additive));

                // get a newly created scene
                for (int n = 0; n < SceneManager.sceneCount; n++)
                {
                    // The loop does not stop at a match, so the scene with that name at the
                    // highest index is taken as the new copy.
                    Scene scene = SceneManager.GetSceneAt(n);
                    if (scene.name == op.Name)
                    {
                        sceneInfo = scene;
                    }
                }

                // If no scene named op.Name was found, sceneInfo still holds the unloaded numbered
                // name and the load is reported as failed.
                if (sceneInfo.isLoaded)
                {
                    // create a new scene and merge the loaded scene content into it 
                    Scene newScene = SceneManager.CreateScene(sceneName);
                    // Moves the copy's objects into a fresh scene with the numbered name, so later
                    // lookups by that name find it.
                    SceneManager.MergeScenes(sceneInfo, newScene);

                    LoadSceneSuccess(op, newScene, owner);
                }
                else
                {
                    LoadSceneFailure(op, "Unknown error");
                }
            }
            else
            {
                yield return op.Run(SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive));

                sceneInfo = SceneManager.GetSceneByName(sceneName);
                if (sceneInfo.isLoaded)
                {
                    LoadSceneSuccess(op, sceneInfo, owner);
                }
                else
                {
                    LoadSceneFailure(op, "Unknown error");
                }
            }
        }

        private void LoadSceneSuccess(LoadSceneOperation op, Scene sceneInfo, object owner)
        {
            op.Status = AsyncOperationStatusId.Success;
            op.Result = GetScene(sceneInfo);

            if (owner != null)
            {
                // The owner is stored on the loaded scene's root objects; if there are no roots,
                // nothing is stored.
                UnityAppScene.SetOwner(sceneInfo.GetRootGameObjects(), owner);
            }

            // Different names mean the load produced a numbered copy, and both names are logged.
            if (op.Name == sceneInfo.name)
            {
                _console.Log(this, "Scene loaded: '{0}'", op.Name);
            }
            else
            {
                _console.Log(this, "Scene loaded: '{0}' ({1})", op.Name, sceneInfo.name);
            }
        }

        private void LoadSceneFailure(LoadSceneOperation op, string error)
        {
            op.Status = AsyncOperationStatusId.Error;
            op.StatusText = error;

            _console.LogError(this, "Failed to load scene '{0}': {1}", op.Name, error);
        }

        #endregion
    }
}
