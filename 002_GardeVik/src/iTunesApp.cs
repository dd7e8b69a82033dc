/*
 * Reports whether iTunes is installed and up to date, without changing it. Unlike the
 * registry-based lookups, the version is read from one fixed path under strProgramFiles, so an
 * install in any other folder is not found. The constructor stores that version in appVer and sets
 * appDetected from it before registering one manual-update check. StartSecurityCheck then compares
 * appVer with the expected version from resources, or reports that no automatic update is
 * possible.
 */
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
    // iTunes Class
    public class iTunesApp : AppClass
    {
        /// <summary>
        /// Version of iTunes.exe as returned, untrimmed. It is empty when the file yields no
        /// version.
        /// </summary>
        private string appVer = "";

        // Public methods ------------------------------------------------------------------------
        public iTunesApp(GardeVikUserEnv ahUsrEnv)
        {
            // Add securitychecks
            appID = 21;
            appName = "Apple iTunes";
            appInfo = resManager.GetString("iTunesInformation");
            appDetected = false;
            usrEnv = ahUsrEnv;

            // Get Application Data
            appDetected = GetAppVersion();

            // Built after GetAppVersion, so the check starts with the detection result.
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
            // mode, with code "1", and the method returns before the switch.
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
                        strVersions = resManager.GetString("_iTunesVersion_");

                        // The version passes on an exact match with the expected version from
                        // resources, or when CheckBestVer accepts appVer. Otherwise sWARN is set
                        // and the message names the expected version.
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
                        // Fix mode never updates iTunes. It only marks the check sNOTFIXED.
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

            string strVer = "";
            string strPath = "";

            // Path
            strPath = usrEnv.strProgramFiles + "\\iTunes\\iTunes.exe";
            // strProgramFiles must already be filled in the shared environment. If it is empty,
            // the path starts with a backslash.
            strVer = GetVersionFromPath(strPath, 0);
            appVer = strVer;

            // An empty version string is the only signal that iTunes was not found.
            if (appVer == "")
                return (false);

            return (true);
        }
    }// iTunes
}
