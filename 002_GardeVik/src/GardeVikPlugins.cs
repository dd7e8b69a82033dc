/*
 * Holds two plug-in checkers with the same shape, one for Shockwave Player and one for
 * Silverlight. Each one detects the Internet Explorer plug-in and the Firefox plug-in separately.
 * Each constructor reads both versions once into fields and creates check 1 for Internet Explorer
 * and check 2 for Firefox. A check joins securityChecks only when its plug-in was found, while
 * iSecChecks counts both. StartSecurityCheck compares the stored version with a reference version
 * string from resources: it reports info when the version equals the reference or CheckBestVer
 * accepts it, and a warning otherwise. The fix path never changes anything and reports not-fixed,
 * because updates are manual; bBackup is not used.
 */
using System;
using System.Management;
using Microsoft.Win32;

namespace GardeVik
{
    public class ShockwavePlayerApp : AppClass
    {
        /// <summary>
        /// Set once in the constructor; StartSecurityCheck branches on these flags and never reads
        /// the registry again.
        /// </summary>
        private bool appIEPlug;
        private bool appMFPlug;
        /// <summary>
        /// Stays empty when the plug-in is not found, and GetIEPlugVersion treats the empty string
        /// as its not-detected signal.
        /// </summary>
        private string appIEVer = "";
        private string appMFVer = "";

        public ShockwavePlayerApp(GardeVikUserEnv ahUsrEnv)
        {
            this.appID = 8;
            this.appName = "Adobe Shockwave Player";
            this.appInfo = resManager.GetString("ShockwaveInformation");
            this.appDetected = false;
            this.usrEnv = ahUsrEnv;

            // The argument is the COM class ID under which the Internet Explorer control is
            // registered. It is looked up first in the plain CLSID path and then under
            // Wow6432Node.
            appIEPlug = GetIEPlugVersion("{166B1BCA-3F9C-11CF-8075-444553540000}");
            // The Firefox plug-in version is written into appMFVer through the ref argument; the
            // bool result says whether it was found.
            appMFPlug = GetMFPlugVersion("SOFTWARE\\MozillaPlugins\\@adobe.com/ShockwavePlayer", ref appMFVer);

            // Built with the application-wide appDetected, which is false here, and then
            // overridden with this plug-in's own result. That way each check carries the detection
            // for its own browser.
            SecurityCheck secCheck = new SecurityCheck(this.appID, this.appName, this.appInfo, this.appDetected, this.usrEnv);
            secCheck.checkID = 1;
            secCheck.checkName = resManager.GetString("GenericCheckVersionIE");
            secCheck.updateManual = true;
            if (appIEPlug) { secCheck.appDetected = true; } else { secCheck.appDetected = false; }
            // Undetected checks are not added, yet iSecChecks is raised for both, so it can exceed
            // securityChecks.Count.
            if (secCheck.appDetected) { this.securityChecks.Add(secCheck); }
            this.iSecChecks++;

            secCheck = new SecurityCheck(this.appID, this.appName, this.appInfo, this.appDetected, this.usrEnv);
            secCheck.checkID = 2;
            secCheck.checkName = resManager.GetString("GenericCheckVersionMF");
            secCheck.updateManual = true;
            if (appMFPlug) { secCheck.appDetected = true; } else { secCheck.appDetected = false; }
            if (secCheck.appDetected) { this.securityChecks.Add(secCheck); }
            this.iSecChecks++;
        }

        // ======================================================================
        public override SecurityCheck StartSecurityCheck(SecurityCheck secCheck, bool bCheck, bool bBackup)
        {
            secCheck.Timestamp();

            // Only IDs 1 and 2 are handled. Any other ID returns the check with only its timestamp
            // changed.
            switch (secCheck.checkID)
            {
                case 1:
                    if(bCheck)
                    {
                        if(appIEPlug)
                        {
                            string strVer = resManager.GetString("_ShockwavePlayerVersion_");
                            // An exact match with the reference short-circuits, so CheckBestVer is
                            // not called.
                            if (appIEVer == strVer || CheckBestVer(appIEVer, strVer))
                            {
                                // Latest version
                                secCheck.checkGetStatus = secCheck.sINFO;
                                secCheck.checkGetResult = appIEVer;
                                secCheck.checkGetMsg = String.Format(resManager.GetString("GenericUpToDate"), secCheck.appName + " - Internet Explorer");
                            }
                            else
                            {
                                // New version
                                secCheck.checkGetStatus = secCheck.sWARN;
                                secCheck.checkGetResult = appIEVer;
                                secCheck.checkGetMsg = String.Format(resManager.GetString("GenericNotUpToDate"), secCheck.appName + " - Internet Explorer", strVer);
                            }
                        }
                        else
                        {
                            // Version not detected
                        }
                    }
                    else
                    {
                        // Shockwave Player does not provide automatic update
                        if (appIEPlug)
                        {
                            // Reported only when the plug-in exists; otherwise the set fields keep
                            // whatever they held before.
                            secCheck.checkSetStatus = secCheck.sNOTFIXED;
                            secCheck.checkSetMsg = String.Format(resManager.GetString("GenericNoAutomaticUpdate"), secCheck.appName + " - Internet Explorer");
                        }
                    }
                    break;

                case 2:
                    if(bCheck)
                    {
                        if(appMFPlug)
                        {
                            string strVer = resManager.GetString("_ShockwavePlayerVersion_");
                            // Same comparison as case 1, using the Firefox plug-in version read
                            // through GetMFPlugVersion.
                            if (appMFVer == strVer || CheckBestVer(appMFVer, strVer))
                            {
                                // Latest version
                                secCheck.checkGetStatus = secCheck.sINFO;
                                secCheck.checkGetResult = appMFVer;
                                secCheck.checkGetMsg = String.Format(resManager.GetString("GenericUpToDate"), secCheck.appName + " - Mozilla Firefox");
                            }
                            else
                            {
                                // New version
                                secCheck.checkGetStatus = secCheck.sWARN;
                                secCheck.checkGetResult = appMFVer;
                                secCheck.checkGetMsg = String.Format(resManager.GetString("GenericNotUpToDate"), secCheck.appName + " - Mozilla Firefox", strVer);
                            }
                        }
                        else
                        {
                            // Version not detected
                        }
                    }
                    else
                    {
                        // Shockwave Player does not provide automatic update
                        if (appMFPlug)
                        {
                            secCheck.checkSetStatus = secCheck.sNOTFIXED;
                            secCheck.checkSetMsg = String.Format(resManager.GetString("GenericNoAutomaticUpdate"), secCheck.appName + " - Mozilla Firefox");
                        }
                    }
                    break;
            }
            return secCheck;
        }

        // ======================================================================
        // ========== To check IE plugins =======================================
        private bool GetIEPlugVersion(string sCLSID)
        {
            bool bFlag = false;
            // The Wow6432Node path is tried only when the first lookup gives an empty string. This
            // covers a 32-bit control registered on 64-bit Windows.
            appIEVer = GetVersionFromCLSID("CLSID\\" + sCLSID);
            if (appIEVer == "") { appIEVer = GetVersionFromCLSID("Wow6432Node\\CLSID\\" + sCLSID); }
            if (appIEVer == "")
            {
                // Plug-in not detected
                bFlag = false;
            }
            else
            {
                // Plug-in detected
                bFlag = true;
            }
            return bFlag;
        }
    }

    public class SilverlightApp : AppClass
    {
        private bool appIEPlug;
        private bool appMFPlug;
        private string appIEVer = "";
        private string appMFVer = "";

        public SilverlightApp(GardeVikUserEnv ahUsrEnv)
        {
            this.appID = 9;
            this.appName = "Microsoft Silverlight";
            this.appInfo = resManager.GetString("SilverlightInformation");
            this.appDetected = false;
            this.usrEnv = ahUsrEnv;

            // Silverlight's Internet Explorer version comes from its own registry key rather than
            // from a class ID lookup.
            appIEPlug = GetIEPlugVersion();
            appMFPlug = GetMFPlugVersion("SOFTWARE\\MozillaPlugins\\@Microsoft.com/NpCtrl,version=1.0", ref appMFVer);

            SecurityCheck secCheck = new SecurityCheck(this.appID, this.appName, this.appInfo, this.appDetected, this.usrEnv);
            secCheck.checkID = 1;
            secCheck.checkName = resManager.GetString("GenericCheckVersionIE");
            secCheck.updateManual = true;
            if (appIEPlug) { secCheck.appDetected = true; } else { secCheck.appDetected = false; }
            if (secCheck.appDetected) { this.securityChecks.Add(secCheck); }
            // Counted even when the check is not listed, as in the Shockwave checker.
            this.iSecChecks++;

            secCheck = new SecurityCheck(this.appID, this.appName, this.appInfo, this.appDetected, this.usrEnv);
            secCheck.checkID = 2;
            secCheck.checkName = resManager.GetString("GenericCheckVersionMF");
            secCheck.updateManual = true;
            if (appMFPlug) { secCheck.appDetected = true; } else { secCheck.appDetected = false; }
            if (secCheck.appDetected) { this.securityChecks.Add(secCheck); }
            this.iSecChecks++;
        }

        // ======================================================================
        public override SecurityCheck StartSecurityCheck(SecurityCheck secCheck, bool bCheck, bool bBackup)
        {
            secCheck.Timestamp();

            // Same dispatch as the Shockwave checker, but compared against the Silverlight
            // reference version.
            switch (secCheck.checkID)
            {
                case 1:
                    if (bCheck)
                    {
                        if (appIEPlug)
                        {
                            string strVer = resManager.GetString("_SilverlightVersion_");
                            if (appIEVer == strVer || CheckBestVer(appIEVer, strVer))
                            {
                                // Latest version
                                secCheck.checkGetStatus = secCheck.sINFO;
                                secCheck.checkGetResult = appIEVer;
                                secCheck.checkGetMsg = String.Format(resManager.GetString("GenericUpToDate"), secCheck.appName + " - Internet Explorer");
                            }
                            else
                            {
                                // New version
                                secCheck.checkGetStatus = secCheck.sWARN;
                                secCheck.checkGetResult = appIEVer;
                                secCheck.checkGetMsg = String.Format(resManager.GetString("GenericNotUpToDate"), secCheck.appName + " - Internet Explorer", strVer);
                            }
                        }
                        else
                        {
                            // Version not detected
                        }
                    }
                    else
                    {
                        // Silverlight does not provide automatic update
                        if (appIEPlug)
                        {
                            secCheck.checkSetStatus = secCheck.sNOTFIXED;
                            secCheck.checkSetMsg = String.Format(resManager.GetString("GenericNoAutomaticUpdate"), secCheck.appName + " - Internet Explorer");
                        }
                    }
                    break;

                case 2:
                    if (bCheck)
                    {
                        if (appMFPlug)
                        {
                            string strVer = resManager.GetString("_SilverlightVersion_");
                            if (appMFVer == strVer || CheckBestVer(appMFVer, strVer))
                            {
                                // Latest version
                                secCheck.checkGetStatus = secCheck.sINFO;
                                secCheck.checkGetResult = appMFVer;
                                secCheck.checkGetMsg = String.Format(resManager.GetString("GenericUpToDate"), secCheck.appName + " - Mozilla Firefox");
                            }
                            else
                            {
                                // New version
                                secCheck.checkGetStatus = secCheck.sWARN;
                                secCheck.checkGetResult = appMFVer;
                                secCheck.checkGetMsg = String.Format(resManager.GetString("GenericNotUpToDate"), secCheck.appName + " - Mozilla Firefox", strVer);
                            }
                        }
                        else
                        {
                            // Version not detected
                        }
                    }
                    else
                    {
                        // Silverlight does not provide automatic update
                        if (appMFPlug)
                        {
                            secCheck.checkSetStatus = secCheck.sNOTFIXED;
                            secCheck.checkSetMsg = String.Format(resManager.GetString("GenericNoAutomaticUpdate"), secCheck.appName + " - Mozilla Firefox");
                        }
                    }
                    break;
            }
            return secCheck;
        }

        // ======================================================================
        // =============== To check IE plugins ==================================
        private bool GetIEPlugVersion()
        {
            // Uses the same base-class OpenSubKey helper as the Firefox check. A missing key means
            // the plug-in is not installed.
            RegistryKey mlKey = OpenSubKey("SOFTWARE\\Microsoft\\Silverlight\\");
            if (mlKey == null) { return false; }

            // A missing Version value converts to an empty string, which is then treated as not
            // detected.
            appIEVer = System.Convert.ToString(mlKey.GetValue("Version"));
            // The key is closed before the result is decided, so no handle stays open on either
            // branch.
            mlKey.Close();
            if (appIEVer == "")
            {
                // Plug-in not detected
                return false;
            }
            else
            {
                // Plug-in detected
                return true;
            }
        }
    }
}
