// Part of the plain stand-in for the Unity engine (not Unity's code).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Cubemap : Object
    {
    }

    public class Material : Object
    {
        /// <summary>
        /// Unity's Material has public constructors that take a shader or another material; this
        /// one is internal and takes no arguments.
        /// </summary>
        internal Material()
        {
        }

        public Color color { get; set; } = Color.white;

        private readonly Dictionary<string, Vector4> _vectors = new Dictionary<string, Vector4>();
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

        // Shader properties are only kept.
        public void SetVector(string name, Vector4 value)
        {
            _vectors[name] = value;
        }

        public void SetFloat(string name, float value)
        {
            _floats[name] = value;
        }
    }

    // Resources.Load gives a blank one.
    public class TextAsset : Object
    {
        internal TextAsset()
        {
        }

        public string text => string.Empty;
    }

    public enum FogMode
    {
        /// <summary>
        /// Unity's FogMode also has Linear and Exponential; only ExponentialSquared is here, and
        /// its value 3 matches Unity's.
        /// </summary>
        ExponentialSquared = 3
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
                    if (b is Camera c && c.EnabledState && c.gameObject.tag == "MainCamera")
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        private float? _aspect;

        // A perspective camera looking along its +z, with y up; its transform's scale is not used.
        public bool orthographic => false;

        // Vertical, in degrees.
        public float fieldOfView { get; set; } = 60f;

        // Width over height; the screen's until set.
        public float aspect { get => _aspect ?? (float)Screen.width / Screen.height; set => _aspect = value; }

        public float farClipPlane { get; set; } = 1000f;

        // Kept; the camera stays perspective.
        public float orthographicSize { get; set; } = 5f;

        /// <summary>
        /// Unity gives the pixel height of the camera's viewport rect; this stub always gives the
        /// full screen height.
        /// </summary>
        public int pixelHeight => Screen.height;

        /// <summary>
        /// This is fixed at Unity's default of 0.3, whereas Unity's nearClipPlane can be set. The
        /// viewport rays start on this plane.
        /// </summary>
        private const float NearClipPlane = 0.3f;

        // Viewport x and y run 0..1 from the bottom left; z is the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            if (Math.Abs(p.z) < 1e-7f)
            {
                return Vector3.zero;
            }
            float halfHeight = p.z * HalfHeightPerDistance;
            return new Vector3(0.5f + p.x / (2f * halfHeight * aspect), 0.5f + p.y / (2f * halfHeight), p.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = position.z * HalfHeightPerDistance;
            var p = new Vector3((position.x - 0.5f) * 2f * halfHeight * aspect, (position.y - 0.5f) * 2f * halfHeight, position.z);
            return transform.position + transform.rotation * p;
        }

        // From the near clip plane away from the camera; z is not used.
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, NearClipPlane));
            return new Ray(origin, origin - transform.position);
        }

        // Screen points are pixels from the bottom left of the screen; z is the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(new Vector3(position.x / Screen.width, position.y / Screen.height, 0f));
        }

        private float HalfHeightPerDistance => (float)Math.Tan(fieldOfView * Math.PI / 360.0);
    }

    // No sound data here: a clip (from Resources.Load) has length 0.
    public sealed class AudioClip : Object
    {
        public float length => 0f;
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
        /// <summary>
        /// The value stays where it is set. Unity advances it while the clip plays, but here Pause
        /// does not record the position, so a later Play resumes from this value.
        /// </summary>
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
    }

    public enum RenderMode
    {
        /// <summary>
        /// Unity's RenderMode also has ScreenSpaceCamera and WorldSpace; only the overlay mode is
        /// here.
        /// </summary>
        ScreenSpaceOverlay
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }

        public float planeDistance { get; set; } = 100f;

        // Serialized (m_Camera): a blank canvas gets its camera as a blank object's camera field does.
        public Camera worldCamera;

        // Nothing is laid out.
        public static void ForceUpdateCanvases()
        {
        }
    }

    public sealed class CanvasRenderer : Component
    {
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode
    {
        Skybox = 0
    }

    public enum DefaultReflectionMode
    {
        Skybox
    }

    public struct SphericalHarmonicsL2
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
