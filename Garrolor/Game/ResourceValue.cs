/*
 * A resource type with its amount; because it is a mutable struct, each copy changes on its own.
 */
namespace Garrolor.Game
{
	public struct ResourceValue
	{
		public ResourceTypeId Type { get; set; }
		public int Value { get; set; }

		public ResourceValue(ResourceTypeId type, int value)
		{
			Type = type;
			Value = value;
		}
	}
}
