/*
 * Creates an "AutoBattleView" child under the given root object, hands it the battle, game info,
 * resources and scene object manager, and returns it as the auto-battle view.
 */
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    public static class GameBattleRoot
    {
        public static IAutoBattleView InitializeAutoBattle(GameObject rootGo, UnitBattle battle, GameInfo gameInfo, IGameResources gameResources, IAutoBattleSceneObjectManager sceneObjectsManager)
        {
            var autoBattleView = rootGo.CreateChild("AutoBattleView").AddComponent<AutoBattleView>();
            autoBattleView.Initialize(battle, gameInfo, gameResources, sceneObjectsManager);
            return autoBattleView;
        }
    }
}
