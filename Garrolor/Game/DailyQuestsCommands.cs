/*
 * Collects daily quest rewards and syncs the quest list with the server. Each public method starts
 * a coroutine and returns it wrapped by UnityUtility.CreateWaitObject, so callers can wait for it.
 * Input checks run synchronously and throw before any request is sent. A successful global
 * collection replaces Rewards with an empty ResourceArray, which makes later global collections
 * throw.
 */
namespace Garrolor.Game {
  using System;
  using System.Collections;
  using PrineFen.Foundation;
  using PrineFen.Foundation.Unity;

  internal class DailyQuestsCommands : UnityMonoBehaviour, IGameCommands_DailyQuests {
    IServerApi _serverApi;
    GameInfo _gameInfo;
    
    public void Initialize(GameInfo gameInfo) {
      this._serverApi = this.ResolveDependency<IServerApi>();
      this._gameInfo = gameInfo;
    }
    
    public IAsyncWaitHandle CollectDailyQuestReward(IDailyQuestInstance quest) {
      if (quest == null) {
        throw new ArgumentNullException("quest");
      }
      // A quest must have reached its target and must not already be completed. For example,
      // progress 3/5 throws, while 5/5 with IsCompleted false proceeds.
      if (quest.CurrentProgress != quest.TargetProgress) {
        throw new InvalidOperationException(string.Format("Quest {0} is not completed! Progress: {1}/{2}", quest.Id, quest.CurrentProgress, quest.TargetProgress));
      }
      if (quest.IsCompleted) {
        throw new InvalidOperationException(string.Format("Quest {0} is completed!", quest.Id));
      }
      return UnityUtility.CreateWaitObject(this, this.StartCoroutine(this.CollectDailyQuestRewardInternal(quest)));
    }

    public IAsyncWaitHandle CollectDailyQuestGlobalReward() {
      var dailyQuests = this._gameInfo.DailyQuests;
      // Every quest must be completed, for example 4/4; 3/4 throws.
      if (dailyQuests.CompletedQuests != dailyQuests.Count) {
        throw new InvalidOperationException(string.Format("Global reward cannot be collected! Progress: {0}/{1}", dailyQuests.CompletedQuests, dailyQuests.Count));
      }
      // Empty rewards mean the global reward was already taken, because a successful collection
      // resets them.
      if (dailyQuests.Rewards.IsEmpty) {
        throw new InvalidOperationException("Global reward is already collected!");
      }
      return UnityUtility.CreateWaitObject(this, this.StartCoroutine(this.CollectDailyQuestGlobalRewardInternal()));
    }

    public IAsyncWaitHandle Sync() {
      return UnityUtility.CreateWaitObject(this, this.StartCoroutine(this.SyncInternal()));
    }

    IEnumerator CollectDailyQuestRewardInternal(IDailyQuestInstance quest) {
      var request = this._serverApi.CollectDailyQuestReward(quest.Id);
      yield return request.WaitHandle;
      if (request.IsCompletedSuccessfully) {
        this._gameInfo.DailyQuests.AddOrUpdate(request.Result, request.Timestamp);
      }
    }

    IEnumerator CollectDailyQuestGlobalRewardInternal() {
      var request = this._serverApi.CollectDailyQuestGlobalReward();
      yield return request.WaitHandle;
      if (request.IsCompletedSuccessfully) {
        this._gameInfo.DailyQuests.Rewards = new ResourceArray();
      }
    }

    IEnumerator SyncInternal() {
      // daily quests are not available in these worlds 
      var worldType = this._gameInfo.World.Type;
      var userState = this._gameInfo.Player.State;
      // The server is asked only when the world is neither Arena nor Tavern and the player's state
      // is Regular.
      if (worldType != WorldTypeId.Arena && worldType != WorldTypeId.Tavern && userState == UserStateId.Regular) {
        var request = this._serverApi.GetDailyQuests();
        yield return request.WaitHandle;
        if (request.IsCompletedSuccessfully) {
          this._gameInfo.DailyQuests.Sync(request.Result, request.Timestamp);
        }
      } else {
        // In the other cases the coroutine yields once and ends without a request, leaving the
        // quest list unchanged.
        yield return null;
      }
    }
  }
}
