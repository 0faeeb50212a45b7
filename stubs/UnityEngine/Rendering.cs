// Part of the plain stand-in for the Unity engine (not Unity's code).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    // Nothing is drawn: renderers, meshes and colliders keep what is set on them.
    public sealed class Mesh : Object
    {
        internal Mesh()
        {
        }
    }

    public sealed class Sprite : Object
    {
        internal Sprite()
        {
        }
    }

    public class Renderer : Component
    {
        // A blank renderer has four blank material slots (the game's colorizers index up to 3).
        private readonly Material[] _materials = { new Material(), new Material(), new Material(), new Material() };

        public Material material { get => _materials[0]; set => _materials[0] = value; }

        // The renderer's own materials (a new array each time, as in Unity).
        public Material[] materials => (Material[])_materials.Clone();

        // Nothing to measure: a zero-size box at the object's position.
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class SkinnedMeshRenderer : Renderer
    {
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }

    public struct RaycastHit
    {
        public Vector3 point => default(Vector3);
        public Transform transform => null;
    }

    // A scene without colliders: rays hit nothing.
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            return false;
        }
    }

    // Nothing is emitted: alive from Play() until Stop().
    public sealed class ParticleSystem : Component
    {
        private bool _alive;

        public void Play()
        {
            _alive = true;
        }

        public void Stop()
        {
            _alive = false;
        }

        public bool IsAlive() => _alive;
    }

    // Nothing is lit; only enabled is used.
    public sealed class Light : Behaviour
    {
    }

    // The legacy animation component: nothing is animated; only enabled is used.
    public sealed class Animation : Behaviour
    {
    }

    // The game only evaluates curves set in its assets, which aren't here: a curve has no keys, and a curve
    // without keys evaluates to 0, as in Unity.
    [Serializable]
    public sealed class AnimationCurve
    {
        public float Evaluate(float time)
        {
            return 0f;
        }
    }

    // Nothing is animated: a state stays at the normalized time it was played at; parameters are only kept.
    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<int, AnimatorStateInfo> _states = new Dictionary<int, AnimatorStateInfo>();
        internal readonly Dictionary<string, bool> Bools = new Dictionary<string, bool>();
        internal readonly Dictionary<string, int> Integers = new Dictionary<string, int>();
        internal readonly HashSet<string> Triggers = new HashSet<string>();

        public void Play(string stateName, int layer, float normalizedTime)
        {
            Play(Hash(stateName), layer, normalizedTime);
        }

        // The hash as in AnimatorStateInfo.fullPathHash.
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            _states[layer] = new AnimatorStateInfo(stateNameHash, normalizedTime);
        }

        public void SetInteger(string name, int value)
        {
            Integers[name] = value;
        }

        public void SetBool(string name, bool value)
        {
            Bools[name] = value;
        }

        public void SetTrigger(string name)
        {
            Triggers.Add(name);
        }

        // Before any Play the state has no name.
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return _states.TryGetValue(layerIndex, out AnimatorStateInfo info) ? info : default(AnimatorStateInfo);
        }

        // CRC-32 of the UTF-8 name.
        internal static int Hash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? string.Empty))
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return (int)~crc;
        }
    }

    public struct AnimatorStateInfo
    {
        private readonly bool _played;

        internal AnimatorStateInfo(int hash, float normalizedTime)
        {
            _played = true;
            fullPathHash = hash;
            this.normalizedTime = normalizedTime;
        }

        public int fullPathHash { get; }

        // No clips here: a state lasts no time.
        public float length => 0f;

        public float normalizedTime { get; }

        public bool IsName(string name) => _played && Animator.Hash(name) == fullPathHash;
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static void BeginSample(string name)
        {
        }

        public static void EndSample()
        {
        }
    }
}
