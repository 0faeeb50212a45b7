/*
 * Carries a server reply's error text, timestamp and success flag.
 */
using SimpleJSON;

namespace Garrolor.Game
{
    public struct ServerDataContext
    {
        public string Error;
        public long Timestamp;
        public bool IsSuccess;
    }
}
