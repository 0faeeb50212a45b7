namespace Garrolor.Game
{
    using Resources;

    using UnityEngine;
    using UnityEngine.UI;
    
    /// <summary>
    /// Garrison frame resource that wraps one UI Text. The Text property returns an empty string
    /// and ignores writes when no Text component is assigned.
    /// </summary>
    public class GameGarrisonFrameBehaviour : GameResourceBehaviour, IGarrisonFrameResource
    {
        [SerializeField]
        private Text _text;

        public string Text
        {
            get
            {
                return _text != null ? _text.text : string.Empty;
            }

            set
            {
                if (_text != null)
                {
                    _text.text = value;
                }
            }
        }
    }
}
