/*
 * Carries the camera, player info and shared UI that are passed to a game UI's Initialize.
 */
using UnityEngine;

namespace Garrolor.Game
{
    public struct GameUiInitData
    {
        public Camera MainCamera;
        public IUserInfo Player;
        public ISharedGameUi SharedUi;
    }
}
