namespace Garrolor.Game
{
    using PrineFen.Foundation.Unity;

    using UnityEngine;

    /// <summary>
    /// GameWorldUnitBehaviour takes care of decoration for the world units (tint marker, emblem,
    /// garrison icon). It relays configuration information to the renderers.
    /// </summary>
    public class GameWorldUnitBehaviour : GameResourceBehaviour, IWorldUnitResource
    {
        [SerializeField]
        [ReadOnlyField]
        private Color _color;

        [SerializeField]
        private GameObject _colorGo;

        [SerializeField]
        private GameObject _emblemGo;

        [SerializeField]
        private GameObject _garrisonIcon;

        /// <summary>
        /// Tint color of the world unit's color marker.
        /// </summary>
        public Color TintColor
        {
            get
            {
                return _color;
            }
            set
            {
                // When the serialized color already equals the new value, the material is not
                // touched even if it shows another color. Reading material gives this renderer its
                // own copy, so other units are unaffected.
                if (_color != value)
                {
                    _colorGo.GetComponent<Renderer>().material.color = value;
                    _color = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the incoming emblem.
        /// </summary>
        /// <value>
        /// The emblem.
        /// </value>
        public Sprite Emblem
        {
            get
            {
                // The emblem object must carry a SpriteRenderer; it is looked up on every get and
                // set.
                return _emblemGo.GetComponent<SpriteRenderer>().sprite;
            }

            set
            {
                _emblemGo.GetComponent<SpriteRenderer>().sprite = value;
            }
        }

        public void SetGarrisonIconVisible(bool isVisible)
        {
            // Only the icon object is toggled; the tint and emblem are left as they are.
            _garrisonIcon.SetActive(isVisible);
        }
    }
}
