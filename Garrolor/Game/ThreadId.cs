/*
 * Tells DeserializeResponseAsync whether an HTTP reply or a socket reply is being deserialized.
 */
namespace Garrolor.Game
{
    internal enum ThreadId
    {
        Http,
        Socket
    }
}
