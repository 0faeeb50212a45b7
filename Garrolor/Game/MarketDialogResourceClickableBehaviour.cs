/*
 * One resource icon button in the exchange panel. Initialize sets the icon, the resource type and
 * whether the button is on the target side; a click reports both to the exchange panel held in the
 * serialized _parent field, which Initialize does not set.
 */
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{

    public class MarketDialogResourceClickableBehaviour : MonoBehaviour
    {



        [SerializeField]
        private Image _resourceImage;
        [SerializeField]
        private Button _resourceButton;


        private ResourceTypeId _resource;
        private bool _isTargetResource;
        [SerializeField]
        private MarketDialogExchangeBehaviour _parent;

        /// <summary>
        /// isTargetResource defaults to false, which means the source side.
        /// </summary>
        public void Initialize(IGameResources gameResources, ResourceTypeId resource, bool isTargetResource = false)
        {
            _resourceImage.sprite = gameResources.GetResourceIcon(resource);
           _resource = resource;
            _isTargetResource = isTargetResource;
        }

        public void OnClicked()
        {
            _parent.OnResourceButtonClicked(_resource, _isTargetResource);
        }


        [Tutorial]
        public Button ResourceButton
        {
            get { return _resourceButton; }
        }

        public ResourceTypeId ResourceType
        {
            get { return _resource; }
        }

        public bool IsInteractable
        {
            get { return _resourceButton.interactable; }
            set
            {
                // Writes to the button only when the state actually changes; the exchange panel
                // sets this every frame for source buttons.
                if (_resourceButton.interactable != value)
                {
                    _resourceButton.interactable = value;
                }
            }
        }
    }
}
