/*
 * Fields that every server object record shares (id, version and removed flag), exposed through
 * IRemoteObjectProxy, plus a class attribute naming the object type a data class maps to.
 */
using System;

namespace Garrolor.Game
{
	public interface IRemoteObjectProxy
	{
		int Id { get; }
		long Version { get; }
		bool Removed { get; }
	}

	public abstract class RemoteObjectData : IRemoteObjectProxy
	{
		public int Id { get; set; }
		public long Version { get; set; }
		public bool Removed { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class RemoteAttribute : Attribute
	{
		public Type ObjectType { get; }

		public RemoteAttribute(Type objectType)
		{
			ObjectType = objectType;
		}
	}
}
