/*
 * Lazily builds one process-wide System.Diagnostics.EventLog and hands it to every GetInstance
 * caller. The first call registers the source and its log if missing, sizes a newly made log, then
 * binds the source.
 */
namespace Logger
{
    public class EventLog
    {
        /// <summary>
        /// Null until the first GetInstance call, then shared by all callers.
        /// </summary>
        private static System.Diagnostics.EventLog s_EventLog;

        private EventLog()
        {

        }

        // One caller at a time, so the source is created and the instance set only once.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static System.Diagnostics.EventLog GetInstance()
        {
            if (s_EventLog == null)
            {
                if (!System.Diagnostics.EventLog.SourceExists("Alririo Integration Manager"))
                {
                    System.Diagnostics.EventLog.CreateEventSource("Alririo Integration Manager", "Alririo Integration Manager");


                    s_EventLog = new System.Diagnostics.EventLog("Alririo Integration Manager");
                    s_EventLog.Source = "Alririo Integration Manager";
                    try
                    {
                        // 51200 KB is 50 MB; once full, entries older than 7 days may be
                        // overwritten.
                        s_EventLog.MaximumKilobytes = 51200;
                        s_EventLog.ModifyOverflowPolicy(System.Diagnostics.OverflowAction.OverwriteOlder, 7);
                    }
                    catch (System.NotSupportedException)
                    {
                        // Where the platform doesn't support them, the log keeps its own settings.
                    }
                }
                else
                {
                    s_EventLog = new System.Diagnostics.EventLog("Alririo Integration Manager");
                }

                // Covers the else branch too, so writes through the instance carry this source.
                s_EventLog.Source = "Alririo Integration Manager";
            }

            return s_EventLog;
        }
    }
}
