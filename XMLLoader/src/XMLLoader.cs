/*
 * Persists a management configuration as Configure.xml in the application's base directory and
 * reads it back into public string lists. Save writes one BMC element per account/password pair,
 * one Configure element per IP range, and always a single Scheduling element, all under a
 * ConfigureXML root. Load finds those elements anywhere in the file and appends each child
 * element's text to the matching list, so the lists work as parallel arrays where index i across
 * related lists comes from the same element. Clear empties every list.
 */
namespace XMLLoader
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    public class XMLLoader
    {
        /// <summary>
        /// Filled only by Load, which appends and never clears first, so calling Load twice without
        /// Clear doubles every entry.
        /// </summary>
        public List<string> BMCaccount = new List<string>();
        public List<string> BMCpassword = new List<string>();
        public List<string> IPstart = new List<string>();
        public List<string> IPend = new List<string>();
        /// <summary>
        /// Gets one entry per Configure element, but Save repeats a single root value into each
        /// element, so after a round trip all entries are equal.
        /// </summary>
        public List<string> RootMgntSVR = new List<string>();
        public List<string> MgntSVR = new List<string>();
        public List<string> MgntSVRIP = new List<string>();
        /// <summary>
        /// Save writes exactly one Scheduling element, so after loading its own file these three
        /// lists hold one entry each.
        /// </summary>
        public List<string> SchedulingWeek = new List<string>();
        public List<string> SchedulingHour = new List<string>();
        public List<string> SchedulingMinute = new List<string>();

        /// <summary>
        /// Trimming any trailing slashes before adding one separator gives the same prefix whether
        /// or not the base directory already ends in one, so "C:\app\" and "C:\app" both become
        /// "C:\app\".
        /// </summary>
        private string folderLocation = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\') + Path.DirectorySeparatorChar;

        /// <summary>
        /// Saved_BMCpassword must have at least as many items as Saved_BMCaccount, and Saved_IPend,
        /// Saved_MgntSVR and Saved_MgntSVRIP at least as many as Saved_IPstart; otherwise indexing
        /// throws, the catch closes the writer, and no exception reaches the caller.
        /// </summary>
        public void Save(List<string> Saved_BMCaccount, List<string> Saved_BMCpassword, List<string> Saved_IPstart, List<string> Saved_IPend, string Saved_RootMgntSVR, List<string> Saved_MgntSVR, List<string> Saved_MgntSVRIP, string Saved_SchedulingWeek, string Saved_SchedulingHour, string Saved_SchedulingMinute)
        {
            // Creates or overwrites the file; a null encoding makes the writer emit UTF-8.
            XmlTextWriter writer = new XmlTextWriter(folderLocation + "Configure.xml", null);
            try
            {
                writer.WriteStartElement("ConfigureXML");
                if (Saved_BMCaccount != null && Saved_BMCaccount.Count > 0)
                {
                    for (int i = 0; i < Saved_BMCaccount.Count; i++)
                    {
                        writer.WriteStartElement("BMC");
                        writer.WriteStartElement("BMCaccount");
                        writer.WriteString(Saved_BMCaccount[i]);
                        writer.WriteEndElement();
                        writer.WriteStartElement("BMCpassword");
                        writer.WriteString(Saved_BMCpassword[i]);
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                }
                // A null Saved_RootMgntSVR suppresses every Configure element even when IP ranges
                // are given.
                if (Saved_IPstart != null && Saved_IPstart.Count > 0 && Saved_RootMgntSVR != null)
                {
                    for (int i = 0; i < Saved_IPstart.Count; i++)
                    {
                        writer.WriteStartElement("Configure");
                        writer.WriteStartElement("IPstart");
                        writer.WriteString(Saved_IPstart[i]);
                        writer.WriteEndElement();
                        writer.WriteStartElement("IPend");
                        writer.WriteString(Saved_IPend[i]);
                        writer.WriteEndElement();
                        writer.WriteStartElement("RootMgntSVR");
                        writer.WriteString(Saved_RootMgntSVR);
                        writer.WriteEndElement();
                        writer.WriteStartElement("MgntSVR");
                        writer.WriteString(Saved_MgntSVR[i]);
                        writer.WriteEndElement();
                        writer.WriteStartElement("MgntSVRIP");
                        writer.WriteString(Saved_MgntSVRIP[i]);
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                }

                // Written even when both lists above were empty, so the file always holds at least
                // the root and a Scheduling element.
                writer.WriteStartElement("Scheduling");
                writer.WriteStartElement("SchedulingWeekofDay");
                writer.WriteString(Saved_SchedulingWeek);
                writer.WriteEndElement();
                writer.WriteStartElement("SchedulingHourofDay");
                writer.WriteString(Saved_SchedulingHour);
                writer.WriteEndElement();
                writer.WriteStartElement("SchedulingMinuteofHour");
                writer.WriteString(Saved_SchedulingMinute);
                writer.WriteEndElement();
                writer.WriteEndElement();
                // Closes the ConfigureXML root; the line before closes Scheduling.
                writer.WriteEndElement();
                writer.Flush();
                writer.Close();
            }
            catch (Exception)
            {
                writer.Close();
            }
        }

        public void Load()
        {
            XmlDocument xmlDoc = new XmlDocument();
            // Without a resolver, the document loads without fetching any external DTD or entity
            // it references.
            xmlDoc.XmlResolver = null;
            string ConfigureFile = "Configure.xml";

            try
            {
                // A missing file leaves the lists as they were and raises nothing.
                if (File.Exists(folderLocation + ConfigureFile))
                {
                    xmlDoc.Load(folderLocation + ConfigureFile);
                    // The "//" path matches these elements at any depth, not only directly under
                    // ConfigureXML.
                    XmlNodeList BMCList = xmlDoc.SelectNodes("//BMC");
                    XmlNodeList ConfigureList = xmlDoc.SelectNodes("//Configure");
                    XmlNodeList SchedulingList = xmlDoc.SelectNodes("//Scheduling");
                    for (int i = 0; i < BMCList.Count; i++)
                    {
                        // If a BMC element lacks this child, SelectSingleNode returns null and
                        // reading InnerText throws, so one malformed element sends Load to the
                        // catch.
                        this.BMCaccount.Add(BMCList[i].SelectSingleNode("BMCaccount").InnerText);
                        this.BMCpassword.Add(BMCList[i].SelectSingleNode("BMCpassword").InnerText);
                    }

                    for (int i = 0; i < ConfigureList.Count; i++)
                    {
                        this.IPstart.Add(ConfigureList[i].SelectSingleNode("IPstart").InnerText);
                        this.IPend.Add(ConfigureList[i].SelectSingleNode("IPend").InnerText);
                        this.RootMgntSVR.Add(ConfigureList[i].SelectSingleNode("RootMgntSVR").InnerText);
                        this.MgntSVR.Add(ConfigureList[i].SelectSingleNode("MgntSVR").InnerText);
                        this.MgntSVRIP.Add(ConfigureList[i].SelectSingleNode("MgntSVRIP").InnerText);
                    }

                    for (int i = 0; i < SchedulingList.Count; i++)
                    {
                        this.SchedulingWeek.Add(SchedulingList[i].SelectSingleNode("SchedulingWeekofDay").InnerText);
                        this.SchedulingHour.Add(SchedulingList[i].SelectSingleNode("SchedulingHourofDay").InnerText);
                        this.SchedulingMinute.Add(SchedulingList[i].SelectSingleNode("SchedulingMinuteofHour").InnerText);
                    }
                }
            }
            catch (Exception)
            {
                // A file that can't be read whole leaves no settings rather than part of them.
                this.Clear();
            }
        }

        /// <summary>
        /// Also removes entries from earlier loads, so calling this before Load gives a fresh read.
        /// </summary>
        public void Clear()
        {
            this.BMCaccount.Clear();
            this.BMCpassword.Clear();
            this.IPstart.Clear();
            this.IPend.Clear();
            this.RootMgntSVR.Clear();
            this.MgntSVR.Clear();
            this.MgntSVRIP.Clear();
            this.SchedulingHour.Clear();
            this.SchedulingWeek.Clear();
            this.SchedulingMinute.Clear();
        }
    }
}
