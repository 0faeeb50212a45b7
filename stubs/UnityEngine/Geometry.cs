// Part of the plain stand-in for the Unity engine (not Unity's code).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float x { get; set; }
        public float y { get; set; }
        public float width { get; set; }
        public float height { get; set; }

        public float xMin => x;
        public float xMax => x + width;
        public float yMin => y;
        public float yMax => y + height;

        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
        public Vector2 size => new Vector2(width, height);

        // Edges at the minimum are inside, edges at the maximum are not.
        public bool Contains(Vector2 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
    }

    // Only named in an alias by the game.
    public struct RectInt
    {
    }

    public struct Bounds
    {
        private Vector3 _center;
        private Vector3 _extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            _center = center;
            _extents = size * 0.5f;
        }

        public Vector3 size => _extents * 2f;
        public Vector3 min => _center - _extents;
        public Vector3 max => _center + _extents;
    }

    public struct Ray
    {
        internal readonly Vector3 Origin;
        internal readonly Vector3 Direction;

        internal Ray(Vector3 origin, Vector3 direction)
        {
            Origin = origin;
            Direction = direction.normalized;
        }

        public Vector3 GetPoint(float distance) => Origin + Direction * distance;
    }

    public struct Plane
    {
        private readonly Vector3 _normal;
        private readonly float _distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            _normal = inNormal.normalized;
            _distance = -Vector3.Dot(_normal, inPoint);
        }

        // enter is the distance along the ray; false (enter 0) when the ray is parallel, false (enter negative) when
        // the plane is behind the ray's origin.
        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.Direction, _normal);
            float toPlane = -Vector3.Dot(ray.Origin, _normal) - _distance;
            if (Mathf.Approximately(along, 0f))
            {
                enter = 0f;
                return false;
            }
            enter = toPlane / along;
            return enter > 0f;
        }
    }

    public static class Random
    {
        private static readonly System.Random _random = new System.Random();

        // [0, 1], both ends included.
        public static float value
        {
            get
            {
                lock (_random)
                {
                    return _random.Next(0x1000001) / (float)0x1000000;
                }
            }
        }

        // Uniformly over all rotations.
        public static Quaternion rotation
        {
            get
            {
                double u1, u2, u3;
                lock (_random)
                {
                    u1 = _random.NextDouble();
                    u2 = _random.NextDouble() * 2.0 * Math.PI;
                    u3 = _random.NextDouble() * 2.0 * Math.PI;
                }
                double a = Math.Sqrt(1.0 - u1);
                double b = Math.Sqrt(u1);
                return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
            }
        }

        // Both ends included.
        public static float Range(float min, float max) => min + (max - min) * value;

        // min included, max excluded; min when they are equal; in (max, min] when max is less than min.
        public static int Range(int min, int max)
        {
            lock (_random)
            {
                if (min < max)
                {
                    return _random.Next(min, max);
                }
                return min == max ? min : max + 1 + _random.Next(min - max);
            }
        }
    }

    // Unity's built-in layers plus the ones the game's scenes define and its code asks for by name.
    public struct LayerMask
    {
        private static readonly Dictionary<string, int> _layers = new Dictionary<string, int>
        {
            { "Default", 0 },
            { "TransparentFX", 1 },
            { "Ignore Raycast", 2 },
            { "Water", 4 },
            { "UI", 5 },
            { "Tile", 8 },
            { "MapObject", 9 },
            { "Unit", 10 },
            { "Subtile", 11 }
        };

        // -1 for an unknown name.
        public static int NameToLayer(string layerName)
        {
            return layerName != null && _layers.TryGetValue(layerName, out int layer) ? layer : -1;
        }

        // Unknown names are left out.
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null)
            {
                throw new ArgumentNullException(nameof(layerNames));
            }
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
