// Stand-in for the SCOM SDK (Microsoft.EnterpriseManagement): monitoring classes, objects, alerts
// and custom events, read from and written to the state file of the ManagementGroup.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.EnterpriseManagement.Configuration;

namespace Microsoft.EnterpriseManagement.Configuration
{
    /// <summary>
    /// Holds only NetworkDevice in this stub, unlike the SDK's enum, which names many system
    /// classes.
    /// </summary>
    public enum SystemMonitoringClass
    {
        NetworkDevice
    }

    public enum ManagementPackAlertSeverity
    {
        Information,
        Warning,
        Error
    }

    public class MonitoringClassProperty
    {
        internal MonitoringClassProperty(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class MonitoringClass
    {
        internal MonitoringClass(XElement element)
        {
            Name = (string)element.Attribute("Name");
            PropertyCollection = element.Elements("Property").Select(p => new MonitoringClassProperty(p.Value)).ToList().AsReadOnly();
        }

        public string Name { get; private set; }

        /// <summary>The class's properties in the order the state file gives them.</summary>
        public ReadOnlyCollection<MonitoringClassProperty> PropertyCollection { get; private set; }

        public MonitoringClassProperty GetMonitoringProperty(string name)
        {
            return PropertyCollection.First(p => p.Name == name);
        }
    }
}

namespace Microsoft.EnterpriseManagement.Monitoring
{
    /// <summary>Field ='value' terms joined by AND, with quotes in a value doubled.</summary>
    public class MonitoringAlertCriteria
    {
        private readonly Dictionary<string, string> terms = new Dictionary<string, string>();

        public MonitoringAlertCriteria(string criteria)
        {
            // Only equality terms joined by AND parse here, and anything else throws
            // ArgumentException. The SDK's criteria also accept OR, NOT, LIKE and comparison
            // operators.
            Match match = Regex.Match(criteria, @"^(?:\s*(\w+)\s*=\s*'((?:[^']|'')*)'\s*(?:AND|$))+$");
            if (!match.Success)
                throw new ArgumentException("Unsupported criteria: " + criteria);
            for (int i = 0; i < match.Groups[1].Captures.Count; i++)
                terms[match.Groups[1].Captures[i].Value] = match.Groups[2].Captures[i].Value.Replace("''", "'");
        }

        internal bool Matches(XElement alert)
        {
            return terms.All(t => (string)alert.Attribute(t.Key) == t.Value);
        }
    }

    public class MonitoringAlert
    {
        private readonly ManagementGroup mg;
        private readonly XElement element;

        internal MonitoringAlert(ManagementGroup mg, XElement element)
        {
            this.mg = mg;
            this.element = element;
            ResolutionState = (byte)(int)element.Attribute("ResolutionState");
        }

        public string CustomField1 { get { return (string)element.Attribute("CustomField1"); } }
        public ManagementPackAlertSeverity Severity
        {
            get { return (ManagementPackAlertSeverity)Enum.Parse(typeof(ManagementPackAlertSeverity), (string)element.Attribute("Severity")); }
        }

        /// <summary>Kept on this copy until Update writes it back.</summary>
        public byte ResolutionState { get; set; }

        /// <summary>
        /// The comment is ignored in this stub, while the SDK's Update records it in the alert's
        /// history. Here only the resolution state is written back, to the state file.
        /// </summary>
        public void Update(string comment)
        {
            element.SetAttributeValue("ResolutionState", ResolutionState);
            mg.Save();
        }
    }

    public class MonitoringObject
    {
        private readonly ManagementGroup mg;
        private readonly XElement element;

        internal MonitoringObject(ManagementGroup mg, XElement element)
        {
            this.mg = mg;
            this.element = element;
        }

        public string DisplayName { get { return (string)element.Attribute("DisplayName"); } }

        public object GetMonitoringPropertyValue(MonitoringClassProperty property)
        {
            return element.Elements("Value").Where(v => (string)v.Attribute("Property") == property.Name).Select(v => v.Value).FirstOrDefault();
        }

        public void InsertCustomMonitoringEvent(CustomMonitoringEvent monitoringEvent)
        {
            element.Add(new XElement("Event",
                new XAttribute("Publisher", monitoringEvent.PublisherName),
                new XAttribute("Number", monitoringEvent.EventNumber),
                new XAttribute("Level", monitoringEvent.LevelId),
                new XAttribute("User", monitoringEvent.User),
                new XElement("Message", monitoringEvent.Message.Message),
                new XElement("Data", monitoringEvent.EventData)));
            mg.Save();
        }
    }

    public class CustomMonitoringObject
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public CustomMonitoringObject(MonitoringClass monitoringClass)
        {
            Class = monitoringClass;
        }

        internal MonitoringClass Class { get; private set; }

        public void SetMonitoringPropertyValue(MonitoringClassProperty property, object value)
        {
            Values[property.Name] = value;
        }
    }

    public class CustomMonitoringEventMessage
    {
        public CustomMonitoringEventMessage(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    public class CustomMonitoringEvent
    {
        public CustomMonitoringEvent(string publisherName, int eventNumber)
        {
            PublisherName = publisherName;
            EventNumber = eventNumber;
        }

        public string PublisherName { get; private set; }
        public int EventNumber { get; private set; }
        public string EventData { get; set; }
        public CustomMonitoringEventMessage Message { get; set; }
        public string User { get; set; }
        public int LevelId { get; set; }
    }
}
