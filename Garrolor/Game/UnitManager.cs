/*
 * Owns the group and hero collections, syncs both from one snapshot in a fixed order, and signals
 * once both are done.
 */
using System;
using System.Linq;

namespace Garrolor.Game
{
	public sealed class UnitManager : IDisposable
	{
		public UnitGroupManager Groups { get; }
		public HeroInfoCollection Heroes { get; }

		public event EventHandler CollectionSynced;

		internal UnitManager()
		{
			Groups = new UnitGroupManager(this);
			Heroes = new HeroInfoCollection(this);
		}

		// Groups first: a hero joins the group it names.
		public void Sync(UnitManagerData data, long timestamp)
		{
			Groups.Sync(data.Groups.Values.ToArray(), timestamp);
			Heroes.Sync(data.Heroes.Values.ToArray(), timestamp);
			CollectionSynced?.Invoke(this, EventArgs.Empty);
		}

		public void Dispose()
		{
			// Heroes are disposed before groups, the reverse of the sync order.
			Heroes.Dispose();
			Groups.Dispose();
		}
	}
}
