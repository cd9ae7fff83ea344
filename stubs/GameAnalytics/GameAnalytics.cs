// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK): each event is written to the log, nothing is sent.
namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus
    {
        Undefined,
        Start,
        Complete,
        Fail
    }

    public enum GAErrorSeverity
    {
        Undefined,
        Debug,
        Info,
        Warning,
        Error,
        Critical
    }

    /// <summary>
    /// Each method here only logs one line, whereas GameAnalytics queues these events and sends
    /// them to its servers.
    /// </summary>
    public static class GameAnalytics
    {
        private static void Log(string line)
        {
            UnityEngine.Debug.Log("[GameAnalytics] " + line);
        }

        public static void Initialize()
        {
            Log("Initialize");
        }

        public static void NewProgressionEvent(GAProgressionStatus status, string progression01)
        {
            Log("Progression " + status + " " + progression01);
        }

        public static void NewProgressionEvent(GAProgressionStatus status, string progression01, int score)
        {
            Log("Progression " + status + " " + progression01 + " score " + score);
        }

        public static void NewDesignEvent(string eventName)
        {
            Log("Design " + eventName);
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
            Log("Design " + eventName + " " + eventValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public static void NewErrorEvent(GAErrorSeverity severity, string message)
        {
            Log("Error " + severity + " " + message);
        }

        public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType)
        {
            Log("Business " + currency + " " + amount + " " + itemType + " " + itemId + " " + cartType);
        }
    }
}
