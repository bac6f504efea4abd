/*
 * Turns hardware sensor trap data into custom monitoring events inserted into a management group,
 * and reports whether a matching open alert already exists. The trap data is a sensor code, sensor
 * number, trap number and management-controller address. The constructor loads connection settings
 * and credentials through SCOMXMLLoader and fills fixed lookup tables. Insert and GetAlertID each
 * reopen the shared ManagementGroup connection before querying it. Insert maps the sensor code to
 * an object type and reads the open alerts for the same address and type to work out the event's
 * severity; on deassertion it also closes the matching alert. It then sends the event to the
 * matching object of that type and to the matching monitored host object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Microsoft.EnterpriseManagement;
using Microsoft.EnterpriseManagement.Configuration;
using Microsoft.EnterpriseManagement.Common;
using Microsoft.EnterpriseManagement.Monitoring;
using System.Security;
using System.Net.Sockets;
using SCOMXMLLoader;
namespace InsertEvent
{
    public class SendtoScom
    {
        /// <summary>
        /// Loaded once in the constructor; it supplies the root management server name, domain,
        /// account and password used for every connection.
        /// </summary>
        private SCOMXMLLoader.SCOMXMLLoader Configure;
        /// <summary>
        /// Taken from the Logger singleton and used here only to record connection warnings.
        /// </summary>
        private EventLog m_EventLog;
        /// <summary>
        /// Root management server name
        /// </summary>
        private string RootMgntSVRname;
        /// <summary>
        /// Built once in the constructor and reused each time a method reconnects.
        /// </summary>
        private ManagementGroupConnectionSettings mgSettings;
        /// <summary>
        /// Shared by Insert and GetAlertID: each call disposes the previous instance and replaces
        /// it, so only the latest connection stays open between calls.
        /// </summary>
        private ManagementGroup mg;
        /// <summary>
        /// Keyed by sensor code as text. The value is appended to the class name prefix to choose
        /// the monitoring class, and is matched against alert display names. Codes 5 and 18 both
        /// give Chassis, and 8 and 9 both give Power.
        /// </summary>
        private Dictionary<string, string> m_ObjectMap = new Dictionary<string, string>();
        /// <summary>
        /// Uses the same keys as m_ObjectMap but holds readable labels, which appear only in
        /// deassertion descriptions.
        /// </summary>
        private Dictionary<string, string> m_ObjectMap_Description = new Dictionary<string, string>();
        /// <summary>
        /// Ranks severity names so that the highest one wins when trap and alert severities are
        /// combined; names missing from the map rank 0, like Healthy.
        /// </summary>
        private Dictionary<string, int> m_SeverityMap = new Dictionary<string, int>();
        /// <summary>
        /// Resolution State of Monitoring Alert
        /// </summary>
        private enum ResolutionState : byte
        {
            /// <summary>
            /// New Alert
            /// </summary>
            New = 0,
            /// <summary>
            ///  Resolved Alert
            /// </summary>
            Closed = 255
        }
        public SendtoScom()
        {
            Configure = new SCOMXMLLoader.SCOMXMLLoader();
            // Load has to run before the root server name and the credentials are read from the
            // loader.
            Configure.Load();
            RootMgntSVRname = Configure.GetRootMgntSVR();
            m_EventLog = Logger.EventLog.GetInstance();
            m_ObjectMap.Add("5", "Chassis");
            m_ObjectMap.Add("18", "Chassis");
            m_ObjectMap.Add("2", "Voltage");
            m_ObjectMap.Add("8", "Power");
            m_ObjectMap.Add("9", "Power");
            m_ObjectMap.Add("1", "Temperature");
            m_ObjectMap.Add("4", "Cooling");
            m_ObjectMap.Add("27", "Network");
            m_ObjectMap_Description.Add("5",  "Physical Security");
            m_ObjectMap_Description.Add("18", "Chassis");
            m_ObjectMap_Description.Add("2",  "Voltage");
            m_ObjectMap_Description.Add("8",  "Power Supply");
            m_ObjectMap_Description.Add("9",  "Power Unit");
            m_ObjectMap_Description.Add("1",  "Temperature");
            m_ObjectMap_Description.Add("4",  "FAN");
            m_ObjectMap_Description.Add("27", "LAN");
            m_SeverityMap.Add("Healthy", 0);
            m_SeverityMap.Add("Warning", 1);
            m_SeverityMap.Add("Critical", 2);
            // The Password setting is a SecureString, so the configured text is copied into it one
            // character at a time.
            mgSettings = new ManagementGroupConnectionSettings(RootMgntSVRname);
            mgSettings.Domain = Configure.Domain;
            mgSettings.UserName = Configure.Account;
            mgSettings.Password = new SecureString();
            foreach (char c in Configure.Password)
            {
                mgSettings.Password.AppendChar(c);
            }
        }
        /// <summary>
        /// Insert Monitored Event to SCOM
        /// </summary>
        /// <param name="Class">Class Name</param>
        /// <param name="Event">Description</param>
        /// <param name="Type">Object Type</param>
        /// <param name="Severity">Severity</param>
        /// <param name="SpecificTrapNum">Event Data</param>
        /// <param name="SensorNum">Sensor Number</param>
        /// <param name="bmcIP">IPAddress</param>
        /// <param name="Assertion">Result True or False</param>
        /// <returns></returns>
        public bool Insert(string Class,
                           string Event,
                           string Type,
                           string Severity,
                           string SpecificTrapNum,
                           int SensorNum,
                           string bmcIP,
                           bool Assertion,
                           string SensorCode)
        {
            int iSeverity = 0;
            // For example, code 8 gives Power here and Power Supply below, while a code missing
            // from the maps gives OtherComponents for both.
            string ObjectType = _GetObjectType(SensorCode);
            string ObjectDescription = _GetObjectType_Description(SensorCode);
            //----------------------------
            //Create Monitoring Alert
            string strAlertID = "";
            string strAlertObject = "";
            string strAlertSeverity = "";
            string strAlertName = "";
            string strAlertDescription = "";
            string strBMCIP = "";
            try
            {
                // A new connection is opened on every call, once the previous call's is closed;
                // connection failures are logged as warnings and reported through the return
                // value, not as exceptions.
                if (mg != null)
                    mg.Dispose();
                mg = new ManagementGroup(mgSettings);
                if (mg.IsConnected == false)
                {
                    m_EventLog.WriteEntry("Connection Error", EventLogEntryType.Warning);
                    return false;
                }
            }
            catch (SocketException)
            {
                m_EventLog.WriteEntry("Connection Error", EventLogEntryType.Warning);
                return false;
            }
            catch (ServiceNotRunningException)
            {
                m_EventLog.WriteEntry("SDK is not running", EventLogEntryType.Warning);
                return false;
            }
            //Check Alert exists or not
            string AlertID = Convert.ToString(SensorNum) + "_" + SpecificTrapNum;
            
            // Selects the open alerts (resolution state 0) for this address and object type, with
            // the address held in CustomField2. The values pass through _EscapeCriteriaValue so a
            // quote inside them cannot end the literal early.
            string strCriteria = "CustomField2 ='" +
                                  _EscapeCriteriaValue(bmcIP) + "'" +
                                  "AND MonitoringObjectDisplayName ='" +
                                  _EscapeCriteriaValue(ObjectType) + "'" +
                                  "AND ResolutionState ='" +
                                  (byte)ResolutionState.New + "'";
            MonitoringAlertCriteria myCriteria = new MonitoringAlertCriteria(strCriteria);
 	        ReadOnlyCollection<MonitoringAlert> mycollection = mg.GetMonitoringAlerts(myCriteria);
            strAlertObject = "<AlertObjectType>" + ObjectType + "</AlertObjectType>";
            strAlertID = "<AlertID>" + SensorNum +"_"+ SpecificTrapNum + "</AlertID>";
            strAlertName = "<AlertName>Hardware Health Alert: " + ObjectType + "</AlertName>";
            strBMCIP = "<BMCIP>" + SecurityElement.Escape(bmcIP) + "</BMCIP>";

            if (Assertion == true)
            {
                //Assertion
                //SeverityID are different severity ID in SCOM and IPMI 
                int tempSeverityID = _GetSeverityNum(Severity);
                iSeverity = tempSeverityID;
                strAlertSeverity = "<AlertSeverity>" + tempSeverityID + "</AlertSeverity>";
                strAlertDescription = Type + ": " + Event + ", Sensor Number: " + SensorNum ;
                string AlertSeverityName = "";
                // The event severity is raised to the highest open alert for the same address and
                // type, so a Warning trap (1) arriving while an Error alert is open gives 2. Error
                // is renamed Critical to fit the map, and any other name not in the map, such as
                // Information, counts as 0.
                foreach (MonitoringAlert myMonitoringAlert in mycollection)
                {
                    AlertSeverityName = myMonitoringAlert.Severity.ToString();
                    if (AlertSeverityName == "Error")
                        AlertSeverityName = "Critical";
                    tempSeverityID = _GetSeverityNum(AlertSeverityName);
                    if (tempSeverityID > iSeverity)
                        iSeverity = tempSeverityID;
                }
               }
            else
            {
                //Deassertion
                strAlertSeverity = "<AlertSeverity>-1</AlertSeverity>";
                string AlertSeverityName = "";
                // Deassertion text uses the readable label rather than the object type.
                strAlertDescription = "Deassertion- " + ObjectDescription + ": " + Event + ", Sensor Number: " + SensorNum;
                // The open alert raised for this sensor and trap is set to the closed state (255)
                // and left out of the count. The other open alerts decide the severity, which
                // starts at 0, so with none left the event is sent as 0 while its AlertSeverity
                // element holds -1.
                foreach (MonitoringAlert myMonitoringAlert in mycollection)
                {
                    if (myMonitoringAlert.CustomField1 == AlertID)
                    {
                        myMonitoringAlert.ResolutionState = (byte)ResolutionState.Closed;
                        myMonitoringAlert.Update("closiing availability alert");
                    }
                    else
                    {
                        AlertSeverityName = myMonitoringAlert.Severity.ToString();
                        if (AlertSeverityName == "Error")
                            AlertSeverityName = "Critical";
                        int tempSeverityID = _GetSeverityNum(AlertSeverityName);
                        if (tempSeverityID > iSeverity)
                            iSeverity = tempSeverityID;
                    }                                               
                }
            }
            // The plain description becomes the event message; only the copy placed in the XML is
            // escaped.
            string strEventMessage = strAlertDescription;
            strAlertDescription = "<AlertDescription>" + SecurityElement.Escape(strAlertDescription) + "</AlertDescription>";

            //=============================================
            CustomMonitoringEvent tempMonitoringEvent = new CustomMonitoringEvent("Alririo.Server.OOB", iSeverity);
	        // The event text and the address are escaped as XML text; the other fields come from
	        // the maps and the trap's numbers.
	        tempMonitoringEvent.EventData = "<Data>" + 
                                            strAlertObject + 
                                            strAlertID + 
                                            strAlertSeverity + 
                                            strAlertName + 
                                            strAlertDescription + 
                                            strBMCIP + 
                                            "</Data>";
	        tempMonitoringEvent.Message = new CustomMonitoringEventMessage(strEventMessage);
	        tempMonitoringEvent.User = "AnyUser";
            tempMonitoringEvent.LevelId = 4;
            // Uses the first class named by the prefix plus the object type. The event goes to the
            // first object of that class whose BMCIP property equals the address exactly; if no
            // object matches, nothing is inserted for this class and the method still carries on.
            ReadOnlyCollection<MonitoringClass> collection = mg.GetMonitoringClasses("Alririo.Server.OOB." + ObjectType);
            ReadOnlyCollection<MonitoringObject> collectionObjects = mg.GetMonitoringObjects(collection[0]);
            MonitoringClassProperty prop = collection[0].GetMonitoringProperty("BMCIP");

 	        foreach (MonitoringObject asset in collectionObjects)
 	        {
 		        string value = (string) asset.GetMonitoringPropertyValue(prop);
                if (value == bmcIP)
                {
                    asset.InsertCustomMonitoringEvent(tempMonitoringEvent);
                    break;
                }
            }
            //=================================================================
            tempMonitoringEvent.EventData = "<Data>" +
                                            "<AlertObjectType>PRO.MonitoredHost</AlertObjectType>" +
                                            strAlertID +
                                            strAlertSeverity +
                                            strAlertName +
                                            strAlertDescription +
                                            strBMCIP +
                                            "</Data>";

            // A second copy, with the object type replaced, goes to the monitored host object that
            // has the same address; the same event instance is reused with only EventData changed.
            // ObjectNotFoundException is ignored here, so a missing host class or object does not
            // stop the call.
            try
            {
                ReadOnlyCollection<MonitoringClass> collection_per = mg.GetMonitoringClasses("Alririo.Server.OOB.PRO.MonitoredHost");
                ReadOnlyCollection<MonitoringObject> collectionObjects_per = mg.GetMonitoringObjects(collection_per[0]);
                prop = collection_per[0].GetMonitoringProperty("BMCIP");

                foreach (MonitoringObject asset2 in collectionObjects_per)
                {
                    string value2 = (string)asset2.GetMonitoringPropertyValue(prop);
                    if (value2 == bmcIP)
                    {
                        asset2.InsertCustomMonitoringEvent(tempMonitoringEvent);
                        break;
                    }
                }
            }
            catch (ObjectNotFoundException)
            {
            }
             
            // True means the connection succeeded and the lookups ran; it does not tell whether
            // any object with this address was found.
            return true;
        }
	 /// <summary>
        /// INPUT: AlertID, IPAddress
        /// Return 0 if the alert exists
        /// Return 1 if the alert does not exist
        /// Return -1 if the connection fails
        /// </summary>
        /// <param name="AlertID"></param>
        /// <param name="IPAddress"></param>
        /// <returns></returns>
        public int GetAlertID(string AlertID, string IPAddress, bool Assertion)
        {
            // Matches open alerts whose CustomField1 holds a sensor and trap ID of the form Insert
            // builds, such as 12_3, and whose CustomField2 holds the address.
            string strCriteria = "CustomField1 ='" +
                                  _EscapeCriteriaValue(AlertID) + "'" +
                                  "AND CustomField2 ='" +
                                  _EscapeCriteriaValue(IPAddress) + "'" +
                                  "AND ResolutionState ='" +
                                  (byte)ResolutionState.New + "'";
            MonitoringAlertCriteria myCriteria;

            try
            {
                // Reconnects the same way Insert does, replacing the shared connection.
                if (mg != null)
                    mg.Dispose();
                mg = new ManagementGroup(mgSettings);
                if (mg.IsConnected == false)
                {
                    m_EventLog.WriteEntry("Connection Error", EventLogEntryType.Warning);
                    return -1;
                }
            }
            catch (SocketException)
            {
                m_EventLog.WriteEntry("Connection Error", EventLogEntryType.Warning);
                return -1;
            }
            catch (ServiceNotRunningException)
            {
                m_EventLog.WriteEntry("SDK is not running", EventLogEntryType.Warning);
                return -1;
            }
            try
            {
                myCriteria = new MonitoringAlertCriteria(strCriteria);
            }
            catch (Exception e)
            {
                throw e;
            }
            // One or more open matches count as existing.
            ReadOnlyCollection<MonitoringAlert> mycollection = mg.GetMonitoringAlerts(myCriteria);
            if (mycollection.Count == 0)
                return 1;
            return 0;
        }
        /// <summary>
        /// Falls back to OtherComponents when the code is not in the map, so the caller always gets
        /// a class name suffix.
        /// </summary>
        private string _GetObjectType(string SensorCode)
        {
            string Type_Ret = "";
            if (m_ObjectMap.TryGetValue(SensorCode, out Type_Ret) == false)
            {
                return "OtherComponents";
            }

            return Type_Ret;
        }
        /// <summary>
        /// Same fallback as _GetObjectType, but reads the readable labels.
        /// </summary>
        private string _GetObjectType_Description(string SensorCode)
        {
            string Type_Ret = "";
            if (m_ObjectMap_Description.TryGetValue(SensorCode, out Type_Ret) == false)
            {
                return "OtherComponents";
            }

            return Type_Ret;
        }
        /// <summary>
        /// Lookup is case-sensitive, so a name such as warning in lower case is not found and ranks
        /// 0.
        /// </summary>
        private int _GetSeverityNum(string Severity)
        {
            int Type_Ret;
            if (m_SeverityMap.TryGetValue(Severity, out Type_Ret) == false)
            {
                return 0;
            }

            return Type_Ret;
        }
        /// <summary>
        /// Doubles each single quote so the value stays inside its quoted criteria literal, for
        /// example O'Hara becomes O''Hara. A null value is returned as it is and adds nothing when
        /// concatenated.
        /// </summary>
        private static string _EscapeCriteriaValue(string Value)
        {
            if (Value == null)
                return Value;
            return Value.Replace("'", "''");
        }
    }
}
