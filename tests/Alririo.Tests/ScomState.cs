using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Alririo.Tests
{
    /// <summary>A copy of the SCOM stand-in's starter state, with the given alerts open.</summary>
    static class ScomState
    {
        public static string New(params XElement[] alerts)
        {
            TestEnv.NewEventLog();
            XDocument state = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scom-state.xml"));
            state.Root.Add(alerts);
            string path = Path.Combine(TestEnv.NewDir(), "scom-state.xml");
            state.Save(path);
            Environment.SetEnvironmentVariable("SCOM_STATE", path);
            return path;
        }

        public static XElement Alert(string pair, string component, string severity)
        {
            return new XElement("Alert", new XAttribute("CustomField1", pair), new XAttribute("CustomField2", "127.0.0.2"),
                new XAttribute("MonitoringObjectDisplayName", component), new XAttribute("ResolutionState", 0), new XAttribute("Severity", severity));
        }

        /// <summary>
        /// Reads the state while a parser of this process may write it: Mono holds one process to
        /// the file's sharing rules, and a plain read would refuse the writer.
        /// </summary>
        static XDocument Load(string path)
        {
            using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return XDocument.Load(file);
        }

        public static XElement[] Events(string path, string component)
        {
            return Load(path).Root.Elements("Object")
                .Single(o => (string)o.Attribute("Class") == "Alririo.Server.OOB." + component).Elements("Event").ToArray();
        }

        /// <summary>The connections still open on the stand-in's management group.</summary>
        public static int Sessions(string path)
        {
            return Load(path).Root.Elements("Session").Count();
        }

        public static string ResolutionState(string path, string pair)
        {
            return Load(path).Root.Elements("Alert").Single(a => (string)a.Attribute("CustomField1") == pair)
                .Attribute("ResolutionState").Value;
        }
    }
}
