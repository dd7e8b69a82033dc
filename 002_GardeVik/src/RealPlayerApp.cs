/*
 * Audits and adjusts RealPlayer for one user. The constructor detects it by reading the version of
 * realplay.exe from one of two Program Files folders and registers three checks. For check 1,
 * StartSecurityCheck compares that version with a resource value. For checks 2 and 3, it passes a
 * registry key path and an expected string to CheckSetting in check mode or to FixSetting in fix
 * mode. Both helpers work on the unnamed default value of that key inside the HKEY_USERS hive
 * chosen by usrEnv.strSID. With bBackup, CheckSetting stores the value it read and FixSetting
 * writes it back, reporting RESTORED.
 */
using System;

using Microsoft.Win32;

namespace GardeVik
{
    public class RealPlayerApp : AppClass
    {
        /// <summary>
        /// Version text of realplay.exe; empty means not detected.
        /// </summary>
        private string appVer = "";


        public RealPlayerApp(GardeVikUserEnv ahUsrEnv)
        {
            appID = 12;
            appName = "Real Player";
            appInfo = resManager.GetString("RealPlayerInformation");
            appDetected = false;

            usrEnv = ahUsrEnv;

            // usrEnv must be set first, since GetAppVersion builds its paths from
            // usrEnv.strProgramFiles. Checks copy appDetected when they are created.
            appDetected = GetAppVersion();


            // Versión
            SecurityCheck a = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            a.checkID = 1;
            a.checkName = resManager.GetString("GenericCheckVersion");
            a.updateManual = true;
            securityChecks.Add(a);


            // Actualización
            a = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            a.checkID = 2;
            a.checkName = resManager.GetString("GenericCheckUpdater");
            securityChecks.Add(a);


            // Advertencia
            a = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            a.checkID = 3;
            a.checkName = resManager.GetString("RealPlayerCheckWarn");
            securityChecks.Add(a);


            iSecChecks = securityChecks.Count;
        }

        public override SecurityCheck StartSecurityCheck(SecurityCheck secCheck, bool bCheck, bool bBackup)
        {
            secCheck.Timestamp();

            // When RealPlayer was not found, every check reports error code "1" on the side that
            // matches the mode.
            if (!appDetected)
            {
                if (bCheck)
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
                return secCheck;
            }

            switch (secCheck.checkID)
            {
                case 1:

                    if (bCheck)
                    {
                        string appBest = resManager.GetString("_RealPlayerVersion_");

                        // Equal strings are up to date outright; otherwise a true result from
                        // CheckBestVer is needed.
                        if (appVer == appBest || CheckBestVer(appVer, appBest))
                        {
                            secCheck.checkGetStatus = secCheck.sINFO;
                            secCheck.checkGetResult = appVer;
                            secCheck.checkGetMsg = string.Format(resManager.GetString("GenericUpToDate"), secCheck.appName);
                        }
                        else
                        {
                            secCheck.checkGetStatus = secCheck.sWARN;
                            secCheck.checkGetResult = appVer;
                            secCheck.checkGetMsg = string.Format(resManager.GetString("GenericNotUpToDate"), secCheck.appName, appBest);
                        }
                    }
                    else
                    {
                        // The version cannot be fixed automatically, so the fix only reports
                        // NOTFIXED.
                        secCheck.checkSetStatus = secCheck.sNOTFIXED;
                        secCheck.checkSetMsg = string.Format(resManager.GetString("GenericNoAutomaticUpdate"), secCheck.appName);
                    }

                    break;

                case 2: // Actualización
                    if (bCheck)
                    {
                        // Background update counts as on when the key's default value is the
                        // string "1"; the fix writes "1".
                        CheckSetting(secCheck, bBackup, "SOFTWARE\\RealNetworks\\Update\\6.0\\Preferences\\BackgroundUpdate\\", "1", "RealPlayersUpdateMsgOn", "RealPlayersUpdateMsgOff");
                    }
                    else
                    {
                        FixSetting(secCheck, bBackup, "SOFTWARE\\RealNetworks\\Update\\6.0\\Preferences\\BackgroundUpdate\\", "1", "RealPlayersUpdateMsgOn");
                    }
                    break;

                case 3: // Advertencia
                    if (bCheck)
                    {
                        // For the warning key, the expected default value is "0"; the fix writes
                        // "0".
                        CheckSetting(secCheck, bBackup, "SOFTWARE\\RealNetworks\\RealPlayer\\12.0\\Preferences\\Warn\\", "0", "RealPlayersWarnMsgOn", "RealPlayersWarnMsgOff");
                    }
                    else
                    {
                        FixSetting(secCheck, bBackup, "SOFTWARE\\RealNetworks\\RealPlayer\\12.0\\Preferences\\Warn\\", "0", "RealPlayersWarnMsgOn");
                    }
                    break;

            }


            return secCheck;
        }


        /// <summary>
        /// Tries the Realone Player folder first, and the RealPlayer folder only when the first
        /// gives no version. The text is kept whole, with no cut at a space.
        /// </summary>
        private bool GetAppVersion()
        {
            string sAppPath = usrEnv.strProgramFiles + "\\Real\\Realone Player\\realplay.exe";
            string sVersion = GetVersionFromPath(sAppPath, 0);

            if (sVersion == "")
            {
                sAppPath = usrEnv.strProgramFiles + "\\Real\\RealPlayer\\realplay.exe";
                sVersion = GetVersionFromPath(sAppPath, 0);
            }

            appVer = sVersion;

            // Devolver false si la versión está en blanco
            if (appVer == "") return false;

            return true;
        }


        /// <summary>
        /// Compares the key's default value, as text, with sValue. Equal gives INFO with Msg1;
        /// anything else gives WARN with Msg2. A missing key warns and stores no backup. A missing
        /// default value becomes "" through Convert.ToString on null, so it also warns, and with
        /// bBackup "" is passed to BackupRegType.
        /// </summary>
        private void CheckSetting(SecurityCheck item, bool bBackup, string sKey, string sValue, string Msg1, string Msg2)
        {
            string sResult = sValue;

            RegistryKey regKeyUse = Registry.Users.OpenSubKey(usrEnv.strSID);
            RegistryKey regKey = regKeyUse.OpenSubKey(sKey);
            regKeyUse.Close();

            if (regKey == null)
            {
                item.checkGetStatus = item.sWARN;
                item.checkGetMsg = resManager.GetString(Msg2);
                return;
            }

            sResult = Convert.ToString(regKey.GetValue(""));
            regKey.Close();

            if (bBackup)
            {
                item.backupValue = item.BackupRegType(sResult);
            }

            if (sResult == sValue)
            {
                item.checkGetStatus = item.sINFO;
                item.checkGetMsg = resManager.GetString(Msg1);
            }
            else
            {
                item.checkGetStatus = item.sWARN;
                item.checkGetMsg = resManager.GetString(Msg2);
            }

            return;
        }

        /// <summary>
        /// Writes sValue, or backupValue when restoring, as the key's default value. The hive is
        /// opened writable so that a missing key can be created with CreateSubKey. The error branch
        /// is reached only when creating the key also gives null.
        /// </summary>
        private void FixSetting(SecurityCheck item, bool bBackup, string sKey, string sValue, string Msg)
        {
            string sResult = sValue;

            if (bBackup)
            {
                sResult = item.backupValue;
            }

            RegistryKey regKeyUse = Registry.Users.OpenSubKey(usrEnv.strSID, true);

            RegistryKey regKey = regKeyUse.OpenSubKey(sKey, true);
            if (regKey == null)
            {
                regKey = regKeyUse.CreateSubKey(sKey);
            }
            // Closing the hive handle leaves the subkey that was opened or created usable.
            regKeyUse.Close();

            if (regKey == null)
            {
                item.checkSetStatus = item.sERROR;
                item.checkSetMsg = string.Format(resManager.GetString("GenericNotFound"), item.checkName);
                item.checkSetResult = string.Format(resManager.GetString("GenericErrorMsg"), item.checkName, "1");

                return;
            }

            // Passing a string stores a REG_SZ value, which matches the string comparison done in
            // CheckSetting.
            regKey.SetValue("", sResult);
            regKey.Close();

            if (bBackup)
            {
                item.checkSetStatus = item.sRESTORED;
                item.checkSetMsg = "";
            }
            else
            {
                item.checkSetStatus = item.sFIXED;
                item.checkSetMsg = resManager.GetString(Msg);
            }

            return;
        }




    }

}
