/*
 * Shows world info in a substate and starts play in that world for a chosen hero. OnPush pulls
 * WorldInfo, UserBankInfo and IGameResources out of its arguments, fills the behaviour with the
 * world, the bank's heroes and the first reward entry, and subscribes to the play button; OnPop
 * unsubscribes. Update refreshes the time-to-end label each frame and records whether the world is
 * over, and the play handler checks that flag before switching to the login substate.
 */
using PrineFen.Foundation;
using ServerApi;

namespace Garrolor.Game
{
	/// <summary>
	/// Represent substate for show info about world
	/// </summary>
	public class GarrolorWorldInfoSubstate : GarrolorSubstate<WorldInfoSubstateBehaviour>
	{
		private IServerApi _serverApi;
		private IGameResources _gameResources;
		private WorldInfo _worldInfo;
		private UserBankInfo _userBank;
		private bool _isWorldTimeOver;
		private int _currentHeroId;

		protected override void OnClose()
		{
			AppTools.StateManager.PopState();
		}

		protected override void OnPush(object[] args)
		{
			base.OnPush(args);
			// Arguments are matched by type, so their order is free; a later argument of the same
			// type replaces an earlier one.
			foreach (var arg in args)
			{
				if (arg is WorldInfo)
					_worldInfo = arg as WorldInfo;
				else if (arg is UserBankInfo)
					_userBank = arg as UserBankInfo;
				else if (arg is IGameResources)
					_gameResources = arg as IGameResources;
			}
			if (_worldInfo == null || _userBank == null || _gameResources == null)
				throw new System.Exception("WorldInfo, UserBankInfo and IGameResources are expected as substate arguments");

			SubstateBehaviour.Initialize(_worldInfo, _userBank.Heroes);
			// Only the first reward entry is shown; a null or empty reward array adds no rewards.
			if (_worldInfo.Rewards != null && _worldInfo.Rewards.Length > 0)
			{
				var reward = _worldInfo.Rewards[0];
				var rewardInfo = reward.Rewards;
				for (var j = 0; j < rewardInfo.Resources.Count; j++)
				{
					var resource = rewardInfo.Resources[j];
					SubstateBehaviour.AddReward(_gameResources.GetResourceIcon(resource.Type), resource.Value.ToString());
				}
				if (rewardInfo.Rating > 0)
					SubstateBehaviour.AddReward(_gameResources.RatingIcon, rewardInfo.Rating.ToString());
				if (rewardInfo.Xp > 0)
					SubstateBehaviour.AddReward(_gameResources.XpIcon, rewardInfo.Xp.ToString());
			}
			
			SubstateBehaviour.PlayButtonClicked += OnPlayButtonClicked;
		}

		protected override void OnPop()
		{
			base.OnPop();
			SubstateBehaviour.PlayButtonClicked -= OnPlayButtonClicked;
		}
		
		protected override void OnInitDependencies()
		{
			base.OnInitDependencies();
			_serverApi = this.ResolveDependency<IServerApi>();
		}
		
		private void Update()
		{
			if (SubstateBehaviour != null)
			{
				var timeToEnd = GameHelpers.GetTimeToEndOfWorld(_worldInfo);
				var formatedTimeSpan = GameLogic.MessageHelpers.GetFormattedTimeSpan(System.TimeSpan.FromSeconds(timeToEnd));
				SubstateBehaviour.UpdateTimeToEnd(formatedTimeSpan);
				// Only an exact zero marks the world as over; OnPlayButtonClicked reads this flag.
				_isWorldTimeOver = timeToEnd == 0;
			}
		}
		
		private void OnPlayButtonClicked(int heroId)
		{
			if (!_isWorldTimeOver)
			{
				_currentHeroId = heroId;
				PlayNewWorld();
			}
			else
			{
				AppTools.MessageBox("new_world.world_over", "new_world.title", PopupMessageTypeId.Error);
			}
		}

		private void PlayNewWorld()
		{
			// Uses _serverApi resolved in OnInitDependencies, and passes the world's URL and the
			// chosen hero as the single initial hero.
			StateManager.SetState<GarrolorLoginSubstate>(_gameResources, new GarrolorLoginSubstate.PushParams
			{
				ServerId = _serverApi.ServerId,
				ServerUrl = _worldInfo.Url,
				InitialHeroes = new[] { _currentHeroId }
			});
		}
	}
}
