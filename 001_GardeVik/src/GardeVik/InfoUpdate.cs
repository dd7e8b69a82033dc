/*
 * Fetches an XML notice with an id, text and optional link, and turns it into a display string the
 * first time each id is seen. SetURLConfig must run first so LoadInfo fills the fields, after
 * which GetInformation builds strInfo and records the id so a repeat call with the same notice
 * returns false.
 */
using System;
using System.Xml;
using System.Resources;
using System.Reflection;
using System.Text;
using System.Security.Cryptography;

namespace GardeVik
{
    class InfoUpdate
    {
        public WebClientAH webClient;
        public ResourceManager resManager;
        
        /// <summary>
        /// Stays empty until LoadInfo succeeds, and compared with lastID to detect a new notice.
        /// </summary>
        private string infoID = "";
        private string infoText = "";
        private string infoURL = "";
        private string lastID = "";

        public string strInfo = "";

        public InfoUpdate()
        {
            resManager = new ResourceManager("PelbeRex.Resources", Assembly.GetExecutingAssembly());
        }
        
        public bool SetURLConfig(string urlConfig)
        {
            // This local holds the raw XML and is separate from the public strInfo field, which
            // only GetInformation sets.
            string strInfo = webClient.GetFile(urlConfig, "");

            if (strInfo == "")
            {
                return false;
            }

            if (!LoadInfo(strInfo))
            {
                return false;
            }

            return true;
        }


        private bool LoadInfo(string xmlStr)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlNode xmlAttribute = null;

            xmlDoc.XmlResolver = null;

            try
            {
                xmlDoc.LoadXml(xmlStr);
            }
            catch (XmlException)
            {
                return false;
            }

            // Only the first info element in the document is read. All three attributes are
            // required, but an empty value is accepted.
            XmlNodeList nodeApp = xmlDoc.GetElementsByTagName("info");
            XmlNode node = nodeApp.Item(0);
            if (node == null)
            {
                return false;
            }

            xmlAttribute = node.Attributes.GetNamedItem("id");
            if (xmlAttribute == null)
            {
                return false;
            }
            infoID = xmlAttribute.Value;

            xmlAttribute = node.Attributes.GetNamedItem("text");
            if (xmlAttribute == null)
            {
                return false;
            }
            infoText = xmlAttribute.Value;

            xmlAttribute = node.Attributes.GetNamedItem("url");
            if (xmlAttribute == null)
            {
                return false;
            }
            infoURL = xmlAttribute.Value;

            return true;
        }


        public bool GetInformation()
        {
            string strClickHere = "";

            // lastID starts empty, so a notice whose id is "" is never shown.
            if (infoID == lastID)
            {
                return false;
            }

            if (infoText == "")
            {
                return false;
            }
            
            if (infoURL != "")
            {
                // The resource string is a format with {0} for the link; with no URL the result is
                // "text " with a trailing space.
                strClickHere = String.Format(resManager.GetString("INFO_CLICKHERE"), infoURL);
            }

            strInfo = String.Format("{0} {1}", infoText, strClickHere);

            // Updated only on success, so a notice rejected for empty text is checked again on the
            // next call.
            lastID = infoID;

            return true;

        }
    }
}
