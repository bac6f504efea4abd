namespace ImportPETTable
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// One row of the PET table: what a sensor type, event type and offset mean.
    /// </summary>
    public class PETEvent
    {
        public string Class;
        public string Type;
        public string Event;
        public string Severity;
    }

    /// <summary>
    /// The table of PET events, imported from PETTable.xml in the program's folder.
    /// </summary>
    public class PETTable
    {
        private Dictionary<string, PETEvent> m_Events = new Dictionary<string, PETEvent>();

        public PETTable()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            string TableFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PETTable.xml");

            try
            {
                if (File.Exists(TableFile))
                {
                    xmlDoc.Load(TableFile);
                    foreach (XmlElement row in xmlDoc.SelectNodes("//PET"))
                    {
                        m_Events[Key(row.GetAttribute("SensorType"), row.GetAttribute("EventType"), row.GetAttribute("Offset"))] = new PETEvent
                        {
                            Class = row.GetAttribute("Class"),
                            Type = row.GetAttribute("Type"),
                            Event = row.GetAttribute("Event"),
                            Severity = row.GetAttribute("Severity")
                        };
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The row of that sensor type, event type and offset, or null where the table has none.
        /// </summary>
        public PETEvent Find(int SensorType, int EventType, int Offset)
        {
            PETEvent found;
            m_Events.TryGetValue(Key(SensorType.ToString(), EventType.ToString(), Offset.ToString()), out found);
            return found;
        }

        private static string Key(string SensorType, string EventType, string Offset)
        {
            return SensorType + "_" + EventType + "_" + Offset;
        }
    }
}
