/*
 * Reads SCOMConfigure.xml from the application's base directory and copies its SCOM root
 * management server, domain, account and password into this object, so Load must run before
 * GetRootMgntSVR. A missing file or any error keeps the values from before the call, which are
 * empty by default. With XmlResolver null, no external resource the XML refers to is fetched.
 */
namespace SCOMXMLLoader
{
    using System;
    using System.IO;
    using System.Xml;

    public class SCOMXMLLoader
    {
        public string Domain = "";
        public string Account = "";
        public string Password = "";

        private string RootMgntSVR = "";
        private string folderLocation = AppDomain.CurrentDomain.BaseDirectory;

        public void Load()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            string ConfigureFile = Path.Combine(folderLocation, "SCOMConfigure.xml");

            try
            {
                if (File.Exists(ConfigureFile))
                {
                    xmlDoc.Load(ConfigureFile);
                    XmlNode SCOM = xmlDoc.SelectSingleNode("//SCOM");
                    // A missing element throws on InnerText and stops the reads that follow. If
                    // Account is absent, RootMgntSVR and Domain take their new values while
                    // Account and Password keep their old ones.
                    this.RootMgntSVR = SCOM.SelectSingleNode("RootMgntSVR").InnerText;
                    this.Domain = SCOM.SelectSingleNode("Domain").InnerText;
                    this.Account = SCOM.SelectSingleNode("Account").InnerText;
                    this.Password = SCOM.SelectSingleNode("Password").InnerText;
                }
            }
            catch (Exception)
            {
            }
        }

        public string GetRootMgntSVR()
        {
            return this.RootMgntSVR;
        }
    }
}
