using System;
using UnityEngine;
using UnityEngine.UI;

namespace Garrolor.Game
{
    /// <summary>The controls of a characteristic that a dialog fills itself.</summary>
    [Serializable]
    public class CharacteristicUiData
    {
        /// <summary>
        /// Fields are assigned in the inspector. Serializable lets a component hold this class as
        /// one field.
        /// </summary>
        public GameObject Root;
        public Image Icon;
        public Text DescriptionText;
        public Text ValueText;
        public Text NextLevelValueText;
    }
}
