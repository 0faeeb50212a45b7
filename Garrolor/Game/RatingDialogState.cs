/*
 * Drives a popup rating table that pages player rankings from the server in blocks of 32, either
 * for the current realm or globally, as chosen by the PushParams that OnPush requires.
 * OnLevelLoaded fills in the player's own row and the captions, then loads the first page by
 * calling the same handler that the view fires when its scroll reaches the bottom. That handler
 * runs at most one request coroutine at a time. Each successful page advances the offset, and a
 * short or failed page marks the table as complete. In realm mode, world rewards are inserted as
 * panels ahead of the place ranges they cover, using a reward cursor that persists across pages.
 */
using System;
using System.Collections;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
    public class RatingDialogState : GarrolorState
	{
		public class PushParams
		{
			public RatingDialogViewModeId ViewMode;
		}

		/// <summary>
		/// Page size for each server request; a page that returns fewer rows than this is taken as
		/// the end of the table.
		/// </summary>
		const int _ratingRequestStep = 32;

		IUserInfo _player;
		IServerApi _serverApi;
		GameInfo _gameInfo;

		RatingDialogBehaviour _stateBehaviour;
		Coroutine _ratingRequestRoutine;
		PushParams _pushParams;
		WorldReward[] _worldRewars;
		/// <summary>
		/// Number of rows received so far, used both as the next request offset and to turn a row's
		/// index within a page into a 1-based place, e.g. offset 32 and index 0 give place 33.
		/// </summary>
		int _lastRequestedIndex;
		/// <summary>
		/// Index into _worldRewars of the reward band being filled; it reaches Length + 1 once the
		/// extra panel after the last band is added, after which rows are added without reward
		/// checks.
		/// </summary>
		int _rewardIndex;
		bool _isAllRatingTableLoaded;
		/// <summary>
		/// Reward index whose panel was added last, so a band that spans two pages gets its panel
		/// only once.
		/// </summary>
		int _lastAddedRewardIndex = -1;

		public override PrineFen.Foundation.StatePresentationModeId PresentationMode
		{
			get { 
				return PrineFen.Foundation.StatePresentationModeId.Popup; 
			}
		}

		protected override void OnInitDependencies()
		{
			base.OnInitDependencies();

			_serverApi = ResolveDependency<IServerApi>();
		}

		protected override void OnPush(params object[] args)
		{
			base.OnPush(args);

			foreach (var arg in args)
			{
				if (arg is PushParams)
				{
					_pushParams = arg as PushParams;
					break;
				}
			}

			if (_pushParams == null)
			{
				throw new Exception("RatingDialogState.PushParams is expected as a state argument");
			}

			if (_pushParams.ViewMode == RatingDialogViewModeId.Realm)
			{
				_gameInfo = GameInfo.Instance;
				_player = _gameInfo.Player;
				_worldRewars = _gameInfo.World.Rewards;
			}
			else
			{
				_player = GameInfo.GlobalPlayer;
			}
		}

		protected override void OnPop()
		{
			base.OnPop();

			_stateBehaviour.RatingScrollReachedBottom -= OnRatingScrollReachedBottom;

			_player = null;
			_serverApi = null;
			_pushParams = null;

			_ratingRequestRoutine = null;
			_worldRewars = null;
			_gameInfo = null;
		}

		protected override void OnLevelLoaded()
		{
			base.OnLevelLoaded();

			int rating = 0;
			int rank = 0;
			_stateBehaviour = ContentManager.GetComponent<RatingDialogBehaviour>();
			_stateBehaviour.RatingScrollReachedBottom += OnRatingScrollReachedBottom;

			if (_pushParams.ViewMode == RatingDialogViewModeId.Realm)
			{
				rating = _player.Realm.Rating;
				rank = _player.Realm.Rank;
				_stateBehaviour.SetCaption(GameInfo.Instance.World.Name);
			}
			else
			{
				rating = _player.GlobalRating;
				rank = _player.GlobalRank;
				_stateBehaviour.SetCaption("rating_dialog.caption".Localized());
				_stateBehaviour.SetTableSubcaption("rating_dialog.global_table_subcaption".Localized());
			}

			UserRankInfo playerRankInfo = new UserRankInfo()
			{
				AvatarId = _player.AvatarId,
				Level = _player.Level.Level,
				Name = _player.Name,
				Rating = rating,
				PvpRating = _player.PvpRating,
				UserId = _player.Id, 
				Rank = rank
			};

			_stateBehaviour.AddPlayerRatingInfo(_pushParams.ViewMode, rank, playerRankInfo, GameResources.UserAvatars[_player.AvatarId]);
			_stateBehaviour.SetupTableCaption(_pushParams.ViewMode);
			// Loads the first page; later pages come from the view's scroll-to-bottom event.
			OnRatingScrollReachedBottom();
		}

		void Update()
		{
			if (_stateBehaviour != null && _pushParams != null && _pushParams.ViewMode == RatingDialogViewModeId.Realm)
			{
				string leftTime = MessageHelpers.GetLocalizedTimeToEndOfWorld(_gameInfo.World);
				string caption = string.Format("rating_dialog.realm_rating_subcaption".Localized(), leftTime);
				_stateBehaviour.SetTableSubcaption(caption);
			}
		}

		IEnumerator GetRatingRequestRoutine()
		{
			if (_stateBehaviour != null && !_isAllRatingTableLoaded)
			{
				_stateBehaviour.SetWaitingAnimationActive(true);

				var request = GenerateRequest();
				yield return request.WaitHandle;

				if (request.IsCompletedSuccessfully)
				{
					UserRankInfo[] requestResult = request.Result.Objects;
					int loadedDataCount = requestResult.Length;

					int ratingTableIndex = 0;
					while (ratingTableIndex < loadedDataCount)
					{
						// Example with bands ending at places 3 and 10: the first page adds band
						// 0's panel and rows 1–3, then band 1's panel and rows 4–10, then one
						// extra panel when _rewardIndex equals Length, then rows 11–32 through the
						// plain branch.
						if (_pushParams.ViewMode == RatingDialogViewModeId.Realm && _worldRewars != null && _rewardIndex <= _worldRewars.Length)
						{
							if (_rewardIndex < _worldRewars.Length)
							{
								var currentReward = _worldRewars[_rewardIndex];
								int place = _lastRequestedIndex + ratingTableIndex + 1;

								AddReward(currentReward);

								while (place <= currentReward.MaxPlace && ratingTableIndex < loadedDataCount)
								{
									AddRatingTableElement(requestResult[ratingTableIndex], ratingTableIndex);

									if (place == currentReward.MaxPlace)
									{
										_rewardIndex++;
									}

									place++;
									ratingTableIndex++;
								}
							}
							else if (_rewardIndex == _worldRewars.Length)
							{
								_stateBehaviour.AddRewardPanel();
								_rewardIndex++;
							}
						}
						else
						{
							AddRatingTableElement(requestResult[ratingTableIndex], ratingTableIndex);
							ratingTableIndex++;
						}
					}

					// Advanced only after the loop, because AddRatingTableElement computes places
					// from the old offset.
					_lastRequestedIndex += loadedDataCount;

					_isAllRatingTableLoaded = loadedDataCount < _ratingRequestStep;
				}
				else
				{
					_isAllRatingTableLoaded = true;
				}

				// Clearing the handle lets the next scroll-to-bottom event start another request.
				_ratingRequestRoutine = null;
				_stateBehaviour.SetWaitingAnimationActive(false);
			}
		}
		
		void OnRatingScrollReachedBottom()
		{
			if (_ratingRequestRoutine == null && _stateBehaviour != null && !_isAllRatingTableLoaded)
			{
				_ratingRequestRoutine = StartCoroutine(GetRatingRequestRoutine());
			}
		}

		IServerRequest<ServerApiData.DataArray<UserRankInfo>> GenerateRequest()
		{
			if (_pushParams.ViewMode == RatingDialogViewModeId.Realm)
			{
				return _serverApi.GetRealmRatingInfo(_lastRequestedIndex, _ratingRequestStep);
			}

			return _serverApi.GetGlobalRatingInfo(_lastRequestedIndex, _ratingRequestStep);
		}

		void AddReward(WorldReward currentReward)
		{
			if (_lastAddedRewardIndex != _rewardIndex)
			{
				if (currentReward.MaxPlace > 0)
				{
					RewardInfo info = currentReward.Rewards;
					RatingRewardsBehaviour behaviour = _stateBehaviour.AddRewardPanel();

					for (int rsCnt = 0; rsCnt < info.Resources.Count; rsCnt++)
					{
						var resource = info.Resources[rsCnt];
						behaviour.AddReward(GameResources.GetResourceIcon(resource.Type), resource.Value.ToString());
					}

					if (info.Rating > 0)
					{
						behaviour.AddReward(GameResources.RatingIcon, info.Rating.ToString());
					}

					if (info.Xp > 0)
					{
						behaviour.AddReward(GameResources.XpIcon, info.Xp.ToString());
					}

					_lastAddedRewardIndex = _rewardIndex;
				}
				else
				{
					_rewardIndex++;
				}
			}
		}

		void AddRatingTableElement(UserRankInfo rankInfo, int ratingTableIndex)
		{
			int place = _lastRequestedIndex + ratingTableIndex + 1;
			var avatar = GameResources.UserAvatars[rankInfo.AvatarId];
			var isPlayer = rankInfo.UserId == _player.Id;

			_stateBehaviour.AddUserRatingInfo(_pushParams.ViewMode, place, rankInfo, avatar, isPlayer);
		}
	}
}
