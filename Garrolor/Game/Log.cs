namespace Garrolor.Game
{
    // The error levels of WwwServerApi.Log: 0 logs, 1 warns, anything else is an error.
    public static class Log
    {
        public static class LogLevel
        {
            public const int Extended = 0;
            public const int Warn = 1;
            public const int Error = 2;
        }
    }
}
