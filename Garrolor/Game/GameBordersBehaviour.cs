/*
 * Tile borders resource whose only addition is the type name "Borders".
 */
namespace Garrolor.Game
{
    using UnityEngine;

    using Resources;

    public class GameBordersBehaviour : GameResourceBehaviour, ITileBordersResource
    {
        public override string TypeName
        {
            get { return "Borders"; }
        }
    }
}
