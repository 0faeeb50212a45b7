/*
 * Factory contract whose Create returns a GameLootFrame.
 */
using UnityEngine;

namespace Garrolor.Game
{
    public interface ILootFrameCreator
    {
        GameLootFrame Create();
    }
}
