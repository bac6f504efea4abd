/*
 * Runs a scheduled discovery of server management controllers and registers the new ones as
 * network devices in Operations Manager. dowork loads the settings, prepares the event log and
 * starts a one-minute timer. On each tick, OnTimedEvent checks a weekday bitmask and the
 * configured hour and minute. It then pings each configured address range, reads FRU data with
 * each configured account, and keeps a record for every controller whose owner matches OEM_NAME.
 * Each record not yet shown as a network device gets its PEF set and is added through
 * addToScomV01; shared state in the fields and the discovery object is cleared after each range,
 * and the settings are reloaded after every run.
 */
using System;
using System.Collections.Generic;
using System.Timers;


using Microsoft.EnterpriseManagement;
using Microsoft.EnterpriseManagement.Monitoring;
using Microsoft.EnterpriseManagement.Configuration;
using Discovery_Lib_V02;
using Microsoft.EnterpriseManagement.Administration;
using System.Collections.ObjectModel;
using System.Diagnostics;





namespace DiscoveryService_Beta1
{
    /// <summary>
    /// Holds the whole service loop; dowork must be called once to create the event log and start
    /// the timer before anything else runs.
    /// </summary>
    public class working
    {
        #region Variable

        /// <summary>
        /// Matched by IsOwner against the FRU data, and also passed to addToScomV01 as the system
        /// contact value of each registered device.
        /// </summary>
        private String OEM_NAME = "Alririo";
        /// <summary>
        /// Every event log entry written here uses this single event ID.
        /// </summary>
        private Int32 DiscoveryServiceEventID = 1;
        private EventLog eventLog;
        /// <summary>
        /// Weekday bitmask parsed from hexadecimal settings: Monday is 0x02 through Sunday 0x80,
        /// and bit 0x01 is never tested.
        /// </summary>
        private Int32 WDay;

        Libv02 discovery = new Libv02();

        /// <summary>
        /// Fires every 60000 ms, so the handler sees each clock minute about once and can match the
        /// configured minute.
        /// </summary>
        private System.Timers.Timer timer1 = new System.Timers.Timer(60000);

        XMLLoader.XMLLoader configure = new XMLLoader.XMLLoader();

        /// <summary>
        /// Search flags shared by the loops in OnTimedEvent; each is set inside a search and reset
        /// after the item it describes.
        /// </summary>
        private bool AlreadyInBMCList = false;
        private bool AlreadyInSCOMList = false;
        private int AlreadyInBMCList_Index = 0;
        private ReadOnlyCollection<MonitoringObject> Monitor_objects;

        #endregion


        /// <summary>
        /// Timer handler that runs the scheduled discovery.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {

            // j walks the address ranges, k the responding addresses, l the accounts and i the
            // controller records.
            Int32 i;
            Int32 j;
            Int32 k;
            Int32 l;

            // Example: a setting of "3E" gives 0x02+0x04+0x08+0x10+0x20, so the check passes
            // Monday to Friday and fails at the weekend.
            bool isScheduledDay =
                ((DateTime.Now.DayOfWeek == DayOfWeek.Monday) && ((WDay & 0x02) > 0))
                || ((DateTime.Now.DayOfWeek == DayOfWeek.Tuesday) && ((WDay & 0x04) > 0))
                || ((DateTime.Now.DayOfWeek == DayOfWeek.Wednesday) && ((WDay & 0x08) > 0))
                || ((DateTime.Now.DayOfWeek == DayOfWeek.Thursday) && ((WDay & 0x10) > 0))
                || ((DateTime.Now.DayOfWeek == DayOfWeek.Friday) && ((WDay & 0x20) > 0))
                || ((DateTime.Now.DayOfWeek == DayOfWeek.Saturday) && ((WDay & 0x40) > 0))
                || ((DateTime.Now.DayOfWeek == DayOfWeek.Sunday) && ((WDay & 0x80) > 0));

            if (!isScheduledDay)
            {
                return;
            }

            // Hour and Minute are compared as unpadded strings, so 9:05 must be configured as "9"
            // and "5"; "09" or "05" never match. Only the first entry of each list is used.
            if (System.DateTime.Now.Hour.ToString() == configure.SchedulingHour[0])
            {
                if (System.DateTime.Now.Minute.ToString() == configure.SchedulingMinute[0])
                {
                    eventLog.WriteEntry("<DiscoveryServices> : Schedulely discovery is started.", EventLogEntryType.Information, DiscoveryServiceEventID);

                    #region RMcP Discovery for Alririo servers.

                    // IPstart and IPend are parallel lists, and index j pairs a range's first and
                    // last address.
                    for (j = 0; j < configure.IPstart.Count; j++)
                    {
                        // The loop below reads discovery.tmpIP as the addresses that answered for
                        // this range.
                        discovery.RMCP_Ping(configure.IPstart[j], configure.IPend[j]);

                        for (k = 0; k < discovery.tmpIP.Count; k++)
                        {
                            // BMCaccount and BMCpassword are parallel lists; accounts are tried in
                            // list order.
                            for (l = 0; l < configure.BMCaccount.Count; l++)
                            {
                                // Cleared before each attempt, so IsOwner and ProductName describe
                                // only the answer to this GetFRU call.
                                discovery.Clear_Geted_FRUInfo();
                                discovery.GetFRU(discovery.tmpIP[k], configure.BMCaccount[l], configure.BMCpassword[l]);

                                if (discovery.IsOwner(OEM_NAME))
                                {
                                    // Linear search by IP; the saved index lets the else branch
                                    // replace the matching record in place.
                                    foreach (BMC_IP_Info Temp in discovery.BMC_IP)
                                    {
                                        if (Temp.BMC_Ip == discovery.tmpIP[k])
                                        {
                                            AlreadyInBMCList_Index = discovery.BMC_IP.IndexOf(Temp);
                                            AlreadyInBMCList = true;
                                            break;
                                        }
                                    }

                                    if (AlreadyInBMCList == false)
                                    {
                                        // A new record starts with its PEF flag false and three
                                        // empty history entries.
                                        discovery.BMC_IP.Add
                                        (new BMC_IP_Info
                                            (
                                            discovery.tmpIP[k],
                                            discovery.ProductName,
                                            OEM_NAME,
                                            configure.BMCaccount[l],
                                            configure.BMCpassword[l],
                                            false,
                                            new ENTRY_CONTENT(0, ""),
                                            new ENTRY_CONTENT(0, ""),
                                            new ENTRY_CONTENT(0, "")
                                            )
                                        );
                                        // Stops trying further accounts once one account has
                                        // produced a matching owner, so the first such account is
                                        // the one stored.
                                        break;
                                    }
                                    else
                                    {
                                        // Replacing an existing record refreshes the product name
                                        // and credentials, keeps its three history entries and
                                        // sets the flag to true.
                                        discovery.BMC_IP[AlreadyInBMCList_Index] =
                                            new BMC_IP_Info
                                            (
                                            discovery.tmpIP[k],
                                            discovery.ProductName,
                                            OEM_NAME,
                                            configure.BMCaccount[l],
                                            configure.BMCpassword[l],
                                            true,
                                            discovery.BMC_IP[AlreadyInBMCList_Index].BMC_HIS_PEF,
                                            discovery.BMC_IP[AlreadyInBMCList_Index].BMC_HIS_ALERTPOLICE,
                                            discovery.BMC_IP[AlreadyInBMCList_Index].BMC_HIS_DES
                                            );

                                        break;
                                    }
                                }
                            }
                            // Reset here because the search only ever sets it to true; without
                            // this, the next address would take the replace path with a stale
                            // index.
                            AlreadyInBMCList = false;
                        }

                        // These addresses have been examined, so they are cleared before the
                        // records are processed.
                        discovery.tmpIP.Clear();

                        for (i = 0; i < discovery.BMC_IP.Count; i++)
                        {
                            #region Confirm is already in SCOM console

                            // Monitored devices are fetched again for every listed controller, so
                            // a device registered earlier in this pass counts as already
                            // monitored. GetMonitorObjects returns null when the connection fails;
                            // the controller is then left as it is until the next run.
                            this.Monitor_objects = this.GetMonitorObjects(configure.RootMgntSVR[0]);
                            if (Monitor_objects == null)
                                continue;

                            foreach (MonitoringObject MOTemp in Monitor_objects)
                            {
                                // A device counts as monitored only if its display name equals the
                                // controller IP string exactly.
                                if (MOTemp.DisplayName == discovery.BMC_IP[i].BMC_Ip)
                                {
                                    AlreadyInSCOMList = true;
                                    break;
                                }
                            }

                            #endregion

                            #region Setting PEF to target server and adding it to BMC List

                            if (AlreadyInSCOMList == false)
                            {
                                // The PEF target is the management server IP at the same index j
                                // as the current address range.
                                discovery.SetPEF(discovery.BMC_IP[i].BMC_Ip, configure.MgntSVRIP[j], discovery.BMC_IP[i].BMC_Login_Account, discovery.BMC_IP[i].BMC_Login_PWD);

                                // The three content values left by SetPEF become the record's
                                // history, and the record is marked as having its PEF set.
                                discovery.BMC_IP[i].BMC_HIS_PEF = discovery.InsertPEF_Flage_Content;
                                discovery.BMC_IP[i].BMC_HIS_ALERTPOLICE = discovery.InsertAlert_Flage_Content;
                                discovery.BMC_IP[i].BMC_HIS_DES = discovery.InsertDES_flage_Content;
                                discovery.BMC_IP[i].BMC_IsSetPEF = true;

                                // The device is logged as discovered only when addToScomV01
                                // returns true.
                                if (addToScomV01(discovery.BMC_IP[i].BMC_Ip, discovery.BMC_IP[i].BMC_Product_Name, OEM_NAME, "localhost"))
                                    eventLog.WriteEntry("<DiscoveryServices> : Server is discovered. ( BMC IP : " + discovery.BMC_IP[i].BMC_Ip + ", Product name : " + discovery.BMC_IP[i].BMC_Product_Name + ".)", EventLogEntryType.Information, DiscoveryServiceEventID);
                            }

                            // Reset so the next record starts its search unmarked.
                            AlreadyInSCOMList = false;

                            #endregion
                        }

                        #region Clear RMCP and BMC records
                        discovery.ClearList();           //Clear RMCP responsed IP and BMC IP detail
                        discovery.Clear_Geted_FRUInfo();
                        discovery.tmpIP.Clear();
                        #endregion
                    }

                    #endregion

                    #region Releasing memory and reloading settings

                    GC.SuppressFinalize(discovery);
                    // Reloading after each run lets edited settings take effect for the next
                    // scheduled run; between runs the hour and minute come from the previous load.
                    configure.Clear();
                    configure.Load();
                    // The weekday mask is parsed again because the reloaded setting may have
                    // changed.
                    WDay = Convert.ToInt32(configure.SchedulingWeek[0], 16);

                    #endregion

                }
            }
        }


        /// <summary>
        /// Main programe.
        /// Create ""Alririo Integration Manager", Alririo Integration Manager" event logger
        /// </summary>
        public void dowork()
        {
            // The source is registered under a log of the same name, so the EventLog below writes
            // into its own log.
            if (!EventLog.SourceExists("Alririo Integration Manager"))
            {
                EventLog.CreateEventSource("Alririo Integration Manager", "Alririo Integration Manager", Environment.MachineName);
            }

            eventLog = new EventLog
            (
                "Alririo Integration Manager",   //event log name
                Environment.MachineName,      //Machine name
                "Alririo Integration Manager"     //Source Name
            );



            try
            {
                configure.Load();

                try
                {
                    // 51200 KB is 50 MB.
                    eventLog.MaximumKilobytes = 51200;
                    // When the log is full, entries older than 7 days are overwritten.
                    eventLog.ModifyOverflowPolicy(System.Diagnostics.OverflowAction.OverwriteOlder, 7);
                }
                catch (NotSupportedException)
                {
                    // Where the platform doesn't support them, the log keeps its own settings.
                }
                eventLog.WriteEntry("<DiscoveryServices> : Service is started.", EventLogEntryType.SuccessAudit, DiscoveryServiceEventID);
                
                // Parsed as hexadecimal; a setting that isn't valid hex throws and reaches the
                // catch below, so the timer never starts.
                WDay = Convert.ToInt32(configure.SchedulingWeek[0], 16);
                timer1.Interval = 60000;
                // The handler is attached once here, and each minute's tick runs OnTimedEvent.
                timer1.Elapsed += new ElapsedEventHandler(OnTimedEvent);
                timer1.Enabled = true;
                timer1.Start();
            }
            catch (Exception configure_ex)
            {
                // Settings failures are logged as a failure audit and then thrown again to the
                // caller of dowork.
                eventLog.WriteEntry("<DiscoveryServices> : Unable to load setting files. " + configure_ex.Message, EventLogEntryType.FailureAudit, DiscoveryServiceEventID);
                throw configure_ex;
            }
        }

        /// <summary>
        /// Get monitor objects from SCOM
        /// </summary>
        /// <param name="RootMgntSVR"></param>
        /// <returns></returns>
        private ReadOnlyCollection<MonitoringObject> GetMonitorObjects(string RootMgntSVR)
        {
            // The connection is made to the server named in the settings.
            ManagementGroup mg;

            try
            {
                // Create an initial ManagementGroup object that is used to connect to the server
                mg = new ManagementGroup(RootMgntSVR);
            }
            catch
            {
                // Callers treat null as "connection failed" and skip the current controller.
                return null;
            }


            // The connection is disposed once the collection of NetworkDevice objects has been
            // returned.
            using (mg)
            {
                // Retrieve the class
                MonitoringClass Device_monitoring_class = mg.GetMonitoringClass
                    (SystemMonitoringClass.NetworkDevice);

                return mg.GetMonitoringObjects(Device_monitoring_class);
            }
        }

        /// <summary>
        /// Add target servers information to Scom managged device
        /// </summary>
        /// <param name="strIP"></param>
        /// <param name="strProductName"></param>
        /// <param name="strSystemContact"></param>
        /// <param name="MgntSVR"></param>
        private bool addToScomV01(String strIP, String strProductName, String strSystemContact, String MgntSVR)
        {
            String strSnmpSysLocation = "";
            String strHardDiskInfo = "";
            ManagementGroupAdministration mga;
            ManagementGroup mg;
            ManagementServer RootMS;

            #region Create ManagementGroupAdministration and ManagementGroup object.

            // Connects to the local management server and gets its root management server, which
            // receives the new device.
            try
            {
                // Create an initial ManagementGroup object that is used to connect to the server
                mg = new ManagementGroup("localhost");
                mga = mg.GetAdministration();
                RootMS = mga.GetRootManagementServer();
            }
            catch
            {
                // A connection failure skips registration, and the caller doesn't log the device
                // as discovered.
                return false;
            }

            #endregion

            #region Set required framework property value to ready insert to OpsMgr class

            // Retrieve the class
            MonitoringClass monitoring_class = mg.GetMonitoringClass
                (SystemMonitoringClass.NetworkDevice);

            //set the value of the properties

            CustomMonitoringObject monitoringObject = new
                CustomMonitoringObject(monitoring_class);

            // The five properties are taken by position from the NetworkDevice class, so the order
            // of its PropertyCollection decides which value is stored where.
            MonitoringClassProperty mcp0 =
                (MonitoringClassProperty)monitoring_class.PropertyCollection[0];

            MonitoringClassProperty mcp1 =
                (MonitoringClassProperty)monitoring_class.PropertyCollection[1];

            MonitoringClassProperty mcp2 =
                (MonitoringClassProperty)monitoring_class.PropertyCollection[2];

            MonitoringClassProperty mcp3 =
                (MonitoringClassProperty)monitoring_class.PropertyCollection[3];

            MonitoringClassProperty mcp4 =
                (MonitoringClassProperty)monitoring_class.PropertyCollection[4];

           monitoringObject.SetMonitoringPropertyValue(mcp0, strIP);                 // IP
            
           monitoringObject.SetMonitoringPropertyValue(mcp1, strProductName);       //strProductName  
           
           monitoringObject.SetMonitoringPropertyValue(mcp2, strSnmpSysLocation);   //strSnmpSYSLocation
            
           monitoringObject.SetMonitoringPropertyValue(mcp3, strSystemContact);     //strSystemContact
            
           monitoringObject.SetMonitoringPropertyValue(mcp4, strHardDiskInfo);      //strHardDiskInfo    


            // Add the custom monitoring object to a list
            List<CustomMonitoringObject> monitoringObjectList =
                new List<CustomMonitoringObject>();

            // add the CustomMonitoringObject object to the list
            monitoringObjectList.Add(monitoringObject);

            // InsertRemotelyManagedDevices takes a read-only collection, so the single object is
            // wrapped in one.
            var moList = new ReadOnlyCollection<CustomMonitoringObject>(monitoringObjectList);

            #endregion

            // The connection is disposed only after the insert call returns, and true is returned
            // only in that case.
            RootMS.InsertRemotelyManagedDevices(moList);
            mg.Dispose();
            return true;

        }
    }
}
