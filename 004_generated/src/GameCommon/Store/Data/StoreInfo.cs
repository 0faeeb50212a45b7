namespace Garrolor.Game
{
	public sealed class StoreInfo
	{
		public StoreItem[] Items { get; set; }
	}

	public sealed class StoreItem
	{
		public string ProductId { get; set; }
		public StoreItemId PurchaseItem { get; set; }
		public ResourceTypeId ResourceType { get; set; }
		public int ResourceAmount { get; set; }
		public int ResourceBonusAmount { get; set; }
		public StoreItemTagId Tag { get; set; }
		public int SalePercents { get; set; }
		public int SaleTimeout { get; set; }
	}

	public sealed class StoreOrderId
	{
		public string Result { get; set; }
	}

	public sealed class StoreResult
	{
		public StoreErrorId Result { get; set; }
	}

	public sealed class WorkerStoreInfo
	{
		public WorkerStoreItem[] Items { get; set; }
	}

	public sealed class WorkerStoreItem
	{
		public string Id { get; set; }
		public WorkerStoreItemStatusId Status { get; set; }
		public bool Enabled { get; set; }
		public bool Sale { get; set; }
		public int Timeout { get; set; }
	}
}
