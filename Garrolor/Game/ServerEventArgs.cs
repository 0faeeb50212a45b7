/*
 * Defines event argument types for server events: a collected bonus chest with its rewards, a
 * disconnect with its reason, and a finished world with its winner, the player and the player's
 * rewards. Constructors are internal, so only this assembly creates them. Properties have private
 * setters, so their values are fixed once constructed.
 */
namespace Garrolor.Game {
  using System;
  using PrineFen.Foundation;

  public class BonusChestCollectedEventArgs : EventArgs {
    public IBonusChest BonusChest { get; private set; }
    public RewardInfo Rewards { get; private set; }
    internal BonusChestCollectedEventArgs(IBonusChest bonusChest, RewardInfo rewards) {
      this.BonusChest = bonusChest;
      this.Rewards = rewards;
    }
  }

  public class DisconnectFromServerEventArgs : EventArgs {

    public string Reason { get; private set; }
    internal DisconnectFromServerEventArgs(string reason) {
      this.Reason = reason;
    }
  }

  public class WorldFinishedEventArgs : EventArgs {
    public IUserInfo Winner { get; private set; }
    public IUserInfo Player { get; private set; }
    public RewardInfo RewardsForPlayer { get; private set; }
    internal WorldFinishedEventArgs(IUserInfo winner, IUserInfo player, RewardInfo rewardsForPlayer) {
      this.Winner = winner;
      this.Player = player;
      this.RewardsForPlayer = rewardsForPlayer;
    }
  }
}
