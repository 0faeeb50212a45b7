// Part of the plain stand-in for the Unity engine (not Unity's code).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Texture : Object
    {
    }

    public class Cubemap : Texture
    {
    }

    public class Material : Object
    {
        public Material(Material source)
        {
            name = source?.name;
            color = source?.color ?? Color.white;
        }

        internal Material()
        {
        }

        public Color color { get; set; } = Color.white;
    }

    public class TextAsset : Object
    {
        public TextAsset() : this(string.Empty)
        {
        }

        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }

        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(text);
    }

    public enum FogMode
    {
        Linear = 1,
        Exponential,
        ExponentialSquared
    }

    public static class RenderSettings
    {
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static float ambientIntensity { get; set; }
        public static Color ambientLight { get; set; }
        public static AmbientMode ambientMode { get; set; }
        public static SphericalHarmonicsL2 ambientProbe { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Cubemap customReflection { get; set; }
        public static DefaultReflectionMode defaultReflectionMode { get; set; }
        public static int defaultReflectionResolution { get; set; }
        public static float flareFadeSpeed { get; set; }
        public static float flareStrength { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
        public static float fogEndDistance { get; set; }
        public static FogMode fogMode { get; set; }
        public static float fogStartDistance { get; set; }
        public static float haloStrength { get; set; }
        public static int reflectionBounces { get; set; }
        public static float reflectionIntensity { get; set; }
        public static Material skybox { get; set; }

        static RenderSettings()
        {
            ResetDefaults();
        }

        internal static void ResetDefaults()
        {
            ambientEquatorColor = ambientGroundColor = ambientLight = ambientSkyColor = fogColor = Color.gray;
            ambientIntensity = flareStrength = reflectionIntensity = 1f;
            ambientMode = AmbientMode.Skybox;
            ambientProbe = default(SphericalHarmonicsL2);
            customReflection = null;
            defaultReflectionMode = DefaultReflectionMode.Skybox;
            defaultReflectionResolution = 128;
            flareFadeSpeed = 3f;
            fog = false;
            fogDensity = 0.01f;
            fogStartDistance = 0f;
            fogEndDistance = 300f;
            fogMode = FogMode.ExponentialSquared;
            haloStrength = 0.5f;
            reflectionBounces = 1;
            skybox = null;
        }
    }

    public sealed class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (Behaviour b in Engine.Behaviours)
                {
                    if (b is Camera c && c.EnabledState && c.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = transform.InverseTransformPoint(position);
            float aspect = (float)Screen.width / Screen.height;
            float halfHeight = orthographic ? orthographicSize : Math.Max(p.z, 1e-5f) * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            return new Vector3(0.5f + p.x / (2f * halfHeight * aspect), 0.5f + p.y / (2f * halfHeight), p.z);
        }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                length = frequency > 0 ? (float)lengthSamples / frequency : 0f
            };
        }
    }

    // Nothing is heard: isPlaying stays true for the clip's length of game time, and at least for the frame of Play().
    public sealed class AudioSource : Behaviour
    {
        private bool _playing;
        private float _startTime;
        private int _startFrame;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool ignoreListenerVolume { get; set; }
        public float spatialBlend { get; set; }
        public float time { get; set; }

        public bool isPlaying
        {
            get
            {
                if (_playing && !loop && Time.frameCount > _startFrame && (clip == null || Time.time - _startTime >= clip.length))
                {
                    _playing = false;
                }
                return _playing;
            }
        }

        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            _playing = true;
            _startTime = Time.time - time;
            _startFrame = Time.frameCount;
        }

        public void Pause()
        {
            _playing = false;
        }

        public void Stop()
        {
            _playing = false;
            time = 0f;
        }

        private void OnEnable()
        {
            if (playOnAwake && clip != null)
            {
                Play();
            }
        }

        private void OnDisable()
        {
            _playing = false;
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode
    {
        Skybox = 0,
        Trilight = 1,
        Flat = 3,
        Custom = 4
    }

    public enum DefaultReflectionMode
    {
        Skybox,
        Custom
    }

    public struct SphericalHarmonicsL2
    {
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    // current is the most recently enabled EventSystem; it stays set while disabled (until destroyed).
    public class EventSystem : UIBehaviour
    {
        private static EventSystem _current;

        public static EventSystem current
        {
            get
            {
                if (!_current)
                {
                    _current = (EventSystem)Engine.Behaviours.Find(b => b is EventSystem e && e.EnabledState);
                }
                return _current ? _current : null;
            }
            set { _current = value; }
        }

        public bool IsPointerOverGameObject() => false;

        public bool IsPointerOverGameObject(int pointerId) => false;

        private void OnEnable()
        {
            _current = this;
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
    }

    public class StandaloneInputModule : BaseInputModule
    {
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : EventSystems.UIBehaviour
    {
        public Color color { get; set; } = Color.white;

        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : EventSystems.BaseRaycaster
    {
    }
}

namespace UnityEngine
{
    public static class QualitySettings
    {
        private static int _level;

        public static int GetQualityLevel()
        {
            return _level;
        }

        public static void SetQualityLevel(int index)
        {
            _level = index;
        }
    }
}
