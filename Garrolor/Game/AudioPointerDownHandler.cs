using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Garrolor.Game
{
    /// <summary>
    /// Sounds the click of an element that is not a button: raised when the pointer goes down on it.
    /// </summary>
    public class AudioPointerDownHandler : MonoBehaviour, IPointerDownHandler
    {
        /// <summary>
        /// Static event: one subscriber hears clicks from every handler, and it stays referenced
        /// until it unsubscribes.
        /// </summary>
        public static event Action<ButtonClickId> ButtonClickEvent;

        [SerializeField]
        private ButtonClickId _clickId;

        public void OnPointerDown(PointerEventData eventData)
        {
            // The event is null when nobody listens.
            ButtonClickEvent?.Invoke(_clickId);
        }
    }
}
