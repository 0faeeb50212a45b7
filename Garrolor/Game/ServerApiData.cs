/*
 * Response helpers: an error key, an empty payload type, and an array wrapper that only this
 * assembly fills.
 */
namespace Garrolor.Game
{
    public static class ServerApiData
    {
        public const string ErrorVersionOutdate = "error.client_outdate";

        public class NoData
        {
        }

        public class DataArray<T>
        {
            public T[] Objects { get; internal set; }
        }
    }
}
