// Stand-in for the Flurry Analytics SDK (FlurrySDK): the session start and events are written to the log.
namespace FlurrySDK
{
    public static class Flurry
    {
        public enum LogLevel
        {
            VERBOSE,
            DEBUG,
            INFO,
            WARN,
            ERROR,
            ASSERT
        }

        public static void LogEvent(string eventId)
        {
            UnityEngine.Debug.Log("[Flurry] Event " + eventId);
        }

        public sealed class Builder
        {
            private bool _crashReporting;
            private bool _logEnabled;
            private bool _messaging;
            private LogLevel _logLevel = LogLevel.WARN;

            public Builder WithCrashReporting(bool enabled)
            {
                _crashReporting = enabled;
                return this;
            }

            public Builder WithLogEnabled(bool enabled)
            {
                _logEnabled = enabled;
                return this;
            }

            public Builder WithMessaging(bool enabled)
            {
                _messaging = enabled;
                return this;
            }

            public Builder WithLogLevel(LogLevel level)
            {
                _logLevel = level;
                return this;
            }

            /// <summary>
            /// In this stub Build only logs the settings, whereas the Flurry SDK starts its
            /// analytics session with this API key and applies them.
            /// </summary>
            public void Build(string apiKey)
            {
                UnityEngine.Debug.Log("[Flurry] Start " + apiKey + " crashReporting:" + _crashReporting
                    + " log:" + _logEnabled + " (" + _logLevel + ") messaging:" + _messaging);
            }
        }
    }
}
