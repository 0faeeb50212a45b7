/*
 * Exposes the object's transform and active flag through IUnityGameView. The plain-named
 * properties are local to the parent, and the World ones are in world space.
 */
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    // Base of the game's views: a behaviour seen through IUnityGameView, its transform and activity.
    public abstract class UnityGameViewBehaviour : UnityDisposableBehaviour, IUnityGameView
    {
        public Transform RootTransform
        {
            get { return transform; }
        }

        public Transform ParentTransform
        {
            get { return transform.parent; }
            // SetParent with worldPositionStays false keeps the local position, rotation and
            // scale, so the world pose follows the new parent.
            set { transform.SetParent(value, false); }
        }

        public Vector3 Position
        {
            get { return transform.localPosition; }
            set { transform.localPosition = value; }
        }

        public Vector3 WorldPosition
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion Rotation
        {
            get { return transform.localRotation; }
            set { transform.localRotation = value; }
        }

        public Quaternion WorldRotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        public Vector3 Scale
        {
            get { return transform.localScale; }
            set { transform.localScale = value; }
        }

        public bool Enabled
        {
            // activeSelf is the object's own flag. A view under an inactive parent still reads
            // true.
            get { return gameObject.activeSelf; }
            set { gameObject.SetActive(value); }
        }
    }
}
