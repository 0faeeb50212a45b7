/*
 * Marks a unit on the world map with its owner's icon, placed at its anchor's position on each
 * frame update, and can mirror the icon on either axis. WorldMapUi creates and initializes it.
 */
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public class WorldMapUnitFrame : UnityUiFrame, IUiUnitFrame
    {
        [SerializeField]
        private Image _userIcon = null;


        public void Initialize(WorldMapUi uiManager, Transform parent, Transform anchor)
        {
            base.Initialize(uiManager, parent, anchor);
        }

        protected override void OnUpdateFrame(Transform anchorTransform)
        {
            SetAnchorPosition(anchorTransform.position);
        }

        public bool FlipX
        {
            // The flip state is the sign of the icon's scale. Setting it keeps the magnitude and
            // changes only the sign, so an x scale of 2 becomes -2 when flipped and 2 again when
            // unflipped, and repeated sets change nothing.
            get { return _userIcon.transform.localScale.x < 0f; }
            set
            {
                Vector3 scale = _userIcon.transform.localScale;
                float absX = Mathf.Abs(scale.x);
                float newX = value ? -absX : absX;
                _userIcon.transform.localScale = new Vector3(newX, scale.y, scale.z);
            }
        }

        public bool FlipY
        {
            // Uses the same sign rule as FlipX, applied to the y scale.
            get { return _userIcon.transform.localScale.y < 0f; }
            set
            {
                Vector3 scale = _userIcon.transform.localScale;
                float absY = Mathf.Abs(scale.y);
                float newY = value ? -absY : absY;
                _userIcon.transform.localScale = new Vector3(scale.x, newY, scale.z);
            }
        }


        public void SetUserIcon(Sprite icon)
        {
            if (_userIcon != null)
            {
                _userIcon.sprite = icon;
            }
        }
    }
}
