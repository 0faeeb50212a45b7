// Part of the plain stand-in for the Unity engine (not Unity's code).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        private static Stopwatch _clock = Stopwatch.StartNew();

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }

        public static float realtimeSinceStartup => (float)_clock.Elapsed.TotalSeconds;

        internal static void Advance(float realDelta)
        {
            frameCount++;
            deltaTime = realDelta;
            time += deltaTime;
        }

        internal static void ResetTime()
        {
            _clock = Stopwatch.StartNew();
            time = deltaTime = 0f;
            frameCount = 0;
        }
    }

    public static class Debug
    {
        private static readonly object _lock = new object();

        private static void Write(TextWriter writer, string prefix, object message)
        {
            lock (_lock)
            {
                writer.WriteLine(prefix + (message ?? "Null"));
                writer.Flush();
            }
        }

        public static void Log(object message)
        {
            Write(Console.Out, string.Empty, message);
        }

        public static void LogWarning(object message)
        {
            Write(Console.Out, "Warning: ", message);
        }

        public static void LogError(object message)
        {
            Write(Console.Error, "Error: ", message);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            LogWarning(string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            Write(Console.Error, "Exception: ", exception);
        }
    }

    public enum SystemLanguage
    {
        English,
        Russian
    }

    public enum RuntimePlatform
    {
        OSXPlayer,
        WindowsPlayer,
        LinuxPlayer,
        Android,
        IPhonePlayer
    }

    public static class Application
    {
        private static string _persistentDataPath;
        internal static bool QuitRequested;

        public static string persistentDataPath
        {
            get
            {
                if (_persistentDataPath == null)
                {
                    string env = Environment.GetEnvironmentVariable("GARROLOR_DATA_PATH");
                    string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    _persistentDataPath = !string.IsNullOrEmpty(env) ? env : Path.Combine(string.IsNullOrEmpty(local) ? Path.GetTempPath() : local, "Garrolor");
                }
                return _persistentDataPath;
            }
            set { _persistentDataPath = value; }
        }

        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');

        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        public static bool isPlaying { get; internal set; }

        public static RuntimePlatform platform
        {
            get
            {
                return OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
                    : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            }
        }

        public static bool isEditor => false;

        public static bool isMobilePlatform => false;

        public static string productName => "Garrolor";

        // The application's id (Unity 5's name for it; later identifier).
        public static string bundleIdentifier => "com.Company.Garrolor";

        public static string temporaryCachePath => Path.Combine(Path.GetTempPath(), "Garrolor");

        public static SystemLanguage systemLanguage
        {
            get { return System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ru" ? SystemLanguage.Russian : SystemLanguage.English; }
        }

        public static void Quit()
        {
            QuitRequested = true;
        }
    }

    // Public fields (and [SerializeField] ones) of plain types, as Unity's serializer reads them.
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }
            try
            {
                return JsonSerializer.Deserialize<T>(json, Options);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }
    }

    public static class PlayerPrefs
    {
        private sealed class Entry
        {
            public string Type { get; set; }
            public string Value { get; set; }
        }

        private static readonly object _lock = new object();
        private static Dictionary<string, Entry> _data;
        private static string _file;

        private static Dictionary<string, Entry> Data
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (_data == null || _file != file)
                {
                    _file = file;
                    _data = new Dictionary<string, Entry>();
                    try
                    {
                        if (File.Exists(file))
                        {
                            _data = JsonSerializer.Deserialize<Dictionary<string, Entry>>(File.ReadAllText(file)) ?? _data;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("PlayerPrefs: can't read " + file + ": " + e.Message);
                    }
                }
                return _data;
            }
        }

        internal static void Invalidate()
        {
            lock (_lock)
            {
                _data = null;
            }
        }

        private static void Set(string key, string type, string value)
        {
            lock (_lock)
            {
                Data[key] = new Entry { Type = type, Value = value };
                Write();
            }
        }

        private static string Get(string key, string type)
        {
            lock (_lock)
            {
                return Data.TryGetValue(key, out Entry e) && e.Type == type ? e.Value : null;
            }
        }

        private static void Write()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            string tmp = _file + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(_data));
            File.Move(tmp, _file, true);
        }

        public static void SetString(string key, string value)
        {
            Set(key, "string", value ?? string.Empty);
        }

        public static string GetString(string key, string defaultValue = "") => Get(key, "string") ?? defaultValue;

        public static void SetInt(string key, int value)
        {
            Set(key, "int", value.ToString(CultureInfo.InvariantCulture));
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            string s = Get(key, "int");
            return s != null ? int.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, "float", value.ToString("R", CultureInfo.InvariantCulture));
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            string s = Get(key, "float");
            return s != null ? float.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static bool HasKey(string key)
        {
            lock (_lock)
            {
                return Data.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (_lock)
            {
                if (Data.Remove(key))
                {
                    Write();
                }
            }
        }

        public static void DeleteAll()
        {
            lock (_lock)
            {
                Data.Clear();
                Write();
            }
        }

        public static void Save()
        {
            lock (_lock)
            {
                _ = Data;
                Write();
            }
        }
    }

    public static class Resources
    {
        internal static readonly Dictionary<(string, Type), Object> Cache = new Dictionary<(string, Type), Object>();

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (Cache.TryGetValue((path, systemTypeInstance), out Object cached) && cached)
            {
                return cached;
            }
            Object asset = Placeholders.CreateAsset(path.Substring(path.LastIndexOf('/') + 1), systemTypeInstance);
            if (asset != null)
            {
                Cache[(path, systemTypeInstance)] = asset;
            }
            return asset;
        }
    }

    internal static class Placeholders
    {
        // How deep blank objects fill their fields with blank objects; arrays of art branch, so only near the top.
        private const int MaxDepth = 6;
        private const int ArrayMaxDepth = 2;

        // A scene-less placeholder asset of the type (a GameObject, a component on one, or a blank object), or null.
        internal static Object CreateAsset(string name, Type type)
        {
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                return new GameObject(name, true, null) { IsPlaceholder = true };
            }
            if (IsBlankable(type))
            {
                var go = new GameObject(name, true, null) { IsPlaceholder = true };
                return go.AddComponent(type);
            }
            if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && !typeof(Component).IsAssignableFrom(type))
            {
                try
                {
                    var asset = (Object)Activator.CreateInstance(type, true);
                    asset.name = name;
                    return asset;
                }
                catch (MissingMethodException)
                {
                    return null;
                }
            }
            return null;
        }

        private static readonly Dictionary<Type, List<Type>> Implementers = new Dictionary<Type, List<Type>>();

        // The component a placeholder gives when asked for the type: the type itself when it is a concrete component;
        // for an interface or an abstract component, the one concrete component implementing it from which every
        // other implementing component derives (a prefab's behaviour of that kind), unless the program holds one live
        // outside the placeholders; else none.
        internal static Type BlankType(Type type)
        {
            return BlankType(type, null);
        }

        // prefix: among several such components, the one whose name begins with it (a scene's view named after the scene).
        internal static Type BlankType(Type type, string prefix)
        {
            if (IsBlankable(type) || type == null)
            {
                return IsBlankable(type) ? type : null;
            }
            List<Type> roots = ImplementerRoots(type);
            if (prefix != null)
            {
                roots = roots.FindAll(t => t.Name.StartsWith(prefix, StringComparison.Ordinal));
            }
            Type blank = roots.Count == 1 ? roots[0] : null;
            // a kind the program holds live outside any prefab (a service) is that object, not a blank one
            return blank != null && Engine.LiveBehaviours.Exists(b => b.GetType() == blank && !b.IsDestroyed && !b.gameObject.IsPlaceholder) ? null : blank;
        }

        // The component a blank serialized field of the type holds: as a placeholder gives it; for an abstract component
        // that several components implement (a view's animation), the first of them by name, as a scene holds some one there.
        private static Type FieldType(Type type)
        {
            List<Type> roots = type.IsAbstract && !type.IsInterface && typeof(Component).IsAssignableFrom(type) ? ImplementerRoots(type) : null;
            return roots != null && roots.Count > 1 ? roots[0] : BlankType(type);
        }

        // The concrete components implementing an interface or abstract component from which no other of them derives, by name.
        private static List<Type> ImplementerRoots(Type type)
        {
            List<Type> roots;
            if (!Implementers.TryGetValue(type, out roots))
            {
                var implementers = new List<Type>();
                if (type.IsInterface || (type.IsAbstract && typeof(Component).IsAssignableFrom(type)))
                {
                    string asked = type.Assembly.GetName().Name;
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        if (assembly != type.Assembly && !Array.Exists(assembly.GetReferencedAssemblies(), a => a.Name == asked))
                        {
                            continue;
                        }
                        implementers.AddRange(Array.FindAll(SafeTypes(assembly), t => IsBlankable(t) && type.IsAssignableFrom(t)));
                    }
                }
                roots = implementers.FindAll(t => !implementers.Exists(other => other != t && other.IsAssignableFrom(t)));
                roots.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
                Implementers[type] = roots;
            }
            return roots;
        }

        internal static bool IsBlankable(Type type)
        {
            return type != null && type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters
                && typeof(Component).IsAssignableFrom(type);
        }

        // A blank asset as Unity's serializer would load it: no serialized field is null. Arrays and lists are
        // empty (those of art hold blank elements), strings empty, serializable classes and structs blank instances, objects blank children and other
        // assets (materials, sprites, ...) blank ones (a few levels deep).
        internal static void Fill(Component component, int depth)
        {
            FillFields(component, component, depth, typeof(MonoBehaviour));
        }

        private static void FillFields(object target, Component owner, int depth, Type stopAt)
        {
            for (Type t = target.GetType(); t != null && t != stopAt && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
                    {
                        continue;
                    }
                    object value = f.GetValue(target);
                    Type ft = f.FieldType;
                    if (ft.IsArray && value == null)
                    {
                        f.SetValue(target, BlankArray(ft.GetElementType(), owner, f.Name, depth));
                    }
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && value == null)
                    {
                        var list = (IList)Activator.CreateInstance(ft);
                        foreach (object element in BlankArray(ft.GetGenericArguments()[0], owner, f.Name, depth))
                        {
                            list.Add(element); // a list of art as an array of it
                        }
                        f.SetValue(target, list);
                    }
                    else if (ft == typeof(string) && value == null)
                    {
                        f.SetValue(target, string.Empty);
                    }
                    else if (IsSerializableStruct(ft) && depth < MaxDepth)
                    {
                        FillFields(value, owner, depth + 1, typeof(object));
                        f.SetValue(target, value);
                    }
                    else if (ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && ft.IsDefined(typeof(SerializableAttribute), false)
                        && value == null && depth < MaxDepth && ft.GetConstructor(Type.EmptyTypes) != null)
                    {
                        object blank = Activator.CreateInstance(ft);
                        FillFields(blank, owner, depth + 1, typeof(object));
                        f.SetValue(target, blank);
                    }
                    else if (depth < MaxDepth && (value == null || (value is Object o && !o)))
                    {
                        // a prefab is an asset, not a child in the scene: nothing of it runs until it is copied
                        bool prefab = f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
                        if (prefab && (ft == typeof(GameObject) || (typeof(Component).IsAssignableFrom(ft) && FieldType(ft) != null)))
                        {
                            var asset = new GameObject(f.Name, true, null) { IsPlaceholder = true, PlaceholderDepth = depth + 1 };
                            asset.transform.Attach(owner.transform); // while it fills, its references back to the view find it
                            f.SetValue(target, ft == typeof(GameObject) ? (object)asset : asset.AddComponent(FieldType(ft)));
                            asset.transform.Detach();
                        }
                        else if (ft == typeof(GameObject))
                        {
                            f.SetValue(target, NewChild(owner, f.Name, depth).gameObject);
                        }
                        else if (ft == typeof(Transform))
                        {
                            f.SetValue(target, NewChild(owner, f.Name, depth));
                        }
                        else if (ft == typeof(Camera) && !owner.gameObject.IsAsset)
                        {
                            f.SetValue(target, SceneCamera(owner));
                        }
                        else if (typeof(Component).IsAssignableFrom(ft) && Ancestor(owner, ft) is Component above)
                        {
                            f.SetValue(target, above);
                        }
                        else if (typeof(Component).IsAssignableFrom(ft) && FieldType(ft) != null)
                        {
                            // in a group of its own, as a scene's labelled part: hiding the part's parent hides the group, not the view
                            Transform group = NewChild(owner, f.Name + "Group", depth);
                            f.SetValue(target, NewChild(group, f.Name, depth).gameObject.AddComponent(FieldType(ft)));
                        }
                        else if (!typeof(Component).IsAssignableFrom(ft))
                        {
                            f.SetValue(target, CreateAsset(f.Name, ft));
                        }
                    }
                }
            }
        }

        // A reference back to a component of the hierarchy above (a prefab's element pointing at its parent view).
        private static Component Ancestor(Component owner, Type type)
        {
            for (Transform t = owner.transform.parent; (object)t != null; t = t.parent)
            {
                Component c = t.gameObject.FindComponent(type);
                if (c != null)
                {
                    return c;
                }
            }
            return null;
        }

        // A [Serializable] struct of the game's (its fields are filled in a boxed copy, as a class's are).
        private static bool IsSerializableStruct(Type type)
        {
            return type.IsValueType && !type.IsPrimitive && !type.IsEnum && type.IsDefined(typeof(SerializableAttribute), false)
                && type.Namespace?.StartsWith("UnityEngine") != true;
        }

        // An array of art (objects, engine values such as colours, or serializable entries of them) has BlankArrayLength blank elements, as the game
        // reads such arrays by fixed positions (a level, a variant); any other array is empty.
        private const int BlankArrayLength = 10;

        private static Array BlankArray(Type elementType, Component owner, string name, int depth)
        {
            bool isObject = typeof(Object).IsAssignableFrom(elementType) && (elementType == typeof(GameObject) || IsBlankable(elementType) || !typeof(Component).IsAssignableFrom(elementType));
            bool isEntry = !elementType.IsPrimitive && !elementType.IsEnum && elementType != typeof(string) && !typeof(Object).IsAssignableFrom(elementType)
                && elementType.IsDefined(typeof(SerializableAttribute), false) && (elementType.IsValueType || elementType.GetConstructor(Type.EmptyTypes) != null);
            bool isEngineValue = elementType.IsValueType && !elementType.IsPrimitive && !elementType.IsEnum && elementType.Namespace == "UnityEngine";
            if (isEngineValue && depth < ArrayMaxDepth)
            {
                return Array.CreateInstance(elementType, BlankArrayLength); // colours, points: default values
            }
            if (depth >= ArrayMaxDepth || !(isObject || isEntry))
            {
                return Array.CreateInstance(elementType, 0);
            }
            Array array = Array.CreateInstance(elementType, BlankArrayLength);
            for (int i = 0; i < BlankArrayLength; i++)
            {
                object element;
                if (isEntry)
                {
                    element = Activator.CreateInstance(elementType);
                    FillFields(element, owner, depth + 1, typeof(object));
                }
                else if (elementType == typeof(GameObject))
                {
                    element = NewChild(owner, name + i, depth).gameObject;
                }
                else if (IsBlankable(elementType))
                {
                    element = NewChild(owner, name + i, depth).gameObject.AddComponent(elementType);
                }
                else
                {
                    element = CreateAsset(name + i, elementType);
                }
                array.SetValue(element, i);
            }
            return array;
        }

        // A blank scene has one camera, as a new Unity scene has: "Main Camera", tagged MainCamera. A blank camera field
        // of an object in a scene refers to it (made with the first such field).
        private static Camera SceneCamera(Component owner)
        {
            Camera camera = Camera.main;
            if (camera == null)
            {
                var go = new GameObject("Main Camera") { tag = "MainCamera" };
                SceneManagement.SceneManager.MoveRoot(go, owner.transform.root.gameObject.OwnerScene);
                camera = go.AddComponent<Camera>();
            }
            return camera;
        }

        // The view of a scene no code asks for by type: the scene behaviour named after the scene ("GameMap" holds
        // GameMapBehaviour), as the game's scenes and their views are named.
        internal static Type SceneView(string sceneName)
        {
            Type view;
            if (!SceneViews.TryGetValue(sceneName, out view))
            {
                string asked = typeof(MonoBehaviour).Assembly.GetName().Name;
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (view == null && Array.Exists(assembly.GetReferencedAssemblies(), a => a.Name == asked))
                    {
                        view = Array.Find(SafeTypes(assembly), t => t.Name == sceneName + "Behaviour" && IsBlankable(t) && typeof(MonoBehaviour).IsAssignableFrom(t));
                    }
                }
                SceneViews[sceneName] = view;
            }
            return view;
        }

        private static readonly Dictionary<string, Type> SceneViews = new Dictionary<string, Type>();

        private static Type[] SafeTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return Array.FindAll(e.Types, t => t != null);
            }
        }

        private static Transform NewChild(Component owner, string name, int depth)
        {
            var go = new GameObject(name, true, null) { IsPlaceholder = true, PlaceholderDepth = depth + 1 };
            go.IsAsset = false;
            // blank parts of views are UI objects, whose code takes their transforms as RectTransforms (one is a Transform)
            go.AddComponent(typeof(RectTransform));
            go.transform.Attach(owner.transform);
            go.RefreshActivation();
            return go.transform;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : PropertyAttribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : PropertyAttribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SelectionBaseAttribute : Attribute
    {
    }

    // AddComponent honours it (Canvas and Graphic need a RectTransform, and the game's own components name theirs).
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type[] Required;

        public RequireComponent(Type requiredComponent)
        {
            Required = new[] { requiredComponent };
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2)
        {
            Required = new[] { requiredComponent, requiredComponent2 };
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : PropertyAttribute
    {
        public SpaceAttribute(float height)
        {
        }
    }
}
