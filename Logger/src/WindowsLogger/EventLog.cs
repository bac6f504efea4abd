using System.Diagnostics;

namespace WindowsLogger
{
    public class EventLog
    {
        public const int eventId = 1220;

        private static System.Diagnostics.EventLog s_EventLog;

        private EventLog()
        {

        }

        /// <summary>
        /// Builds the log on the first call, then returns the same cached instance.
        /// </summary>
        // One caller at a time, so the source is created and the instance set only once.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static System.Diagnostics.EventLog GetInstance()
        {
            if (s_EventLog == null)
            {
                var needInitSetting = !System.Diagnostics.EventLog.SourceExists("Alririo Smart Cloud Integration Pack");

                if (needInitSetting)
                {
                    System.Diagnostics.EventLog.CreateEventSource("Alririo Smart Cloud Integration Pack", "Alririo Smart Cloud Integration Pack");
                }

                s_EventLog = new System.Diagnostics.EventLog("Alririo Smart Cloud Integration Pack");
                s_EventLog.Source = "Alririo Smart Cloud Integration Pack";

                // Size and retention are applied only when this call created the source; an
                // existing log keeps its own settings.
                if (needInitSetting)
                {
                    try
                    {
                        // 51200 KB is 50 MB. When the log is full, only entries older than seven days
                        // are overwritten.
                        s_EventLog.MaximumKilobytes = 51200;
                        s_EventLog.ModifyOverflowPolicy(OverflowAction.OverwriteOlder, 7);
                    }
                    catch (System.NotSupportedException)
                    {
                        // Where the platform doesn't support them, the log keeps its own settings.
                    }
                }

                // For the first time, it will be failed. We have to release and retry it.
                s_EventLog.Dispose();
                s_EventLog = new System.Diagnostics.EventLog("Alririo Smart Cloud Integration Pack");
                s_EventLog.Source = "Alririo Smart Cloud Integration Pack";
            }

            return s_EventLog;
        }
    }
}
