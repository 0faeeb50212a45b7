/*
 * Resource box with two alternative child objects, an interactable version and a non-interactable
 * version, plus its Animator and Collider. Reset wires these from children in the editor. Dispose
 * hides both versions after the base disposal.
 */
namespace Garrolor.Game
{
    using global::Garrolor.Game.Resources;

    using UnityEngine;

    public class GameResourceBoxBehaviour : GameResourceBehaviour, IResourceBoxResource
    {
        [SerializeField]
        private GameObject _intractableBox;

        [SerializeField]
        private GameObject _notIntractableBox;

        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private Collider _collider;

        public GameObject IntractableBox
        {
            get
            {
                return _intractableBox;
            }
        }

        public GameObject NotIntractableBox
        {
            get
            {
                return _notIntractableBox;
            }
        }

        public Animator Animator
        {
            get
            {
                return _animator;
            }
        }

        public Collider Collider
        {
            get
            {
                return _collider;
            }
        }

        /// <summary>
        /// Unity calls this in the editor. It takes the first Animator and the first Collider on
        /// this object or its children.
        /// </summary>
        private void Reset()
        {
            _intractableBox = FindGameObjectByName("intractablebox");
            _notIntractableBox = FindGameObjectByName("notintractablebox");
            _animator = GetComponentInChildren<Animator>();
            _collider = GetComponentInChildren<Collider>();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Both versions are hidden, so a reused box shows neither one until one of them is
            // activated again.
            _intractableBox.SetActive(false);
            _notIntractableBox.SetActive(false);
        }
    }
}
