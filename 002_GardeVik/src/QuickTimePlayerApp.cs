/*
 * Checks the QuickTime browser plug-ins for an up-to-date version. The constructor looks up one
 * plug-in through a CLSID registry entry and the other through npqtplugin.dll under QuickTime's
 * InstallDir, and adds a version check only for each plug-in it finds. StartSecurityCheck compares
 * the stored version with one resource version for both checks. In fix mode it only reports
 * NOTFIXED, because nothing is updated automatically. The class-wide appDetected stays false;
 * detection is held in appIEPlug, appMFPlug and in each check's own appDetected.
 */
using System;

using Microsoft.Win32;

namespace GardeVik
{
    public class QuickTimePlayerApp : AppClass
    {
        /// <summary>
        /// True when GetIEPlugVersion found a version, which appIEVer then holds; appMFPlug and
        /// appMFVer work the same way for the InstallDir plug-in.
        /// </summary>
        private bool appIEPlug = false;
        private bool appMFPlug = false;
        private string appIEVer = "";
        private string appMFVer = "";


        /// <summary>
        /// Plug-in versions are read before the checks are built, because whether each check is
        /// added depends on them.
        /// </summary>
        public QuickTimePlayerApp(GardeVikUserEnv ahUsrEnv)
        {
            appID = 11;
            appName = "Apple QuickTime Player";
            appInfo = resManager.GetString("QuickTimeInformation");
            appDetected = false;

            usrEnv = ahUsrEnv;

            // Obtener versiones de plugins
            appIEPlug = GetIEPlugVersion("{02BF25D5-8C17-4B23-BC80-D3488ABDDC6B}");
            appMFPlug = GetMFPlugVersion();

            // Versión IE
            SecurityCheck a = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            a.checkID = 1;
            a.checkName = resManager.GetString("GenericCheckVersionIE");
            a.updateManual = true;

            if (appIEPlug)
            {
                a.appDetected = true;
            }
            else
            {
                a.appDetected = false;
            }
            if (a.appDetected)
                securityChecks.Add(a);
            // iSecChecks is incremented whether or not the check was added. It ends at 2, while
            // securityChecks may hold 0, 1 or 2 entries.
            iSecChecks++;

            // Versión Firefox
            a = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            a.checkID = 2;
            a.checkName = resManager.GetString("GenericCheckVersionMF");
            a.updateManual = true;

            if (appMFPlug)
            {
                a.appDetected = true;
            }
            else
            {
                a.appDetected = false;
            }

            if (a.appDetected)
                securityChecks.Add(a);
            iSecChecks++;
        }

        /// <summary>
        /// There is no app-level not-detected branch. Each case tests its own plug-in flag, and
        /// when that flag is false, only Timestamp changes the check.
        /// </summary>
        public override SecurityCheck StartSecurityCheck(SecurityCheck secCheck, bool bCheck, bool bBackup)
        {
            secCheck.Timestamp();

            switch (secCheck.checkID)
            {
                case 1:

                    if (bCheck)
                    {
                        if (appIEPlug)
                        {
                            string appBest = resManager.GetString("_QuickTimePlayerVersion_");

                            // Equal strings are up to date outright; otherwise CheckBestVer
                            // decides. Both plug-ins are compared with the same resource version.
                            if (appIEVer == appBest || CheckBestVer(appIEVer, appBest))
                            {
                                secCheck.checkGetStatus = secCheck.sINFO;
                                secCheck.checkGetResult = appIEVer;
                                secCheck.checkGetMsg = string.Format(resManager.GetString("GenericUpToDate"), secCheck.appName + " - Internet Explorer");
                            }
                            else
                            {
                                secCheck.checkGetStatus = secCheck.sWARN;
                                secCheck.checkGetResult = appIEVer;
                                secCheck.checkGetMsg = string.Format(resManager.GetString("GenericNotUpToDate"), secCheck.appName + " - Internet Explorer", appBest);
                            }
                        }
                    }
                    else
                    {
                        if (appIEPlug)
                        {
                            secCheck.checkSetStatus = secCheck.sNOTFIXED;
                            secCheck.checkSetMsg = string.Format(resManager.GetString("GenericNoAutomaticUpdate"), secCheck.appName + " - Internet Explorer");
                        }
                    }
                    break;

                case 2:

                    if (bCheck)
                    {
                        if (appMFPlug)
                        {
                            string appBest = resManager.GetString("_QuickTimePlayerVersion_");

                            // The same comparison as case 1, applied to the version read from
                            // npqtplugin.dll.
                            if (appMFVer == appBest || CheckBestVer(appMFVer, appBest))
                            {
                                secCheck.checkGetStatus = secCheck.sINFO;
                                secCheck.checkGetResult = appMFVer;
                                secCheck.checkGetMsg = string.Format(resManager.GetString("GenericUpToDate"), secCheck.appName + " - Mozilla Firefox");
                            }
                            else
                            {
                                secCheck.checkGetStatus = secCheck.sWARN;
                                secCheck.checkGetResult = appMFVer;
                                secCheck.checkGetMsg = string.Format(resManager.GetString("GenericNotUpToDate"), secCheck.appName + " - Mozilla Firefox", appBest);
                            }
                        }
                    }
                    else
                    {
                        if (appMFPlug)
                        {
                            secCheck.checkSetStatus = secCheck.sNOTFIXED;
                            secCheck.checkSetMsg = string.Format(resManager.GetString("GenericNoAutomaticUpdate"), secCheck.appName + " - Mozilla Firefox");
                        }
                    }
                    break;



            }


            return secCheck;
        }

        /// <summary>
        /// Passes "CLSID\" plus the given id to GetVersionFromCLSID and keeps the text before the
        /// first space. The plug-in counts as found when that result is non-empty.
        /// </summary>
        private bool GetIEPlugVersion(string sCLSID)
        {
            bool bResult = false;

            int iPos = 0;

            string sAppPath = "CLSID\\" + sCLSID;
            string sVersion = GetVersionFromCLSID(sAppPath);
            if (sVersion != "")
            {
                iPos = sVersion.IndexOf(" ");
                if (iPos < 0)
                {
                    iPos = sVersion.Length;
                }

                sVersion = sVersion.Substring(0, iPos);
            }

            appIEVer = sVersion;

            if (appIEVer == "")
            {
                bResult = false;
            }
            else
            {
                bResult = true;
            }

            return bResult;
        }


        private bool GetMFPlugVersion()
        {
            // Devolver true cuando el plugin exista (haya versión)

            bool bResult = false;

            string sValue = "";
            int iPos = 0;

            // Uses the inherited OpenSubKey; a missing QuickTime key returns false at once.
            RegistryKey regKey = OpenSubKey("SOFTWARE\\Apple Computer, Inc.\\QuickTime\\");
            if (regKey == null)
            {
                return false;
            }

            // A missing InstallDir defaults to "", which turns the path into
            // "\Plugins\npqtplugin.dll".
            sValue = Convert.ToString(regKey.GetValue("InstallDir", ""));
            regKey.Close();

            string sAppPath = sValue + "\\Plugins\\npqtplugin.dll";
            string sVersion = GetVersionFromPath(sAppPath, 0);
            // The version is cut at the first space, as for the CLSID plug-in: "1.2 x" becomes
            // "1.2".
            if (sVersion != "")
            {
                iPos = sVersion.IndexOf(" ");
                if (iPos < 0)
                {
                    iPos = sVersion.Length;
                }

                sVersion = sVersion.Substring(0, iPos);
            }

            appMFVer = sVersion;

            if (appMFVer != "")
            {
                bResult = true;
            }

            return bResult;
        }


    }
}
