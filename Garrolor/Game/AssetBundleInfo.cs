/*
 * Immutable description of an asset bundle: its name, hash and CRC, set once by the constructor
 * and read through the interface.
 */
namespace Garrolor.Game
{
	public interface IAssetBundleInfo
	{
		string Name { get; }
		string Hash { get; }
		uint CRC { get; }
	}

	public sealed class AssetBundleInfo : IAssetBundleInfo
	{
		public string Name { get; }
		public string Hash { get; }
		public uint CRC { get; }

		public AssetBundleInfo(string name, string hash, uint crc)
		{
			Name = name;
			Hash = hash;
			CRC = crc;
		}
	}
}
