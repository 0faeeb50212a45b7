// Part of the plain stand-in for the Unity engine (not Unity's code).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Keeps a list of scene records behind integer handles. A Scene value looks up its record on
    /// every read, so a handle whose scene was removed turns invalid. Loading is queued as an
    /// action on Engine.PendingOps, and that action calls CompleteLoad.
    /// </summary>
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    internal sealed class SceneData
    {
        internal int Handle;
        internal string Name;
        internal string Path;
        internal bool IsLoaded;
        internal readonly List<GameObject> Roots = new List<GameObject>();
    }

    public struct Scene : IEquatable<Scene>
    {
        private readonly int _handle;

        internal Scene(int handle)
        {
            _handle = handle;
        }

        private SceneData Data => SceneManager.Find(_handle);

        public int handle => _handle;

        public string name => Data?.Name;

        public string path => Data?.Path ?? string.Empty;

        /// <summary>
        /// This is always -1 in this stub. Unity gives a scene listed in the Build Settings its
        /// index there, and gives -1 only to scenes outside them.
        /// </summary>
        public int buildIndex => -1;

        public bool isLoaded => Data?.IsLoaded ?? false;

        public bool IsValid() => Data != null;

        public GameObject[] GetRootGameObjects() => Data?.Roots.ToArray() ?? new GameObject[0];

        public bool Equals(Scene other) => _handle == other._handle;

        public override bool Equals(object obj) => obj is Scene s && Equals(s);

        public override int GetHashCode() => _handle;

        public static bool operator ==(Scene a, Scene b)
        {
            return a._handle == b._handle;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a._handle != b._handle;
        }
    }

    public static class SceneManager
    {
        private static readonly List<SceneData> _scenes = new List<SceneData>();
        private static SceneData _active;
        private static SceneData _dontDestroy;
        private static int _nextHandle;

        static SceneManager()
        {
            ResetScenes();
        }

        internal static void ResetScenes()
        {
            _scenes.Clear();
            _dontDestroy = null;
            _active = NewScene("Main", true);
        }

        private static SceneData NewScene(string name, bool loaded)
        {
            var data = new SceneData { Handle = ++_nextHandle, Name = name, Path = "Assets/" + name + ".unity", IsLoaded = loaded };
            _scenes.Add(data);
            return data;
        }

        internal static SceneData DontDestroyScene => _dontDestroy ?? (_dontDestroy = new SceneData { Handle = ++_nextHandle, Name = "DontDestroyOnLoad", IsLoaded = true });

        internal static IEnumerable<SceneData> AllScenes()
        {
            var all = new List<SceneData>(_scenes);
            if (_dontDestroy != null)
            {
                all.Add(_dontDestroy);
            }
            return all;
        }

        // A loaded scene of another name holds the component on its root.
        internal static bool HeldElsewhere(Type type, SceneData scene)
        {
            return _scenes.Exists(s => s.IsLoaded && s.Name != scene.Name && s.Roots.Exists(r => r.FindComponent(type) != null));
        }

        internal static SceneData Find(int handle)
        {
            if (_dontDestroy != null && _dontDestroy.Handle == handle)
            {
                return _dontDestroy;
            }
            return handle == 0 ? null : _scenes.Find(s => s.Handle == handle);
        }

        internal static void AddRoot(GameObject go, SceneData scene)
        {
            scene = scene ?? _active ?? (_active = NewScene("Main", true));
            go.OwnerScene = scene;
            scene.Roots.Add(go);
        }

        internal static void MoveRoot(GameObject go, SceneData scene)
        {
            go.transform.Detach();
            AddRoot(go, scene);
        }

        public static int sceneCount => _scenes.Count;

        public static Scene GetSceneAt(int index) => new Scene(_scenes[index].Handle);

        public static Scene GetActiveScene() => new Scene(_active?.Handle ?? 0);

        public static bool SetActiveScene(Scene scene)
        {
            SceneData data = Find(scene.handle);
            if (data == null || !data.IsLoaded || data == _dontDestroy)
            {
                return false;
            }
            _active = data;
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            SceneData data = _scenes.Find(s => s.Name == name);
            return new Scene(data?.Handle ?? 0);
        }

        public static Scene CreateScene(string sceneName)
        {
            if (_scenes.Exists(s => s.Name == sceneName))
            {
                throw new ArgumentException("A scene named '" + sceneName + "' already exists.");
            }
            return new Scene(NewScene(sceneName, true).Handle);
        }

        public static void MergeScenes(Scene sourceScene, Scene destinationScene)
        {
            SceneData src = Find(sourceScene.handle);
            SceneData dst = Find(destinationScene.handle);
            if (src == null || dst == null || src == dst)
            {
                return;
            }
            foreach (GameObject go in src.Roots.ToArray())
            {
                MoveRoot(go, dst);
            }
            RemoveScene(src, dst);
        }

        /// <summary>
        /// This stub accepts any name and makes a scene for it. Unity loads only scenes added to
        /// the Build Settings; for any other name it logs an error and returns null.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            SceneData data = NewScene(sceneName, false);
            var op = new AsyncOperation();
            Engine.PendingOps.Add(new KeyValuePair<AsyncOperation, Action>(op, () => CompleteLoad(data, mode)));
            return op;
        }

        /// <summary>
        /// Unity fills a loaded scene with its saved objects. This stub gives the scene only one
        /// placeholder root, which has a RectTransform and, at times, the component that
        /// Placeholders.SceneView names.
        /// </summary>
        private static void CompleteLoad(SceneData data, LoadSceneMode mode)
        {
            if (!_scenes.Contains(data))
            {
                return;
            }
            data.IsLoaded = true;
            var root = new GameObject(data.Name, true, null);
            root.IsPlaceholder = true;
            root.IsAsset = false;
            root.AddComponent(typeof(RectTransform));
            AddRoot(root, data);
            Type view = Placeholders.SceneView(data.Name);
            // a blank one given before the scene was loaded (asked of another scene's root, no other scene of this name loaded) stands for it
            if (view != null && !(HeldElsewhere(view, data) && !_scenes.Exists(s => s != data && s.IsLoaded && s.Name == data.Name)))
            {
                root.AddComponent(view);
            }
            root.RefreshActivation();
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData other in _scenes.ToArray())
                {
                    if (other != data)
                    {
                        Unload(other, false);
                    }
                }
                _active = data;
            }
        }

        public static bool UnloadScene(string sceneName) => UnloadScene(GetSceneByName(sceneName));

        public static bool UnloadScene(Scene scene)
        {
            SceneData data = Find(scene.handle);
            return data != null && data != _dontDestroy && Unload(data, true);
        }

        private static bool Unload(SceneData data, bool keepOneLoaded)
        {
            if (!_scenes.Contains(data) || (keepOneLoaded && data.IsLoaded && _scenes.FindAll(s => s.IsLoaded).Count <= 1))
            {
                return false;
            }
            foreach (GameObject go in data.Roots.ToArray())
            {
                Engine.DestroyNow(go);
            }
            RemoveScene(data, null);
            return true;
        }

        private static void RemoveScene(SceneData data, SceneData newActive)
        {
            data.IsLoaded = false;
            _scenes.Remove(data);
            if (_active == data)
            {
                _active = newActive ?? _scenes.Find(s => s.IsLoaded);
            }
        }
    }
}
