/*
 * Building placed on a subtile. It exposes pivot arrays for props, unit respawn points and unit
 * positions. It also gives a roof height for placing things above it and a switch for its legacy
 * idle Animation. Reset fills every reference from child names and components in the editor.
 */
namespace Garrolor.Game
{
    using Resources;

    using UnityEngine;


    public class GameBuildingBehaviour : GameResourceBehaviour, ISubtileBuildingResource
    {
        // altar pivot is near roof, so roofOffset height is too small. minYRoofPosition is to make
        // sure that small buildings will not overlap with upcoming mobs
        private const float _minYRoofPosition = 0.6f;

        [SerializeField]
        private Transform[] _propPivots;

        [SerializeField]
        private Transform[] _unitRespawn;

        [SerializeField]
        private Transform[] _unitPosition;

        /// <summary>
        /// Its bounds decide RoofOffset, which reads it without a null check.
        /// </summary>
        [SerializeField]
        private Renderer _meshRenderer;

#pragma warning disable 618
        // using old animation, because it's 4 times faster than optimized animation 
        [SerializeField]
        private Animation _animation;
#pragma warning restore 618

        public Transform[] PropPivots
        {
            get
            {
                return _propPivots;
            } 
        }

        public Transform[] UnitRespawn
        {
            get
            {
                return _unitRespawn;
            }
        }

        public Transform[] UnitPosition
        {
            get
            {
                return _unitPosition;
            } 
        }

        /// <summary>
        /// Uses the world-space top of the renderer bounds, raised to at least 0.6. For example, a
        /// bounds max y of 0.35 gives 0.6, and 1.2 gives 1.2.
        /// </summary>
        public float RoofOffset
        {
            get
            {
                var yPosition = _meshRenderer.bounds.max.y;
                return Mathf.Max(yPosition, _minYRoofPosition);
            }
        }

        /// <summary>
        /// Reads false and ignores writes when no Animation component is assigned.
        /// </summary>
        public bool IsIdleAnimationEnabled
        {
            get
            {
                return (_animation != null) && _animation.enabled;
            }

            set
            {
                if (_animation != null)
                {
                    _animation.enabled = value;
                }
            }
        }

        public override string TypeName
        {
            get { return "TileBuilding"; }
        }

        /// <summary>
        /// Unit positions need "point_units" in the child name, while "spawn" and "prop" match any
        /// child containing them. The Animation is looked up only on this object. A
        /// SkinnedMeshRenderer is tried only if no MeshRenderer is found on this object or its
        /// children.
        /// </summary>
        private void Reset()
        {
            _propPivots = FindTransformsByName("prop");
            _unitRespawn = FindTransformsByName("spawn");
            _unitPosition = FindTransformsByName("point_units");
            _meshRenderer = GetComponentInChildren<MeshRenderer>();
            _animation = GetComponent<Animation>();

            if (_meshRenderer == null)
            {
                _meshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
            }
        }
    }
}
