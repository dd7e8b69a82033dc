/*
 * Checks two DivX components separately: the desktop player and the browser plug-in. Each one is
 * found through its own subkey under the DivX install registry key and is versioned from one file
 * in its install folder. The constructor probes both components into the appPlayer and
 * appWebPlayer flags and their version fields. It then registers check 1 for the player and check
 * 2 for the web player, but only for components that were found. StartSecurityCheck compares a
 * stored version with an expected version from resources in check mode, and in fix mode only
 * reports that no automatic update exists.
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
    // DivXPlayer Class
    public class DivXPlayerApp : AppClass
    {
        /// <summary>
        /// Set once by the constructor. StartSecurityCheck reads these flags, not the inherited
        /// appDetected field, to decide whether a component is present.
        /// </summary>
        private bool appPlayer = false;
        private bool appWebPlayer = false;
        /// <summary>
        /// Filled through the ref parameter of GetAppVersion. They stay empty when the component's
        /// key is missing, and they are emptied when the file yields no version.
        /// </summary>
        private string appPlayerVer = "";
        private string appWebPlayerVer = "";

        // Public methods ------------------------------------------------------------------------
        public DivXPlayerApp(GardeVikUserEnv ahUsrEnv)
        {
            // Add securitychecks
            appID = 20;
            appName = "DivX Plus Player";
            appInfo = resManager.GetString("DivXPlayerInformation");
            appDetected = false;
            usrEnv = ahUsrEnv;

            // Get Application Data
            appPlayer = GetAppVersion("Player", "DivX Plus Player.exe", ref appPlayerVer);
            // The two probes are independent, so neither, either or both components may be found.
            appWebPlayer = GetAppVersion("WebPlayer", "npdivx32.dll", ref appWebPlayerVer);

            // Player
            SecurityCheck secCheck = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            // The inherited appDetected is still false here, because this constructor never sets
            // it from a probe. Each check therefore has its own appDetected overwritten from its
            // component flag just below.
            secCheck.checkID = 1;
            secCheck.checkName = resManager.GetString("DivXPlayerVersion");
            secCheck.updateManual = true;
            if(appPlayer)
                secCheck.appDetected = true;
            else
                secCheck.appDetected = false;
            // A check for an absent component is not added to securityChecks.
            if(secCheck.appDetected)
                securityChecks.Add(secCheck);
            // iSecChecks is incremented whether or not the check was added. After construction it
            // is 2, while securityChecks may hold 0, 1 or 2 entries.
            iSecChecks++;

            // Web Player
            secCheck = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            secCheck.checkID = 2;
            secCheck.checkName = resManager.GetString("DivXPlayerWebVersion");
            secCheck.updateManual = true;
            if (appWebPlayer)
                secCheck.appDetected = true;
            else
                secCheck.appDetected = false;
            if (secCheck.appDetected)
                securityChecks.Add(secCheck);            
            iSecChecks++;
        }

        //
        // StartSecurityCheck
        // Performs the security checks
        //
        public override SecurityCheck StartSecurityCheck(SecurityCheck secCheck, bool bCheck, bool bBackup)
        {
            // Timestamp
            secCheck.Timestamp();
            // Holds the expected version from resources. It is assigned only in the branches that
            // compare versions.
            string strVersions;

            // Each check ID has its own presence guard because the two components are detected
            // separately. An ID other than 1 or 2 leaves only the timestamp set.
            switch (secCheck.checkID)
            {
                case (1): //Player

                    // With the player missing, the error goes into the Get or Set fields according
                    // to the mode, with code "1", and the method returns early.
                    if (appPlayer == false)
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

                    if (bCheck == true)
                    {
                        if (appPlayer == true)
                        {
                            // The player has its own expected-version resource, separate from the
                            // web plug-in's.
                            strVersions = resManager.GetString("_DivXPlayerVersion_");

                            // The version passes on an exact string match with the resource
                            // version, or when CheckBestVer accepts the installed one. Otherwise
                            // sWARN is set and the message names the expected version.
                            if (appPlayerVer == strVersions || CheckBestVer(appPlayerVer, strVersions))
                            {
                                secCheck.checkGetStatus = secCheck.sINFO;
                                secCheck.checkGetResult = appPlayerVer;
                                secCheck.checkGetMsg = string.Format(resManager.GetString("GenericUpToDate"), secCheck.checkName);
                            }
                            else
                            {
                                secCheck.checkGetStatus = secCheck.sWARN;
                                secCheck.checkGetResult = appPlayerVer;
                                secCheck.checkGetMsg = string.Format(resManager.GetString("GenericNotUpToDate"), secCheck.checkName, strVersions);
                            }
                        }
                        else
                        {
                            secCheck.checkGetStatus = secCheck.sERROR;
                            secCheck.checkGetMsg = string.Format(resManager.GetString("GenericNotFound"), secCheck.checkName);
                            secCheck.checkGetResult = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "1");
                        }
                    }
                    else
                    {
                        if (appPlayer == true)
                        {
                            // Fix mode never updates the player. It marks the check sNOTFIXED so
                            // the user updates it by hand.
                            secCheck.checkSetStatus = secCheck.sNOTFIXED;
                            secCheck.checkSetMsg = string.Format(resManager.GetString("GenericNoAutomaticUpdate"), secCheck.checkName);
                        }
                        else
                        {
                            secCheck.checkSetStatus = secCheck.sERROR;
                            secCheck.checkSetMsg = string.Format(resManager.GetString("GenericNotFound"), secCheck.checkName);
                            secCheck.checkSetResult = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "2");
                        }
                    }
                    break;
                case (2): //Web Player

                    // The same guard as for the player, but driven by the web plug-in's flag. The
                    // error is again code "1" with an early return.
                    if (appWebPlayer == false)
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

                    if (bCheck == true)
                    {
                        if (appWebPlayer == true)
                        {
                            // The web plug-in is compared against its own expected version in
                            // resources, not the player's.
                            strVersions = resManager.GetString("_DivXWebPlayerVersion_");

                            // The same pass rule as for the player: an exact match or CheckBestVer
                            // accepting appWebPlayerVer.
                            if (appWebPlayerVer == strVersions || CheckBestVer(appWebPlayerVer, strVersions))
                            {
                                secCheck.checkGetStatus = secCheck.sINFO;
                                secCheck.checkGetResult = appWebPlayerVer;
                                secCheck.checkGetMsg = string.Format(resManager.GetString("GenericUpToDate"), secCheck.checkName);
                            }
                            else
                            {
                                secCheck.checkGetStatus = secCheck.sWARN;
                                secCheck.checkGetResult = appWebPlayerVer;
                                secCheck.checkGetMsg = string.Format(resManager.GetString("GenericNotUpToDate"), secCheck.checkName, strVersions);
                            }
                        }
                        else
                        {
                            secCheck.checkGetStatus = secCheck.sERROR;
                            secCheck.checkGetMsg = string.Format(resManager.GetString("GenericNotFound"), secCheck.checkName);
                            secCheck.checkGetResult = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "1");
                        }
                    }
                    else
                    {
                        if (appWebPlayer == true)
                        {
                            // The plug-in is not updated automatically either, so fix mode reports
                            // sNOTFIXED.
                            secCheck.checkSetStatus = secCheck.sNOTFIXED;
                            secCheck.checkSetMsg = string.Format(resManager.GetString("GenericNoAutomaticUpdate"), secCheck.checkName);
                        }
                        else
                        {
                            secCheck.checkSetStatus = secCheck.sERROR;
                            secCheck.checkSetMsg = string.Format(resManager.GetString("GenericNotFound"), secCheck.checkName);
                            secCheck.checkSetResult = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "2");
                        }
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
        private bool GetAppVersion(string sKey, string sProg, ref string sVer)
        {

            string strPath = "";

            // sKey selects the component subkey, so "Player" opens SOFTWARE\DivX\Install\Player. A
            // missing key means the component is absent, and sVer then keeps whatever the caller
            // passed in.
            RegistryKey key = OpenSubKey("SOFTWARE\\DivX\\Install\\" + sKey);
            if (key == null)
                return (false);

            // Path
            strPath = System.Convert.ToString(key.GetValue("InstallDir"));
            // The key is closed as soon as InstallDir has been read. If that value is missing,
            // Convert.ToString turns it into an empty string, so the path becomes just a backslash
            // followed by the file name.
            key.Close();
            sVer = GetVersionFromPath(strPath + "\\" + sProg, 0);

            // An empty version means the file gave none, and the component is then treated as
            // absent.
            if (sVer == "")
                return (false);

            // Every space is removed, not only leading or trailing ones, so "8. 1" becomes "8.1"
            // before it is stored for comparison with the resource string.
            sVer = sVer.Replace(" ", "");

            return (true);
        }
    }// DivXPlayerApp
}
