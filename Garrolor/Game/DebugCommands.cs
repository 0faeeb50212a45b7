/*
 * Resolves the server API and app tools and stores the game info when initialized, and declares no
 * other members.
 */
namespace Garrolor.Game {
  using UnityEngine;
  using PrineFen.Foundation;
  using PrineFen.Foundation.Unity;

  internal class DebugCommands : UnityMonoBehaviour, IGameCommands_Debug {
    IServerApi _serverApi;
    IAppTools _appTools;
    GameInfo _gameInfo;
    public void Initialize(GameInfo gameInfo) {
      this._serverApi = this.ResolveDependency<IServerApi>();
      this._appTools = this.ResolveDependency<IAppTools>();
      this._gameInfo = gameInfo;
    }
  }
}
