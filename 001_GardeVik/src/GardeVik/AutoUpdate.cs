/*
 * Downloads an XML update description, compares its version with the running one and, if the user
 * agrees, fetches an installer, checks its hash and hands it to a separate launcher before the
 * application exits. A caller must set webClient, ahApps and parentForm, then call SetURLConfig so
 * LoadConfig fills the config fields, then CheckVersion, and only then StartUpdate, which uses the
 * stored URL and hash. The last-update time is written through the service client but read
 * straight from the registry.
 */
using System;
using System.Text;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;
using System.Resources;
using System.Reflection;

namespace GardeVik
{
    public class AutoUpdate
    {
        public MainForm parentForm = null;

        public ResourceManager resManager;
        public WebClientAH webClient;
        public GardeVikServiceClient ahApps;

        /// <summary>
        /// The launcher is expected in the same folder as the running executable; StartUpdate shows
        /// an error instead of launching if it is absent.
        /// </summary>
        private string updateLauncher = Path.GetDirectoryName(Application.ExecutablePath) + @"\GardeVikULauncher.exe";

        private string fileName = "ah_update.exe";
        private string dirName = Environment.GetEnvironmentVariable("APPDATA") + @"\GardeVik\update";
        private string updatePath = "";

        private string configVersion = "";
        private string configHash = "";
        private string configUpdateURL = "";
        private string configExp = "";

        /// <summary>
        /// The Global\ prefix makes the mutex visible across all sessions on the machine, not just
        /// the current one.
        /// </summary>
        private Mutex mutexUpdate = new Mutex(false, @"Global\AHUpdate");

        public AutoUpdate()
        {
            // Blocks until no other holder, in any session, owns the mutex, so a second process
            // constructing AutoUpdate waits here.
            mutexUpdate.WaitOne();
            resManager = new ResourceManager("PelbeRex.Resources", Assembly.GetExecutingAssembly());

            if (!Directory.Exists(dirName))
            {
                Directory.CreateDirectory(dirName);
            }

            updatePath = dirName + @"\" + fileName;

            // Removes a download left from an earlier run, so StartUpdate never hashes a stale
            // file under the same name.
            if (File.Exists(updatePath))
            {
                File.Delete(updatePath);
            }
        }

        public bool SetURLConfig(string urlConfig)
        {
            // An empty string from GetFile is treated as a failed fetch.
            string strConfig = webClient.GetFile(urlConfig, "");

            if (strConfig == "")
            {
                return false;
            }

            if (!LoadConfig(strConfig))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns 0 when the config is missing or incomplete, 1 when the versions differ and 2
        /// when they match. The comparison is plain string inequality, so "1.2" against "1.10"
        /// gives 1 even though neither is checked to be newer.
        /// </summary>
        public int CheckVersion(string strVersion)
        {
            if (configVersion == "" || configHash == "" || configUpdateURL == "")
            {
                return 0;
            }

            if (configVersion != strVersion)
            {
                return 1;
            }

            return 2;
        }

        private bool CheckIntegrity(string filePath, string fileHash)
        {
            StringBuilder sb = new StringBuilder();
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] hash = null;
            int i;

            if (!File.Exists(filePath))
            {
                return false;
            }

            FileStream fs = new FileStream(filePath, FileMode.Open);
            hash = md5.ComputeHash(fs);
            fs.Close();

            // Builds lowercase hex, two characters per byte, giving 32 characters for MD5's 16
            // bytes. The comparison below is case-sensitive, so a hash written in uppercase in the
            // config never matches.
            for (i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("x2"));
            }

            if (sb.ToString() != fileHash)
            {
                return false;
            }

            return true;
        }

        private bool LoadConfig(string xmlStr)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlNode xmlAttribute = null;

            // With no resolver, the parser does not fetch external DTDs or entities named in the
            // downloaded XML.
            xmlDoc.XmlResolver = null;

            try
            {
                xmlDoc.LoadXml(xmlStr);
            }
            catch (XmlException)
            {
                return false;
            }

            // Only the first config element anywhere in the document is read; any others are
            // ignored.
            XmlNodeList nodeApp = xmlDoc.GetElementsByTagName("config");
            XmlNode node = nodeApp.Item(0);
            if (node == null)
            {
                return false;
            }

            xmlAttribute = node.Attributes.GetNamedItem("version");
            if (xmlAttribute == null)
            {
                return false;
            }
            // Fields are assigned one by one, so if a later attribute is missing, the earlier
            // fields already hold the new values while the rest keep their previous ones.
            configVersion = xmlAttribute.Value;

            xmlAttribute = node.Attributes.GetNamedItem("hash");
            if (xmlAttribute == null)
            {
                return false;
            }
            configHash = xmlAttribute.Value;

            xmlAttribute = node.Attributes.GetNamedItem("url");
            if (xmlAttribute == null)
            {
                return false;
            }
            configUpdateURL = xmlAttribute.Value;

            // The exp attribute is optional; when absent, configExp keeps its prior value,
            // initially empty.
            xmlAttribute = node.Attributes.GetNamedItem("exp");
            if (xmlAttribute != null)
            {
                configExp = xmlAttribute.Value;
            }

            return true;
        }

        public string GetExpDate()
        {
            return configExp;
        }

        /// <summary>
        /// The write goes through the service client rather than the local registry API; any
        /// exception is swallowed and reported only as false, which StartUpdate ignores.
        /// </summary>
        private bool SetLastUpdate()
        {
            try
            {
                ahApps.SetHKLMValue(@"SOFTWARE\GardeVik", "ah_lastupdate", DateTime.Now.ToString());
            }
            catch
            {
                return false;
            }

            return true;
        }

        public string GetLastUpdate()
        {
            string strTemp = "";
            string output = "";
            RegistryKey rk;

            rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GardeVik");
            if (rk == null)
            {
                return output;
            }

            // A missing value yields "", so output stays empty.
            strTemp = (string)rk.GetValue("ah_lastupdate", "");
            rk.Close();
            if (strTemp != "")
            {
                try
                {
                    // Parsing and reformatting use the current culture; a stored string that does
                    // not parse leaves output empty instead of throwing.
                    output = Convert.ToDateTime(strTemp).ToString();
                }
                catch (FormatException)
                {

                }
            }

            return output;
        }

        public bool StartUpdate()
        {
            try
            {
                // The second argument is the target path, so the installer lands at updatePath,
                // which CheckIntegrity reads below. Only a WebException is caught here.
                webClient.GetFile(configUpdateURL, updatePath);
            }
            catch (WebException)
            {
                return false;
            }

            // TopMost is raised only while the message box is open, to bring it in front of other
            // windows, and then cleared.
            parentForm.TopMost = true;
            DialogResult result = MessageBox.Show(parentForm, resManager.GetString("UPDATE_INSTALL"), "GardeVik",
                MessageBoxButtons.YesNo);
            parentForm.TopMost = false;

            if (result == DialogResult.Yes)
            {
                // The hash is checked only after the user answers Yes; a mismatch shows an error
                // and returns false.
                if (!CheckIntegrity(updatePath, configHash))
                {
                    parentForm.TopMost = true;
                    MessageBox.Show(parentForm, resManager.GetString("UPDATE_INSTALL_ERROR"), "GardeVik",
                       MessageBoxButtons.OK, MessageBoxIcon.Information);
                    parentForm.TopMost = false;
                    return false;
                }

                if (File.Exists(updateLauncher))
                {
                    ProcessStartInfo psi = new ProcessStartInfo(updateLauncher);
                    // The path is quoted so a profile folder containing spaces reaches the
                    // launcher as a single argument.
                    psi.Arguments = "\"" + dirName + @"\" + fileName + "\"";
                    Process.Start(psi);

                    SetLastUpdate();

                    // The application closes right after starting the launcher.
                    Application.Exit();
                }
                else
                {
                    parentForm.TopMost = true;
                    MessageBox.Show(parentForm, resManager.GetString("UPDATE_INSTALL_ERROR"), "GardeVik",
                       MessageBoxButtons.OK, MessageBoxIcon.Information);
                    parentForm.TopMost = false;
                }

            }

            // True is also returned when the user declines or when the launcher is missing, so
            // true does not mean an update was installed.
            return true;
        }

    }
}
