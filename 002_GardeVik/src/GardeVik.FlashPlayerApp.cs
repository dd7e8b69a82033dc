/*
 * Finds the Flash Player plugin for Internet Explorer and for Firefox when the object is built,
 * then reports on it through the shared security-check flow. The constructor scans three registry
 * paths for an IE control whose class name reads "Shockwave Flash Object" and keeps its version in
 * appIEVer; GetMFPlugVersion handles the Firefox entry. A check is registered only for a plugin
 * that was found: check 1 for IE, check 2 for Firefox. StartSecurityCheck later compares the
 * stored versions with the resource version string; its set path only reports that no automatic
 * update exists.
 */
using System;
using Microsoft.Win32;

namespace GardeVik
{
    public partial class FlashPlayerApp : AppClass
    {
        /// <summary>
        /// Set once in the constructor, true when any of the three scans matched;
        /// StartSecurityCheck reads it without scanning again.
        /// </summary>
        private bool appIEPlug;
        private bool appMFPlug;
        /// <summary>
        /// Written by GetIEPlugVersion on each matching scan, so when several paths match, the last
        /// matching path's version is the one kept; stays empty when none match.
        /// </summary>
        private string appIEVer = "";
        /// <summary>
        /// Passed by ref to GetMFPlugVersion; check 2 compares it with the resource version.
        /// </summary>
        private string appMFVer = "";

        public FlashPlayerApp(GardeVikUserEnv ahUsrEnv)
        {
            appID = (Int32) AppClass.appType.FlashPlayer;
            appName = "Adobe Flash Player";
            appInfo = GardeVikService.resManager.GetString("FlashPlayerInformation"); //"Flash Player and Plugin";
            appDetected = false;
            usrEnv = ahUsrEnv;

            appIEPlug = GetIEPlugVersion(@"SOFTWARE\Microsoft\Code Store Database\Distribution Units\");
            // The |= operator still evaluates each call, so all three paths are scanned even after
            // an earlier match. Each hit overwrites appIEVer: matches in the first and third paths
            // leave the third's version.
            appIEPlug |= GetIEPlugVersion(@"SOFTWARE\Microsoft\Active Setup\Installed Components\");
            appIEPlug |= GetIEPlugVersion(@"SOFTWARE\Microsoft\Internet Explorer\ActiveX Compatibility\");
            appMFPlug = GetMFPlugVersion(@"SOFTWARE\MozillaPlugins\@adobe.com/FlashPlayer", ref appMFVer);

            // Verificar versão de IE'Plugin (CheckID=1).
            SecurityCheck t1 = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            t1.checkID = 1;
            t1.checkName = GardeVikService.resManager.GetString("GenericCheckVersionIE"); //"Version of Internet Explorer Plugin";
            t1.updateManual = true;
            // An undetected plugin gets no entry in securityChecks, so a machine with neither
            // plugin leaves this class's list empty, while iSecChecks still grows by one per
            // check.
            if (appIEPlug)
                t1.appDetected = true;
            else
                t1.appDetected = false;
            if (t1.appDetected)
                securityChecks.Add(t1);
            iSecChecks += 1;

            // Verificar versão de Mozilla Firefox'Plugin (CheckID=2).
            SecurityCheck t2 = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            t2.checkID = 2;
            t2.checkName = GardeVikService.resManager.GetString("GenericCheckVersionMF"); //"Version of Mozilla Firefox Plugin";
            t2.updateManual = true;
            if (appMFPlug)
                t2.appDetected = true;
            else
                t2.appDetected = false;
            if (t2.appDetected)
                securityChecks.Add(t2);
            iSecChecks += 1;

        }

        /// <summary>
        /// bCheck true fills the checkGet fields with an up-to-date verdict; false fills the
        /// checkSet fields with a not-updated notice. bBackup is not read here. When the plugin
        /// flag for the check is false, only the timestamp changes, and the same holds for any
        /// checkID other than 1 or 2.
        /// </summary>
        public override SecurityCheck StartSecurityCheck(SecurityCheck secCheck, bool bCheck, bool bBackup) {

            // Update timestamp
            secCheck.Timestamp();

            switch (secCheck.checkID)
            {
                case 1:
                    // Verificar se o Plugin de Internet Explorer está instalado na versão correcta.
                    if (bCheck)
                    {
                        if (appIEPlug)
                        {
                            string strCurrentlyVersion = GardeVikService.resManager.GetString("_FlashPlayerVersion_");
                            // Exact string equality short-circuits; otherwise CheckBestVer decides
                            // between the installed string and the resource version. Either way
                            // the installed version goes into checkGetResult, and only the warning
                            // message names the expected one.
                            if (appIEVer == strCurrentlyVersion || CheckBestVer(appIEVer, strCurrentlyVersion))
                            {
                                secCheck.checkGetStatus = secCheck.sINFO;
                                secCheck.checkGetResult = appIEVer;
                                secCheck.checkGetMsg = string.Format(GardeVikService.resManager.GetString("GenericUpToDate"), secCheck.appName + " - " + "Internet Explorer");
                            }
                            else
                            {
                                secCheck.checkGetStatus = secCheck.sWARN;
                                secCheck.checkGetResult = appIEVer;
                                secCheck.checkGetMsg = string.Format(GardeVikService.resManager.GetString("GenericNotUpToDate"), secCheck.appName + " - " + "Internet Explorer", strCurrentlyVersion);
                            }
                        }                       
                    }
                    else
                    {
                        // Actualizar o Plugin de Internet Explorer.
                        if (appIEPlug)
                        {
                            secCheck.checkSetStatus = secCheck.sNOTFIXED;
                            secCheck.checkSetMsg = string.Format(GardeVikService.resManager.GetString("GenericNoAutomaticUpdate"), secCheck.appName + " - " + "Internet Explorer");
                        }
                    }
                    break;

                case 2:
                    // Verificar se o Plugin de Mozilla Firefox está instalado na versão correcta.
                    if (bCheck)
                    {
                        if (appMFPlug)
                        {
                            string strCurrentlyVersion = GardeVikService.resManager.GetString("_FlashPlayerVersion_");
                            if (appMFVer == strCurrentlyVersion || CheckBestVer(appMFVer, strCurrentlyVersion))
                            {
                                secCheck.checkGetStatus = secCheck.sINFO;
                                secCheck.checkGetResult = appMFVer;
                                secCheck.checkGetMsg = string.Format(GardeVikService.resManager.GetString("GenericUpToDate"), secCheck.appName + " - " + "Mozilla Firefox");
                            }
                            else
                            {
                                secCheck.checkGetStatus = secCheck.sWARN;
                                secCheck.checkGetResult = appMFVer;
                                secCheck.checkGetMsg = string.Format(GardeVikService.resManager.GetString("GenericNotUpToDate"), secCheck.appName + " - " + "Mozilla Firefox", strCurrentlyVersion);
                            }
                        }
                    }
                    else
                    {
                        // Actualizar o Plugin de Mozilla Firefox.
                        if (appMFPlug)
                        {
                            secCheck.checkSetStatus = secCheck.sNOTFIXED;
                            secCheck.checkSetMsg = string.Format(GardeVikService.resManager.GetString("GenericNoAutomaticUpdate"), secCheck.appName + " - " + "Mozilla Firefox");
                        }
                    }
                    break;
            }
            return (secCheck);

        } // StarSecurytyCheck
                
        /// <summary>
        /// Treats each subkey name under sKey as a class ID and looks up its name first under
        /// CLSID, then under Wow6432Node\CLSID. The first match stops the loop, sets appIEVer from
        /// the path that matched and returns true. A key OpenSubKey cannot open, or no match,
        /// returns false and leaves appIEVer as it was.
        /// </summary>
        private bool GetIEPlugVersion(string sKey) {
            bool bFound = false;
            string appName = "";
            string appCLSID = "";

            // HKEY_LOCAL_MACHINE
            RegistryKey regKey = OpenSubKey(sKey);

            if (regKey == null)
                return (false);

            foreach (string appClsName in regKey.GetSubKeyNames())
            {
                // Verificar se está na arquitectura Win32.
                appCLSID = "CLSID\\" + appClsName;
                // CLSID\{D27CDB6E-AE6D-11cf-96B8-444553540000}
                // Class ID: com.adobe.shockwave.ShockwaveFlash
                appName = GetNameFromCLSID(appCLSID);
                // The Wow6432Node lookup runs only when the plain lookup misses, and appCLSID is
                // reassigned so the version read below uses the path that actually matched.
                if (appName != "Shockwave Flash Object")
                {
                    // Verificar se está na arquitectura Win64.
                    appCLSID = "Wow6432Node\\CLSID\\" + appClsName;
                    // CLSID\Wow6432Node\{D27CDB6E-AE6D-11cf-96B8-444553540000}
                    // Class ID: com.adobe.shockwave.ShockwaveFlash
                    appName = GetNameFromCLSID(appCLSID);
                }
                if (appName == "Shockwave Flash Object")
                {
                    appIEVer = GetVersionFromCLSID(appCLSID);
                    bFound = true;
                    break;
                }
            }
            return (bFound);
        }

        /// <summary>
        /// Returns the default (unnamed) value of the HKEY_CLASSES_ROOT subkey as text, or an empty
        /// string when the subkey is absent. Convert.ToString also turns a missing default value
        /// into an empty string, so callers only need to compare against the expected class name.
        /// </summary>
        private string GetNameFromCLSID(string keyName) {
            string s = "";

            // HKEY_CLASSES_ROOT\CLSID
            RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(keyName);
            
            if (regKey == null)
                return(s);

            s = Convert.ToString(regKey.GetValue(""));
            regKey.Close();

            return(s);
        }
        
    }
}
