/*
 * Finds the GameUiController on the given content root, initializes it with the init data and
 * returns it as the game UI.
 */
using PrineFen.Foundation;
using UnityEngine;

namespace Garrolor.Game
{
    public static class GameUiRoot
    {
        public static IGameUi CreateGameUiController(GameObject contentRootGo, GameUiInitData initData)
        {
            GameUiController uiManager = contentRootGo.GetComponent<GameUiController>();
            uiManager.Initialize(initData);
            return uiManager;
        }
    }
}
