/*
 * Shows a capital's owner icon and name on the world map, floating over its anchor. Each frame
 * update places it 3 units above the anchor and 1 unit toward negative z. WorldMapUi creates and
 * initializes it, and if the icon or name reference is missing, the matching setter does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
    public class WorldMapCapitalFrame : UnityUiFrame, IUiCapitalFrame
    {
        [SerializeField]
        private Image _userIcon = null;

        [SerializeField]
        private Text _userName = null;


        public void Initialize(WorldMapUi uiManager, Transform parent, Transform anchor)
        {
            base.Initialize(uiManager, parent, anchor);
        }

        protected override void OnUpdateFrame(Transform anchorTransform)
        {
            const float offsetY = 3f;
            const float deltaZ = 1f;
            Vector3 position = anchorTransform.position;
            // Example: an anchor at (10, 0, 5) puts the frame at (10, 3, 4).
            SetAnchorPosition(new Vector3(position.x, position.y + offsetY, position.z - deltaZ));
        }

        public void SetUserIcon(Sprite icon)
        {
            if (_userIcon != null)
            {
                _userIcon.sprite = icon;
            }
        }

        public void SetUserName(string name)
        {
            if (_userName != null)
            {
                _userName.text = name;
            }
        }
    }
}
