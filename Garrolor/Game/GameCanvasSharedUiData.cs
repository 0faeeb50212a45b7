/*
 * Holds the canvas-wide tooltip as a serialized GameUiTooltipBehaviour and exposes it as an
 * IUiTooltip.
 */
namespace Garrolor.Game
{
    using UnityEngine;

    public class GameCanvasSharedUiData : MonoBehaviour
    {
        [SerializeField]
        private GameUiTooltipBehaviour _tooltipBehaviour;

        public IUiTooltip Tooltip
        {
            get
            {
                return _tooltipBehaviour;
            }
            // Because of the as cast, setting any other IUiTooltip implementation stores null.
            internal set
            {
                _tooltipBehaviour = value as GameUiTooltipBehaviour;
            }
        }
    }
}
