namespace Wellador
{
    /// <summary>
    /// The game's logger. Takes any object, as callers log strings and exceptions alike, and hands
    /// it on to the engine's log.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            UnityEngine.Debug.Log(message);
        }

        public static void LogWarning(object message)
        {
            UnityEngine.Debug.LogWarning(message);
        }

        public static void LogError(object message)
        {
            UnityEngine.Debug.LogError(message);
        }
    }
}
