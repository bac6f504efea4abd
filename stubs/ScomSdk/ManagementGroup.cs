// Stand-in for the SCOM SDK (Microsoft.EnterpriseManagement): SCOM is a server that commands other
// machines, so this keeps its management group in one XML file, named by the environment variable
// SCOM_STATE (else scom-state.xml in the current directory), with only what this pack calls. Each
// connection stands in the file as a Session element until it is disposed.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Xml.Linq;
using Microsoft.EnterpriseManagement.Administration;
using Microsoft.EnterpriseManagement.Common;
using Microsoft.EnterpriseManagement.Configuration;
using Microsoft.EnterpriseManagement.Monitoring;

namespace Microsoft.EnterpriseManagement
{
    public class ManagementGroupConnectionSettings
    {
        public ManagementGroupConnectionSettings(string serverName)
        {
            ServerName = serverName;
        }

        public string ServerName { get; private set; }
        public string Domain { get; set; }
        public string UserName { get; set; }
        public SecureString Password { get; set; }
    }

    public class ManagementGroup : IDisposable
    {
        private readonly string statePath;
        private readonly string session = Guid.NewGuid().ToString();
        internal readonly XElement State;

        public ManagementGroup(string serverName) : this(new ManagementGroupConnectionSettings(serverName))
        {
        }

        /// <summary>
        /// The settings' Domain, UserName and Password are never read here, so any credentials
        /// connect, whereas the SCOM SDK authenticates the connection with them; only ServerName is
        /// used, and only to check that it resolves.
        /// </summary>
        public ManagementGroup(ManagementGroupConnectionSettings settings)
        {
            // Throws SocketException for a server name that doesn't resolve.
            Dns.GetHostEntry(settings.ServerName);
            statePath = Environment.GetEnvironmentVariable("SCOM_STATE") ?? "scom-state.xml";
            if (!File.Exists(statePath))
                throw new ServiceNotRunningException("No SCOM state file at " + Path.GetFullPath(statePath));
            State = XDocument.Load(statePath).Root;
            State.Add(new XElement("Session", new XAttribute("Id", session)));
            Save();
            IsConnected = true;
        }

        /// <summary>Ends the session, leaving the rest of the file as other connections wrote it.</summary>
        public void Dispose()
        {
            if (!IsConnected)
                return;
            XDocument now = XDocument.Load(statePath);
            now.Root.Elements("Session").Where(s => (string)s.Attribute("Id") == session).Remove();
            Write(now);
            IsConnected = false;
        }

        public bool IsConnected { get; private set; }

        internal void Save()
        {
            Write(State.Document);
        }

        /// <summary>Written beside the file and renamed over it, so that a reader never meets it half written.</summary>
        private void Write(XDocument state)
        {
            state.Save(statePath + ".new");
            File.Replace(statePath + ".new", statePath, null);
        }

        public ReadOnlyCollection<MonitoringAlert> GetMonitoringAlerts(MonitoringAlertCriteria criteria)
        {
            return State.Elements("Alert").Where(criteria.Matches).Select(a => new MonitoringAlert(this, a)).ToList().AsReadOnly();
        }

        public ReadOnlyCollection<MonitoringClass> GetMonitoringClasses(string name)
        {
            List<MonitoringClass> found = State.Elements("Class").Where(c => (string)c.Attribute("Name") == name)
                .Select(c => new MonitoringClass(c)).ToList();
            if (found.Count == 0)
                throw new ObjectNotFoundException("No monitoring class " + name);
            return found.AsReadOnly();
        }

        public MonitoringClass GetMonitoringClass(SystemMonitoringClass systemClass)
        {
            return GetMonitoringClasses("System." + systemClass)[0];
        }

        public ReadOnlyCollection<MonitoringObject> GetMonitoringObjects(MonitoringClass monitoringClass)
        {
            return State.Elements("Object").Where(o => (string)o.Attribute("Class") == monitoringClass.Name)
                .Select(o => new MonitoringObject(this, o)).ToList().AsReadOnly();
        }

        public ManagementGroupAdministration GetAdministration()
        {
            return new ManagementGroupAdministration(this);
        }
    }
}

namespace Microsoft.EnterpriseManagement.Common
{
    public class ServiceNotRunningException : Exception
    {
        public ServiceNotRunningException(string message) : base(message)
        {
        }
    }

    public class ObjectNotFoundException : Exception
    {
        public ObjectNotFoundException(string message) : base(message)
        {
        }
    }
}

namespace Microsoft.EnterpriseManagement.Administration
{
    public class ManagementGroupAdministration
    {
        private readonly ManagementGroup mg;

        internal ManagementGroupAdministration(ManagementGroup mg)
        {
            this.mg = mg;
        }

        public ManagementServer GetRootManagementServer()
        {
            return new ManagementServer(mg);
        }
    }

    public class ManagementServer
    {
        private readonly ManagementGroup mg;

        internal ManagementServer(ManagementGroup mg)
        {
            this.mg = mg;
        }

        /// <summary>Each device becomes an object of its class, named by its first property.</summary>
        public void InsertRemotelyManagedDevices(IList<CustomMonitoringObject> devices)
        {
            foreach (CustomMonitoringObject device in devices)
            {
                XElement added = new XElement("Object", new XAttribute("Class", device.Class.Name),
                    new XAttribute("DisplayName", device.Values[device.Class.PropertyCollection[0].Name]));
                foreach (MonitoringClassProperty property in device.Class.PropertyCollection)
                    added.Add(new XElement("Value", new XAttribute("Property", property.Name), device.Values[property.Name]));
                mg.State.Add(added);
            }
            mg.Save();
        }
    }
}
