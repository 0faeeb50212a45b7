/*
 * Further notification kinds on the shared base: a plain message adds nothing, a diplomacy offer
 * adds its status plus the new and previous relation types, and a battle result adds the tile,
 * both sides and the outcome.
 */
namespace Garrolor.Game
{
	public sealed class MessageInfoData : NotificationData
	{
	}

	public sealed class DiplomacyOfferData : NotificationData
	{
		public OfferStatusId Status { get; set; }
		public UserRelationTypeId Type { get; set; }
		public UserRelationTypeId PrevType { get; set; }
	}

	public sealed class BattleResultInfoData : NotificationData
	{
		public TileId Position { get; set; }
		public int AttackerUserId { get; set; }
		public string AttackerUserName { get; set; }
		public int DefenderUserId { get; set; }
		public string DefenderUserName { get; set; }
		public BattleResult Result { get; set; }
	}
}
