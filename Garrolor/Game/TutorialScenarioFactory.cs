/*
 * Abstract source of tutorial scenarios. Subclasses implement GetNextScenario from the stored game
 * info and scenario root, and the helpers search live game collections by predicate.
 */
using System;
using Foundation;
using Foundation.Tasks;

namespace Garrolor.Game
{
  internal abstract class TutorialScenarioFactory : ITutorialScenarioFactory
  {
    protected GameInfo _gameInfo;
    protected UnityEngine.GameObject _scenarioRoot;

    protected TutorialScenarioFactory(GameInfo gameInfo, UnityEngine.GameObject scenarioRootGo)
    {
      _scenarioRoot = scenarioRootGo;
      _gameInfo = gameInfo;
    }

    public abstract ITutorialScenario GetNextScenario(ITutorialHelpTools helpTools);

    /// <summary>
    /// Получает нужную группу среди всех 
    /// </summary>
    protected UnitGroup SelectGroup(int userId, Predicate<UnitGroup> condition)
    {
      // Returns the first group in collection order that belongs to userId and passes condition,
      // or null if none does. The condition is never called for other users' groups.
      var groups = _gameInfo.UnitManager.Groups;
      foreach (var group in groups) {
        if (group.UserId == userId && condition(group)) {
          return group;
        }
      }
      return null;
    }

    /// <summary>
    /// Получает бой по предикату
    /// </summary>
    protected UnitBattle SelectBattle(Predicate<UnitBattle> condition)
    {
      // Unlike the other helpers this one has no user filter. It returns the first match or null.
      var battleTasks = _gameInfo.TaskManager.Battles;
      foreach (var battle in battleTasks) {
        if (condition(battle)) {
          return battle;
        }
      }
      return null;
    }

    /// <summary>
    /// Получает строение юзера по предикату
    /// </summary>
    protected ITileBuilding SelectBuilding(int userId, Predicate<ITileBuilding> condition)
    {
      var buildings = _gameInfo.Map.Buildings;
      foreach (var building in buildings) {
        if (building.UserId == userId && condition(building)) {
          return building;
        }
      }
      return null;
    }
  }
}
