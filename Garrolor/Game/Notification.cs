/*
 * Models the notifications a user receives: plain messages, diplomacy offers, battle results and
 * stopped routes. Each is a remote object over its data record, which SyncState replaces, and it
 * is exposed through a read-only interface. NotificationCollection builds its objects through a
 * factory given at construction, so one generic collection serves every kind. NotificationManager
 * owns one collection per kind and disposes all four together.
 */
using System;
using System.Collections.Generic;

namespace Garrolor.Game
{
	public interface ITextNotification : IRemoteObjectInstance
	{
		long CreateTimestamp { get; }
		string Subject { get; }
		string Text { get; }
		string[] TextArguments { get; }
		int SenderUserId { get; }
		int RecipientUserId { get; }
		bool IsSystem { get; }
	}

	public interface IDiplomacyOffer : ITextNotification
	{
		OfferStatusId OfferStatus { get; }
		UserRelationTypeId OfferRelation { get; }
		UserRelationTypeId PreviousRelation { get; }
	}

	public interface IBattleResultInfo : ITextNotification
	{
		TileId Position { get; }
		int AttackerUserId { get; }
		string AttackerUserName { get; }
		int DefenderUserId { get; }
		string DefenderUserName { get; }
		BattleResult Result { get; }
	}

	public interface IStoppedRouteInfo : ITextNotification
	{
		TileId ObstaclePosition { get; }
		UnitRouteStopReasonId StopReason { get; }
	}

	// A message, diplomacy offer, battle result or stopped route sent to a user.
	public class Notification<TData> : RemoteObject, ITextNotification where TData : NotificationData
	{
		private TData _data;
		/// <summary>
		/// Subclasses read their extra fields through Data, so they see the record from the latest
		/// sync.
		/// </summary>
		protected TData Data { get { return _data; } }

		/// <summary>
		/// Every getter reads straight from the current record, so a sync changes them all at once.
		/// </summary>
		public long CreateTimestamp { get { return _data.CreateTime; } }
		public string Subject { get { return _data.Subject; } }
		public string Text { get { return _data.Text; } }
		public string[] TextArguments { get { return _data.TextArgs; } }
		public int SenderUserId { get { return _data.SenderUserId; } }
		public int RecipientUserId { get { return _data.RecipientUserId; } }
		/// <summary>
		/// A sender id of 0 marks a system message, which MessageNotificationBehaviour formats with
		/// the message's own arguments.
		/// </summary>
		public bool IsSystem { get { return _data.SenderUserId == 0; } }

		public Notification(TData data, long timestamp)
			: base(data, timestamp)
		{
			_data = data;
		}

		protected override void SyncState(IRemoteObjectProxy data)
		{
			// The incoming record must be a TData; any other type makes the cast throw.
			_data = (TData)data;
		}
	}

	public sealed class DiplomacyOffer : Notification<DiplomacyOfferData>, IDiplomacyOffer
	{
		public OfferStatusId OfferStatus { get { return Data.Status; } }
		public UserRelationTypeId OfferRelation { get { return Data.Type; } }
		public UserRelationTypeId PreviousRelation { get { return Data.PrevType; } }

		public DiplomacyOffer(DiplomacyOfferData data, long timestamp)
			: base(data, timestamp)
		{
		}
	}

	public sealed class BattleResultInfo : Notification<BattleResultInfoData>, IBattleResultInfo
	{
		public TileId Position { get { return Data.Position; } }
		public int AttackerUserId { get { return Data.AttackerUserId; } }
		public string AttackerUserName { get { return Data.AttackerUserName; } }
		public int DefenderUserId { get { return Data.DefenderUserId; } }
		public string DefenderUserName { get { return Data.DefenderUserName; } }
		public BattleResult Result { get { return Data.Result; } }

		public BattleResultInfo(BattleResultInfoData data, long timestamp)
			: base(data, timestamp)
		{
		}
	}

	public sealed class StoppedRouteInfo : Notification<StoppedRouteInfoData>, IStoppedRouteInfo
	{
		public TileId ObstaclePosition { get { return Data.ObstaclePosition; } }
		public UnitRouteStopReasonId StopReason { get { return Data.StopReason; } }

		public StoppedRouteInfo(StoppedRouteInfoData data, long timestamp)
			: base(data, timestamp)
		{
		}
	}

	public interface IDiplomacyOfferCollection : IEnumerable<IDiplomacyOffer>
	{
	}

	public class NotificationCollection<T, TData> : RemoteObjectCollection<T, TData>
		where T : class, ITextNotification
		where TData : NotificationData
	{
		private readonly Func<TData, long, T> _factory;

		/// <summary>
		/// The factory chooses the concrete class; for example, the battle result collection turns
		/// each BattleResultInfoData into a BattleResultInfo.
		/// </summary>
		internal NotificationCollection(Func<TData, long, T> factory)
			: base(64)
		{
			_factory = factory;
		}

		// Nothing marks a notification read: the ones the mailbox still holds are new.
		public int NewCount { get { return Count; } }

		protected override T CreateObject(TData data, long timestamp)
		{
			return _factory(data, timestamp);
		}

		/// <summary>
		/// Removes the ids one by one through the base collection's Remove.
		/// </summary>
		public void Remove(int[] ids)
		{
			foreach (int id in ids)
			{
				Remove(id);
			}
		}
	}

	public sealed class DiplomacyOfferCollection : NotificationCollection<IDiplomacyOffer, DiplomacyOfferData>, IDiplomacyOfferCollection
	{
		/// <summary>
		/// Diplomacy offers get their own sealed class so that they can be handed out as
		/// IDiplomacyOfferCollection.
		/// </summary>
		internal DiplomacyOfferCollection()
			: base((d, t) => new DiplomacyOffer(d, t))
		{
		}
	}

	public sealed class NotificationManager : IDisposable
	{
		/// <summary>
		/// Messages use the generic Notification class because they add nothing to the shared
		/// fields.
		/// </summary>
		public NotificationCollection<ITextNotification, MessageInfoData> Messages { get; }
			= new NotificationCollection<ITextNotification, MessageInfoData>((d, t) => new Notification<MessageInfoData>(d, t));
		public DiplomacyOfferCollection DiplomacyOffers { get; } = new DiplomacyOfferCollection();
		public NotificationCollection<IBattleResultInfo, BattleResultInfoData> BattleResults { get; }
			= new NotificationCollection<IBattleResultInfo, BattleResultInfoData>((d, t) => new BattleResultInfo(d, t));
		public NotificationCollection<IStoppedRouteInfo, StoppedRouteInfoData> StoppedRoutes { get; }
			= new NotificationCollection<IStoppedRouteInfo, StoppedRouteInfoData>((d, t) => new StoppedRouteInfo(d, t));

		/// <summary>
		/// Disposes the four collections in the order they are declared.
		/// </summary>
		public void Dispose()
		{
			Messages.Dispose();
			DiplomacyOffers.Dispose();
			BattleResults.Dispose();
			StoppedRoutes.Dispose();
		}
	}
}
