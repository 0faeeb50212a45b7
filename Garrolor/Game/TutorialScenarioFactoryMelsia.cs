/*
 * Chooses the next tutorial scenario from the current game state by checking conditions in a fixed
 * priority order. The first condition that matches adds the matching scenario component to the
 * scenario root GameObject, initializes it, and returns it. When nothing matches, the result is
 * null. The only state this factory keeps is _isUserNameChanged, which makes the name-entry
 * scenario appear at most once per factory instance.
 */
using UnityEngine;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using Garrolor.Game.Controllers;
using Garrolor.Game;

namespace Garrolor.Game
{
	class TutorialScenarioFactoryMelsia : TutorialScenarioFactory
	{
		#region Fields

		private bool _isUserNameChanged;

		#endregion
		
		#region Constructors

		public TutorialScenarioFactoryMelsia(GameInfo gameInfo, GameObject scenarioRootGo)
			: base(gameInfo, scenarioRootGo)
		{
		}

		#endregion

		#region Public methods

		public override ITutorialScenario GetNextScenario(ITutorialHelpTools helpTools)
		{
			// The first check looks for a group with owner id -1 exactly two tiles from the
			// capital. If found, the tower chosen is the player's building adjacent to both the
			// capital and that group.
			UnitGroup targetGroup = SelectGroup(-1, group => TileHelpers.GetTileDistance(group.Position, _gameInfo.Map.CapitalTileId) == 2);
			
			if (targetGroup != null)
			{
				ITileBuilding tower = SelectBuilding(_gameInfo.Player.Id, building => 
					TileHelpers.GetTileDistance(_gameInfo.Map.CapitalTileId, building.Position) == 1 &&
					TileHelpers.GetTileDistance(targetGroup.Position, building.Position) == 1);
				TileId entrancePivot = GetEntrancePivot();

				AttackWithBanditsOnWatchtowerTutorialScenario scenario = _scenarioRoot.AddComponent<AttackWithBanditsOnWatchtowerTutorialScenario>();
				scenario.Initialize(helpTools, targetGroup, tower, entrancePivot, _gameInfo);
				return scenario;
			}

			// The next check needs a group with owner id -1 next to the capital and a player group
			// holding a Wizard. If no Wizard group exists, the code falls through to the later
			// checks.
			UnitGroup hostileGroup = SelectGroup(-1, group => TileHelpers.GetTileDistance(group.Position, _gameInfo.Map.CapitalTileId) == 1);
			
			if (hostileGroup != null)
			{
				targetGroup = SelectGroup(_gameInfo.Player.Id, group => group.ContainsUnit(UnitTypeId.Wizard));
				
				if(targetGroup != null)
				{
					// A Wizard group already in the garrison leads to the capital-attack scenario;
					// otherwise the player is first taught to garrison it.
					if(targetGroup.IsInGarrison)
					{
						AttackWithBanditsOnCapitalTutorialScenario scenario = _scenarioRoot.AddComponent<AttackWithBanditsOnCapitalTutorialScenario>();
						scenario.Initialize(helpTools, hostileGroup, _gameInfo.Map.CapitalTile.Building, _gameInfo);
						return scenario;
					}
					else
					{
						MoveGroupToGarrisonTutorialScenario scenario = _scenarioRoot.AddComponent<MoveGroupToGarrisonTutorialScenario>();
						scenario.Initialize(helpTools, targetGroup);
						return scenario;
					}
				}
			}

			targetGroup = SelectGroup(_gameInfo.Player.Id, group => !group.IsInGarrison);
			
			// When every player group is in the garrison, a backup of 70 warriors is created at
			// the realm's capital.
			if (targetGroup == null)
			{
				UnitArray units = new UnitArray(new[] { new UnitTypeCountPair(UnitTypeId.Warrior, 70) });
				TileId position = _gameInfo.Player.Realm.CapitalPosition;
				int userId = _gameInfo.Player.Id;

				CreateBackupTutorialScenario scenario = _scenarioRoot.AddComponent<CreateBackupTutorialScenario>();
				scenario.Initialize(helpTools, userId, position, units);
				return scenario;
			}	

			targetGroup = _gameInfo.UnitManager.Groups.SelectOne(_gameInfo.Map.CapitalTileId);
			ITileBuilding neutralCamp = _gameInfo.Map.Buildings.GetBuilding(TileBuildingId.NeutralCamp, -1);
			// The neutral camp is taught only when a group stands on the capital tile and has no
			// task.
			if (neutralCamp != null && targetGroup != null && !targetGroup.IsTaskAssigned)
			{
				GoAndDefeatNeutralCampTutorialScenario scenario = _scenarioRoot.AddComponent<GoAndDefeatNeutralCampTutorialScenario>();
				scenario.Initialize(helpTools, targetGroup, neutralCamp);
				return scenario;
			}

			// A group qualifies if it is moving or still in battle, or if it is idle on a tile
			// adjacent to the neutral camp. A battle counts when it is in progress or its
			// preparation has not ended.
			targetGroup = SelectGroup(_gameInfo.Player.Id, group =>
			{
				if (group.IsTaskAssigned)
				{
					UnitTask task = group.Task;
					var isMoving = task.Type == UnitTaskTypeId.Goto;
					// The cast to UnitBattle is reached only when the task is a Battle not in
					// Progress, because of short-circuit evaluation.
					var isStayingInBattle = task.Type == UnitTaskTypeId.Battle && (task.Status == TaskStatusId.Progress || !(task as UnitBattle).PreparationEnded);
					return isMoving || isStayingInBattle;
				}
				else if (neutralCamp != null)
				{
					int d = TileHelpers.GetTileDistance(group.Position, neutralCamp.Position);
					return d == 1;
				}
				return false;
			});
			if (targetGroup != null && neutralCamp != null)
			{
				BattleWithNeutralCampTutorialScenario scenario = _scenarioRoot.AddComponent<BattleWithNeutralCampTutorialScenario>();
				scenario.Initialize(helpTools, targetGroup, neutralCamp, _gameInfo.Player);
				return scenario;
			}

			if (!_isUserNameChanged)
			{
				EnterYourNameAndFinishTutorialScenario scenario = _scenarioRoot.AddComponent<EnterYourNameAndFinishTutorialScenario>();
				scenario.Initialize(helpTools, _gameInfo.Player);
				// Set on return so later calls skip this branch and fall through to null.
				_isUserNameChanged = true;
				return scenario;
			}

			return null;
		}

		#endregion
		
		#region Non-Public methods


		#endregion

		/// <summary>
		/// Starts from the capital's X and Y and scans every building. A building replaces both
		/// values when its X is not larger and its Y is not smaller than the current pair. For
		/// example, with the capital at (5,5) and buildings at (4,6), (3,4), (2,7) in that order,
		/// the result goes to (4,6), skips (3,4) because its Y is smaller, then ends at (2,7). The
		/// result can depend on the order in which the collection is enumerated.
		/// </summary>
		private TileId GetEntrancePivot()
		{
			short nearestDistToCapital = _gameInfo.Map.CapitalTileId.X;
			short farestDistToCapitalRow = _gameInfo.Map.CapitalTileId.Y;
			ITileBuildingCollection buildings = _gameInfo.Map.Buildings;

			foreach (ITileBuilding building in buildings)
			{
				TileId tileId = building.Position;
				if (tileId.X <= nearestDistToCapital && 
					tileId.Y >= farestDistToCapitalRow)
				{
					nearestDistToCapital = tileId.X;
					farestDistToCapitalRow = tileId.Y;
				}
			}

			return new TileId(nearestDistToCapital, farestDistToCapitalRow);
		}
	}
}
