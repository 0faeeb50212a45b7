/*
 * One row of the storage list: Initialize sets the localized resource-type name, the icon sprite
 * and the amount on the value display.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    public class StorageContentElementBehaviour : MonoBehaviour
    {
        [SerializeField] private ResourceValueBehaviour _resourceValue;
        [SerializeField] private Text _resourceName; 


        public void Initialize(ResourceTypeId resourceType, int value, Sprite resourceIcon)
        {
            this._resourceName.text = MessageHelpers.GetLocalizedResourceTypeName(resourceType);
            this._resourceValue.Icon.sprite = resourceIcon;
            this._resourceValue.SetValue(value, true);
        }
    }
}
