/*
 * Reports whether Pidgin is installed and whether its version is current, without changing
 * anything. The constructor finds the install folder through the Pidgin registry key, reads the
 * version of pidgin.exe into appVer, sets appDetected from that, and registers one manual-update
 * check. StartSecurityCheck fills the Get fields in check mode and the Set fields in fix mode, or
 * writes an error when nothing was detected.
 */
using System;
using System.ServiceProcess;
using System.Text;
using System.Management;
using System.IO;
using System.Resources;
using System.Windows.Forms;

using Microsoft.Win32;
using NetFwTypeLib;

// Namespace
namespace GardeVik
{
    // Pidgin Class
    public class PidginApp : AppClass
    {
        /// <summary>
        /// Version of pidgin.exe as returned, with no trimming or space removal. It is empty when
        /// the program was not found.
        /// </summary>
        private string appVer = "";

        // Public methods ------------------------------------------------------------------------
        public PidginApp(GardeVikUserEnv ahUsrEnv)
        {
            // Add securitychecks
            appID = 19;
            appName = "Pidgin";
            appInfo = resManager.GetString("PidginInformation");
            appDetected = false;
            usrEnv = ahUsrEnv;

            // Get Application Data
            appDetected = GetAppVersion();

            // The check is created after GetAppVersion, so it carries that method's detection
            // result.
            SecurityCheck secCheck = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            secCheck.checkID = 1;
            secCheck.checkName = resManager.GetString("GenericCheckVersion");
            secCheck.updateManual = true;
            securityChecks.Add(secCheck);

            iSecChecks = securityChecks.Count;
        }

        //
        // StartSecurityCheck
        // Performs the security checks
        //
        public override SecurityCheck StartSecurityCheck(SecurityCheck secCheck, bool bCheck, bool bBackup)
        {
            // Timestamp
            secCheck.Timestamp();

            // With no detected install, the error goes into the Get or Set fields according to the
            // mode, with code "1", before the switch.
            if (appDetected == false)
            {
                if (bCheck == true)
                {
                    secCheck.checkGetStatus = secCheck.sERROR;
                    secCheck.checkGetMsg = string.Format(resManager.GetString("GenericNotFound"), secCheck.checkName);
                    secCheck.checkGetResult = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "1");
                }
                else
                {
                    secCheck.checkSetStatus = secCheck.sERROR;
                    secCheck.checkSetMsg = string.Format(resManager.GetString("GenericNotFound"), secCheck.checkName);
                    secCheck.checkSetResult = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "1");
                }
                return (secCheck);
            }

            string strVersions;

            switch (secCheck.checkID)
            {
                case (1): //Check version
                    if (bCheck == true)
                    {
                        strVersions = resManager.GetString("_PidginVersion_");

                        // The version passes on an exact match with the expected version from
                        // resources, or when CheckBestVer accepts appVer. Otherwise sWARN is set
                        // and the expected version is named.
                        if (appVer == strVersions || CheckBestVer(appVer, strVersions))
                        {
                            secCheck.checkGetStatus = secCheck.sINFO;
                            secCheck.checkGetResult = appVer;
                            secCheck.checkGetMsg = string.Format(resManager.GetString("GenericUpToDate"), secCheck.appName);
                        }
                        else
                        {
                            secCheck.checkGetStatus = secCheck.sWARN;
                            secCheck.checkGetResult = appVer;
                            secCheck.checkGetMsg = string.Format(resManager.GetString("GenericNotUpToDate"), secCheck.appName, strVersions);
                        }
                    }
                    else
                    {
                        // Pidgin is not updated from here, so fix mode reports sNOTFIXED with the
                        // manual-update message.
                        secCheck.checkSetStatus = secCheck.sNOTFIXED;
                        secCheck.checkSetMsg = string.Format(resManager.GetString("GenericNoAutomaticUpdate"), secCheck.appName);
                    }
                    break;
            }

            return (secCheck);
        }

        // Private methods -----------------------------------------------------------------------

        //
        // GetAppVersion
        // Gets the installed application version
        //
        private bool GetAppVersion()
        {

            string strPath = "";

            // A missing key means Pidgin counts as not installed, and appVer stays empty.
            RegistryKey key = OpenSubKey("SOFTWARE\\pidgin\\");
            if (key == null)
                return (false);

            // Path
            strPath = System.Convert.ToString(key.GetValue(""));
            // GetValue("") reads the key's default value, which is used as the install folder. The
            // key is closed before the file lookup.
            key.Close();
            // If the default value is missing, Convert.ToString gives an empty string and the path
            // becomes just a backslash followed by pidgin.exe.
            appVer = GetVersionFromPath(strPath + "\\pidgin.exe", 0);

            // appVer was already assigned, so on failure it holds the empty string.
            if (appVer == "")
                return (false);

            return (true);
        }
    }// PidginApp
}
