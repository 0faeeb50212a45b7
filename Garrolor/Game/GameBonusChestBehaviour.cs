// ReSharper disable InconsistentNaming

namespace Garrolor.Game
{
    using Resources;

    using UnityEngine;

    /// <summary>
    /// Bonus chest resource that exposes its Animator and glow object, both wired up by Reset.
    /// </summary>
    public class GameBonusChestBehaviour : GameResourceBehaviour, IBonusChestResource
    {
        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private GameObject _glow;

        public Animator Animator
        {
            get
            {
                return _animator;
            }
        }

        public GameObject Glow
        {
            get
            {
                return _glow;
            }
        }

        /// <summary>
        /// Takes the first Animator on this object or its children. The glow is the first direct
        /// child whose lowercase name contains "volume", or null if there is none.
        /// </summary>
        private void Reset()
        {
            _animator = GetComponentInChildren<Animator>();
            _glow = FindGameObjectByName("volume");
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
