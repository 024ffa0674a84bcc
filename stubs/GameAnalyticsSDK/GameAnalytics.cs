// Stand-in for the GameAnalytics Unity SDK (GameAnalyticsSDK): nothing is sent; each event is
// printed as one log line.
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAResourceFlowType
    {
        Source = 1,
        Sink = 2
    }

    public enum GAProgressionStatus
    {
        /// <summary>
        /// Only Complete here, unlike the SDK, whose progression status also has Start and Fail.
        /// </summary>
        Complete = 2
    }

    public enum GAErrorSeverity
    {
        Error = 4
    }

    public class GameAnalytics
    {
        public static void Initialize()
        {
            Debug.Log("GameAnalytics: initialized");
        }

        /// <summary>
        /// The SDK drops events whose currency or item type is not set in its settings; this stub
        /// logs every call.
        /// </summary>
        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            Debug.Log("GameAnalytics: resource event " + flowType + " " + currency + " " + amount + " " + itemType + " " + itemId);
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02)
        {
            Debug.Log("GameAnalytics: progression event " + progressionStatus + " " + progression01 + ":" + progression02);
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, string progression03)
        {
            Debug.Log("GameAnalytics: progression event " + progressionStatus + " " + progression01 + ":" + progression02 + ":" + progression03);
        }

        public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType)
        {
            Debug.Log("GameAnalytics: business event " + currency + " " + amount + " " + itemType + " " + itemId + " " + cartType);
        }

        public static void NewErrorEvent(GAErrorSeverity severity, string message)
        {
            Debug.Log("GameAnalytics: error event " + severity + " " + message);
        }
    }
}
