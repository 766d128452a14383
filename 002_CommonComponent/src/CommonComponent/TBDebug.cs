using UnityEngine;

namespace CommonComponent
{
    /// <summary>
    /// The project's log calls, written onto the engine's Debug log.
    /// </summary>
    public static class TBDebug
    {
        public static void Log(string message)
        {
            Debug.Log(message);
        }

        public static void LogError(string message)
        {
            Debug.LogError(message);
        }
    }
}
