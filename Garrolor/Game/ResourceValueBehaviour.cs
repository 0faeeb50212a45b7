using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    /// <summary>An amount (of a resource, time, count...) with its icon; shown in red when there is not enough.</summary>
    public class ResourceValueBehaviour : MonoBehaviour
    {
        [SerializeField]
        private GameObject _root;

        [SerializeField]
        private Image _icon;

        [SerializeField]
        private Text _valueText;

        [SerializeField]
        private ResourceTypeId _resourceType;

        [SerializeField]
        private Color _enoughColor = Color.white;

        [SerializeField]
        private Color _notEnoughColor = Color.red;

        /// <summary>The object to show or hide the whole value with.</summary>
        public GameObject Root
        {
            // Falls back to this object when no root is set or the root was destroyed.
            get { return _root != null ? _root : gameObject; }
        }

        public Image Icon
        {
            get { return _icon; }
        }

        public ResourceTypeId ResourceType
        {
            get { return _resourceType; }
            set { _resourceType = value; }
        }

        /// <summary>
        /// Numbers are shown through int.ToString, without grouping.
        /// </summary>
        public void SetValue(int value, bool isEnough = true)
        {
            SetValue(value.ToString(), isEnough);
        }

        public void SetValue(string value, bool isEnough = true)
        {
            _valueText.text = value;
            // The color is set on every call, so a red value turns back once there is enough.
            _valueText.color = isEnough ? _enoughColor : _notEnoughColor;
        }
    }
}
