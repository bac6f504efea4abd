using System;
using System.Collections.Generic;
using System.Threading;
using System.ServiceProcess;
using WindowsLogger;
using System.Diagnostics;

namespace WindowsServiceHandler
{
    public class WindowsServiceHandler
    {
        #region Local Variables

        string serviceName;
        /// <summary>
        /// Holds the label from the last GetPIMStatus call. It is cleared at the start of each call
        /// and stays empty if the status matches none of the branches below.
        /// </summary>
        public string m_ServiceStatus = string.Empty;
        private ServiceController sc;
        private System.Diagnostics.EventLog m_WinLogger = WindowsLogger.EventLog.GetInstance();

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public WindowsServiceHandler(string serviceName)
        {
            this.serviceName = serviceName;
            try
            {
                // If this throws, sc stays null, and every later call will fail on it; only Start
                // and Stop catch that failure and log it.
                sc = new ServiceController(this.serviceName);
            }
            catch (ArgumentException arEx)
            {
                m_WinLogger.WriteEntry(arEx.Message, System.Diagnostics.EventLogEntryType.Warning);
            }
            catch
            {
                m_WinLogger.WriteEntry("new ServiceController:" + this.serviceName + " failed. Please check Service List.", System.Diagnostics.EventLogEntryType.Warning);
            }
        }

        #endregion

        #region Destructor

        /// <summary>
        /// Destructor
        /// </summary>
        ~WindowsServiceHandler()
        {
            // The finalizer runs on the finalizer thread at an unknown time, so the service handle
            // stays open until the object is collected.
            if (sc != null)
            {
                sc.Dispose();
            }
        }

        #endregion

        #region StartPIMService()

        /// <summary>
        /// StartPIMService
        /// </summary>
        /// <returns>int</returns>
        public int StartPIMService()
        {
            try
            {
                //Start the service
                sc.Start();

                //Sleep for 400 milli seconds.
                Thread.Sleep(400);
            }
            catch (System.ComponentModel.Win32Exception winEx)
            {
                m_WinLogger.WriteEntry(winEx.Message, System.Diagnostics.EventLogEntryType.Warning);
                return -1;
            }
            catch
            {
                m_WinLogger.WriteEntry("Service:" + serviceName + " can't be started. It might be disabled. Please check Services List.", System.Diagnostics.EventLogEntryType.Warning);
                return -1;
            }
            // Returns 0 once the start is sent and -1 when it fails, with a warning in the event
            // log. Start does not wait for Running, so after the 400 ms pause the service may
            // still be StartPending.
            return 0;
        }

        #endregion

        #region StopPIMService()

        /// <summary>
        /// StopPIMService
        /// </summary>
        /// <returns>int</returns>
        public int StopPIMService()
        {
            // Stop is asynchronous; the 800 ms pause does not ensure the service has reached
            // Stopped, which is why RestartPIMService waits a further 2 seconds before starting.
            try
            {
                //Stop the service
                sc.Stop();

                //Sleep for 800 milli seconds
                Thread.Sleep(800);
            }
            catch (System.ComponentModel.Win32Exception winEx)
            {
                m_WinLogger.WriteEntry( winEx.Message, System.Diagnostics.EventLogEntryType.Warning);
            }
            catch
            {
                m_WinLogger.WriteEntry("Service:" + serviceName + " can't be stopped. Please check Services List.", System.Diagnostics.EventLogEntryType.Warning);
            }

            return 0;
        }

        #endregion

        #region RestartPIMService()


        /// <summary>
        /// RestartPIMService
        /// </summary>
        /// <returns>int</returns>
        public int RestartPIMService()
        {
            //Calling stop service.
            StopPIMService();
            //Sleep for 2 seconds.
            Thread.Sleep(2000);
            //Calling start service
            // Both steps swallow their own errors, so a failed stop still goes on to a start
            // attempt; the result is the start's.
            return StartPIMService();
        }

        #endregion

        #region GetPIMStatus()

        /// <summary>
        /// GetPIMStatus
        /// </summary>
        /// <returns>string</returns>
        public string GetPIMStatus()
        {
            //Clear the status string
            m_ServiceStatus = "";

            //Sleep for 300 milli seconds.
            Thread.Sleep(300);

            //Refresh the cache and update the state
            sc.Refresh();

            //Map the validation on the bases of different statues.
            if (sc.Status == ServiceControllerStatus.ContinuePending)
            {
                // Refresh must come before reading Status, because ServiceController caches the
                // state from its previous query.
                m_ServiceStatus = "CONTINUE PENDING";
            }
            else if (sc.Status == ServiceControllerStatus.Paused)
            {
                m_ServiceStatus = "PAUSED";
            }
            else if (sc.Status == ServiceControllerStatus.PausePending)
            {
                m_ServiceStatus = "PAUSE PENDING";
            }
            else if (sc.Status == ServiceControllerStatus.Running)
            {
                m_ServiceStatus = "RUNNING";
            }
            else if (sc.Status == ServiceControllerStatus.StartPending)
            {
                m_ServiceStatus = "START PENDING";
            }
            else if (sc.Status == ServiceControllerStatus.Stopped)
            {
                m_ServiceStatus = "STOPPED";
            }
            else if (sc.Status == ServiceControllerStatus.StopPending)
            {
                m_ServiceStatus = "STOP PENDING";
            }

            //return the status
            return m_ServiceStatus;
        }

        #endregion
    }
}
