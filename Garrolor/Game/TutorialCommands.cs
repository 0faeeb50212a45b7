/*
 * Calls the tutorial-only server endpoints for battles, unit groups, routes and finishing the
 * world, each as a coroutine. CreateBattle and ResumePausedBattle start the work and return
 * nothing; the other commands wrap the coroutine in an IAsyncWaitHandle so that tutorial scripts
 * can wait on it. Battle and route creation use paired Begin and End calls on UnitGroup so that
 * the local task is committed only when the server succeeds. The remaining requests add or update
 * state only after a successful response.
 */
using System;
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
	internal class TutorialCommands : UnityMonoBehaviour, IGameCommands_Tutorial
	{
		private IServerApi _serverApi;
		private GameInfo _gameInfo;

		public void Initialize(GameInfo gameInfo)
		{
			_serverApi = ResolveDependency<IServerApi>();
			_gameInfo = gameInfo;
		}

		public void CreateBattle(int groupId, TileId targetPosition)
		{
			StartCoroutine(CreateBattleInternal(groupId, targetPosition, false));
		}

		public IAsyncWaitHandle CreatePausedBattle(int groupId, TileId targetPosition)
		{
			return UnityUtility.CreateWaitObject(this, StartCoroutine(CreateBattleInternal(groupId, targetPosition, true)));
		}

		public void ResumePausedBattle(int battleId)
		{
			StartCoroutine(ResumePausedBattleInternal(battleId));
		}

		public IAsyncWaitHandle CreateUnitGroup(int userId, UnitArray units, TileId position)
		{
			return UnityUtility.CreateWaitObject(this, StartCoroutine(CreateUnitGroupInternal(userId, units, position)));
		}

		public IAsyncWaitHandle CreateRoute(UnitGroup group, TileId[] path)
		{
			if (group == null) throw new ArgumentNullException("group");
			if (path == null) throw new ArgumentNullException("path");

			return UnityUtility.CreateWaitObject(this, StartCoroutine(CreateRouteRequest(group, path)));
		}

		public IAsyncWaitHandle FinishWorld()
		{
			return UnityUtility.CreateWaitObject(this, StartCoroutine(FinishWorldInternal()));
		}
		
		private IEnumerator CreateBattleInternal(int groupId, TileId targetPosition, bool isPaused)
		{
			var group = _gameInfo.UnitManager.Groups.GetValue(groupId);
			// When a group stands on the target tile the battle begins against that group;
			// otherwise it begins against the tile position.
			var target = _gameInfo.UnitManager.Groups.SelectOne(targetPosition);
			var task = target == null ? group.BeginBattle(targetPosition, false) : group.BeginBattle(target, false);

			if (task != null)
			{
				// The pause flag only selects the endpoint; the rest of the flow is identical.
				var request = isPaused 
					? _serverApi.TutorialCreatePausedBattle(groupId, targetPosition)
					: _serverApi.TutorialCreateBattle(groupId, targetPosition);
				yield return request.WaitHandle;

				// EndBattle receives the success flag, and the battle task is recorded only when
				// it returns true.
				if (group.EndBattle(request.IsCompletedSuccessfully))
				{
					_gameInfo.TaskManager.Battles.Add(task, request.Result, request.Timestamp);
				}
			}
		}

		private IEnumerator ResumePausedBattleInternal(int battleId)
		{
			var request = _serverApi.TutorialResumePausedBattle(battleId);
			yield return request.WaitHandle;

			if (request.IsCompletedSuccessfully)
			{
				_gameInfo.TaskManager.Battles.AddOrUpdate(request.Result, request.Timestamp);
			}
		}

		private IEnumerator CreateUnitGroupInternal(int userId, UnitArray units, TileId position)
		{
			var request = _serverApi.TutorialCreateGroup(userId, position, units);
			yield return request.WaitHandle;

			if (request.IsCompletedSuccessfully)
			{
				// After success the returned group is added, or an existing entry is updated, with
				// the server timestamp.
				_gameInfo.UnitManager.Groups.AddOrUpdate(request.Result, request.Timestamp);
			}
		}

		private IEnumerator FinishWorldInternal()
		{
			// The world is marked finished before the request is sent, whatever the request's
			// outcome.
			_gameInfo.World.IsFinished = true;

			var request = _serverApi.TutorialFinishWorld();
			yield return request.WaitHandle;
		}

		private IEnumerator CreateRouteRequest(UnitGroup group, TileId[] path)
		{
			var task = group.BeginRoute(path);

			if (task != null)
			{
				// The server receives the path stored on the task by BeginRoute, not the raw
				// argument.
				var request = _serverApi.TutorialCreateRoute(group.Id, task.Path);
				yield return request.WaitHandle;

				if (group.EndRoute(request.IsCompletedSuccessfully))
				{
					// A successful response whose route Id is 0 is not recorded; the group's task
					// is cancelled instead.
					if (request.Result.Id != 0)
					{
						_gameInfo.TaskManager.Routes.Add(task, request.Result, request.Timestamp);
					}
					else
					{
						group.CancelTask();
					}
				}
			}
		}
	}
}
