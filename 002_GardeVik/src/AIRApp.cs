/*
 * Reports whether Adobe AIR is installed and whether its version is current, without ever changing
 * the installation. The constructor reads the version once through GetAppVersion into appVer, sets
 * appDetected from the result and then registers one manual-update check. StartSecurityCheck later
 * fills in that check. In check mode (bCheck true) it writes the checkGet fields and otherwise the
 * checkSet fields. A missing install gives an error in either mode before the switch is reached.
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
    // AIR Class
    public class AIRApp : AppClass
    {
        /// <summary>
        /// Version text cut at its first space. It stays empty when the DLL yields no version, and
        /// appDetected is then false.
        /// </summary>
        private string appVer = "";

        // Public methods ------------------------------------------------------------------------
        public AIRApp(GardeVikUserEnv ahUsrEnv)
        {
            // Add securitychecks
            appID = 23;
            appName = "Adobe AIR";
            appInfo = resManager.GetString("AIRInformation");
            appDetected = false;
            usrEnv = ahUsrEnv;

            // Get Application Data
            appDetected = GetAppVersion();

            // GetAppVersion has already run at this point, so the check is created with the
            // appDetected value it returned.
            SecurityCheck secCheck = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            secCheck.checkID = 1;
            secCheck.checkName = resManager.GetString("GenericCheckVersion");
            secCheck.updateManual = true;
            securityChecks.Add(secCheck);

            // iSecChecks mirrors the list size, which is one here.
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

            // This guard covers every check ID. With no detected install, the error goes into the
            // Get or Set fields according to the mode, the result text carries code "1", and the
            // same secCheck object is returned.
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
                        strVersions = resManager.GetString("_AIRVersion_");

                        // The version passes on an exact string match with the expected version
                        // from resources, or when CheckBestVer accepts it. Otherwise sWARN is set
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
                        // AIR cannot be updated from here, so fix mode only reports sNOTFIXED with
                        // the manual-update message.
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

            int idx = 0;
            string strVer = "";
            string strPath = "";

            // Path
            strPath = usrEnv.strCommonProgramFiles + "\\Adobe AIR\\Versions\\1.0\\Adobe AIR.dll";
            
            // An empty result is the only failure signal. In that case appVer keeps its empty
            // value and the app is reported as not detected.
            strVer = GetVersionFromPath(strPath, 0);
            if (strVer == "")
            return (false);
    
            // Cut string
            idx = strVer.IndexOf(" ");
            // Only the text before the first space is kept, so "1.5.3 beta" becomes "1.5.3". When
            // there is no space, IndexOf returns -1 and idx becomes the full length, so the whole
            // string is kept.
            if (idx < 0)
                idx = strVer.Length;
            
            strVer = strVer.Substring(0, idx);
            appVer = strVer;

            return (true);
        }
    }// AIRApp
}
