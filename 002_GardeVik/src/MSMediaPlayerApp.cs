/*
 * Audits and adjusts Windows Media Player settings for one user. The constructor reads the
 * player's version from wmp.dll in the system folder and registers four checks, and
 * StartSecurityCheck dispatches on checkID. In check mode (bCheck true) results go to the
 * checkGet* fields; in fix mode they go to the checkSet* fields. Checks 2 to 4 read or write
 * values under the MediaPlayer Preferences key of the HKEY_USERS hive named by usrEnv.strSID,
 * through GetRegistryInfo and SetRegistryInfo. With bBackup, a check run keeps the current value
 * in backupValue, and a fix run writes that value back instead of the secure one and reports
 * RESTORED.
 */
using System;

using Microsoft.Win32;
using System.IO;

namespace GardeVik
{
    public class MSMediaPlayerApp : AppClass
    {
        /// <summary>
        /// Version text read from wmp.dll, cut at the first space; empty when no version could be
        /// read.
        /// </summary>
        private string appVer = "";

        /// <summary>
        /// usrEnv must be assigned before GetAppVersion, because the DLL path is built from
        /// usrEnv.strWinDir. Each SecurityCheck copies appDetected when it is created, so detection
        /// has to finish before the checks are built.
        /// </summary>
        public MSMediaPlayerApp(GardeVikUserEnv ahUsrEnv)
        {
            appID = 10;
            appName = "Microsoft Windows Media Player";
            appInfo = resManager.GetString("MediaPlayerInformation");
            appDetected = false;

            usrEnv = ahUsrEnv;

            // GetAppVersion returns true in every case, so this app always counts as detected and
            // the not-detected branch of StartSecurityCheck is not taken for it.
            appDetected = GetAppVersion();

            // Versión
            SecurityCheck a = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            a.checkID = 1;
            a.checkName = resManager.GetString("GenericCheckVersion");
            // The version check carries updateManual. Its fix branch never changes anything and
            // only reports NOTFIXED.
            a.updateManual = true;
            securityChecks.Add(a);

            // Actualización
            a = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            a.checkID = 2;
            a.checkName = resManager.GetString("GenericCheckUpdater");
            securityChecks.Add(a);

            // Avisos de seguridad
            // Desactivar scripts
            a = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            a.checkID = 3;
            // The names of checks 3 and 4 are the generic settings text followed by the property's
            // own resource text in square brackets.
            a.checkName = resManager.GetString("GenericCheckSecuritySettings") + " [" + resManager.GetString("MediaPlayerProperty1") + "]";
            securityChecks.Add(a);

            // No preguntar nunca al descargar contenido
            a = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            a.checkID = 4;
            a.checkName = resManager.GetString("GenericCheckSecuritySettings") + " [" + resManager.GetString("MediaPlayerProperty2") + "]";
            securityChecks.Add(a);


            // Set from the list size, which is 4 here.
            iSecChecks = securityChecks.Count;
        }

        /// <summary>
        /// Runs one check (bCheck true) or applies its fix (bCheck false), and returns the same
        /// SecurityCheck it was given with its status fields filled. Timestamp runs first, so the
        /// not-detected path is stamped too.
        /// </summary>
        public override SecurityCheck StartSecurityCheck(SecurityCheck secCheck, bool bCheck, bool bBackup)
        {
            string sResult = "";

            secCheck.Timestamp();

            // When the app is not detected, an error with code "1" goes to the get or the set
            // side, depending on the mode of the call.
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
                        // The expected version depends on the OS. Major 6 minor 0 and major 6
                        // minor 1 each have their own resource entry, and every other version,
                        // older or newer, uses the third entry. When CheckBestVer returns false,
                        // the installed version counts as outdated and the expected version is
                        // kept for the message.
                        OperatingSystem os = System.Environment.OSVersion;

                        string appBestMP9 = resManager.GetString("_MediaPlayerVersionXP_");
                        string appBestMP10 = resManager.GetString("_MediaPlayerVersionVista_");
                        string appBestMP11 = resManager.GetString("_MediaPlayerVersion7_");
                        string appBestMPFinal = "";

                        bool bResult = false;

                        if (os.Version.Major == 6 && os.Version.Minor == 0)	// Vista
                        {
                            if (!CheckBestVer(appVer, appBestMP10))
                            {
                                bResult = true;
                                appBestMPFinal = appBestMP10;
                            }
                        }
                        else if (os.Version.Major == 6 && os.Version.Minor == 1)	// Seven
                        {
                            if (!CheckBestVer(appVer, appBestMP11))
                            {
                                bResult = true;
                                appBestMPFinal = appBestMP11;
                            }
                        }
                        else
                        {
                            if (!CheckBestVer(appVer, appBestMP9))
                            {
                                bResult = true;
                                appBestMPFinal = appBestMP9;
                            }
                        }

                        if (!bResult)
                        {
                            secCheck.checkGetStatus = secCheck.sINFO;
                            secCheck.checkGetResult = appVer;
                            secCheck.checkGetMsg = string.Format(resManager.GetString("GenericUpToDate"), secCheck.appName);
                        }
                        else
                        {
                            secCheck.checkGetStatus = secCheck.sWARN;
                            secCheck.checkGetResult = appVer;
                            secCheck.checkGetMsg = string.Format(resManager.GetString("GenericNotUpToDate"), secCheck.appName, appBestMPFinal);
                        }
                    }
                    else
                    {
                        // Version updates are never applied automatically, so the fix only reports
                        // NOTFIXED.
                        secCheck.checkSetStatus = secCheck.sNOTFIXED;
                        secCheck.checkSetMsg = string.Format(resManager.GetString("GenericNoAutomaticUpdate"), secCheck.appName);
                    }
                    break;

                case 2: // Comprobar Actualizaciones automáticas
                    if (bCheck)
                    {
                        // CheckAutoUpdate treats an UpgradeCheckFrequency of 0 as the desired
                        // state. The fix writes that same 0, or the backed-up value when
                        // restoring.
                        CheckAutoUpdate(secCheck, bBackup);
                    }
                    else
                    {
                        // No comprobar actualizaciones
                        SetRegistryInfo(secCheck, "UpgradeCheckFrequency", 0, string.Format(resManager.GetString("GenericUpdateFrequencyOk"), secCheck.appName), bBackup);
                    }
                    break;

                case 3: // Desactivar la ejecución de script
                    sResult = resManager.GetString("MediaPlayerProperty1");
                    if (bCheck)
                    {
                        // GetRegistryInfo yields "0" when the key or the value is missing. An
                        // absent PlayerScriptCommandsEnabled therefore counts as disabled and
                        // reports INFO.
                        string sValue = GetRegistryInfo(secCheck, "PlayerScriptCommandsEnabled");

                        if (bBackup)
                        {
                            // The value read is passed to BackupRegType and kept in backupValue
                            // before it is judged, for a later restore run.
                            secCheck.backupValue = secCheck.BackupRegType(sValue);
                        }

                        // Convert.ToInt32 throws on non-numeric text, such as a string value
                        // stored under this name.
                        if (Convert.ToInt32(sValue) == 0)
                        {
                            secCheck.checkGetStatus = secCheck.sINFO;
                            secCheck.checkGetMsg = string.Format(resManager.GetString("MediaPlayerPropertyDisabled"), sResult);
                        }
                        else
                        {
                            secCheck.checkGetStatus = secCheck.sWARN;
                            secCheck.checkGetMsg = string.Format(resManager.GetString("MediaPlayerPropertyEnabled"), sResult);
                        }
                    }
                    else
                    {
                        SetRegistryInfo(secCheck, "PlayerScriptCommandsEnabled", 0, string.Format(resManager.GetString("MediaPlayerPropertyDisabled"), sResult), bBackup);
                    }

                    break;

                case 4: // No preguntar nunca al descargar contenido
                    sResult = resManager.GetString("MediaPlayerProperty2");
                    if (bCheck)
                    {
                        // Here the desired value is 1, not 0. Because a missing value reads as
                        // "0", an absent HTMLViewAsk reports WARN.
                        string sValue = GetRegistryInfo(secCheck, "HTMLViewAsk");

                        if (bBackup)
                        {
                            secCheck.backupValue = secCheck.BackupRegType(sValue);
                        }

                        if (Convert.ToInt32(sValue) == 1)
                        {
                            secCheck.checkGetStatus = secCheck.sINFO;
                            secCheck.checkGetMsg = string.Format(resManager.GetString("MediaPlayerPropertyDisabled"), sResult);
                        }
                        else
                        {
                            secCheck.checkGetStatus = secCheck.sWARN;
                            secCheck.checkGetMsg = string.Format(resManager.GetString("MediaPlayerPropertyEnabled"), sResult);
                        }
                    }
                    else
                    {
                        // Writes 1, which matches the INFO condition of the check branch above.
                        SetRegistryInfo(secCheck, "HTMLViewAsk", 1, string.Format(resManager.GetString("MediaPlayerPropertyDisabled"), sResult), bBackup);
                    }
                    break;
            }


            return secCheck;
        }


        /// <summary>
        /// Reads the version of strWinDir + \system32\wmp.dll with GetVersionFromPath mode 0 and
        /// keeps the text before the first space, so "1.2.3 xyz" becomes "1.2.3"; text without a
        /// space is kept whole. The return value does not depend on whether a version was found.
        /// </summary>
        private bool GetAppVersion()
        {
            int iPos = 0;

            string sAppPath = usrEnv.strWinDir + "\\system32\\wmp.dll";
            string sVersion = GetVersionFromPath(sAppPath, 0);
            if (sVersion != "")
            {
                iPos = sVersion.IndexOf(" ");
                if (iPos < 0)
                {
                    iPos = sVersion.Length;
                }
                sVersion = sVersion.Substring(0, iPos);
            }
            appVer = sVersion;

            return true;
        }


        /// <summary>
        /// Reads UpgradeCheckFrequency as an integer, so a missing key or value reads as 0 and
        /// reports INFO. With bBackup, the value is stored after the integer conversion; a Binary
        /// value is therefore backed up as the number of its first byte.
        /// </summary>
        private void CheckAutoUpdate(SecurityCheck item, bool bBackup)
        {
            int iValue = Convert.ToInt32(GetRegistryInfo(item, "UpgradeCheckFrequency"));

            if (bBackup)
            {
                item.backupValue = item.BackupRegType(iValue.ToString());
            }

            if (iValue == 0)
            {
                item.checkGetStatus = item.sINFO;
                item.checkGetMsg = string.Format(resManager.GetString("GenericUpdateFrequencyOk"), item.appName);
            }
            else
            {
                item.checkGetStatus = item.sWARN;
                item.checkGetMsg = string.Format(resManager.GetString("GenericUpdateFrequencyNotOk"), item.appName);
            }
        }

        /// <summary>
        /// Writes UpgradeCheckFrequency with the same effect as SetRegistryInfo for that name: 0
        /// normally, or backupValue converted to int when restoring. A missing Preferences key
        /// reports ERROR with code "1" and writes nothing.
        /// </summary>
        public void FixAutoUpdate(SecurityCheck item, bool bBackup)
        {
            int updValue = 0;

            if (bBackup)
            {
                updValue = Convert.ToInt32(item.backupValue);
            }

            // Opens the Preferences key for writing inside the HKEY_USERS hive of the SID in
            // usrEnv. The hive handle is closed right away, and the subkey that was already opened
            // stays usable.
            RegistryKey regKeyUse = Registry.Users.OpenSubKey(usrEnv.strSID);
            RegistryKey regKey = regKeyUse.OpenSubKey("SOFTWARE\\Microsoft\\MediaPlayer\\Preferences\\", true);
            regKeyUse.Close();

            if (regKey == null)
            {
                item.checkSetStatus = item.sERROR;
                item.checkSetMsg = string.Format(resManager.GetString("GenericNotFound"), item.checkName);
                item.checkSetResult = string.Format(resManager.GetString("GenericErrorMsg"), item.checkName, "1");

                return;
            }

            regKey.SetValue("UpgradeCheckFrequency", updValue);
            regKey.Close();

            if (bBackup)
            {
                item.checkSetStatus = item.sRESTORED;
                item.checkSetMsg = "";
            }
            else
            {
                item.checkSetStatus = item.sFIXED;
                item.checkSetMsg = string.Format(resManager.GetString("GenericUpdateFrequencyOk"), item.appName);
            }
        }

        /// <summary>
        /// Returns the named value under the user's MediaPlayer Preferences key as text. It returns
        /// "0" when the key is absent, or when GetValueKind throws IOException, which is how a
        /// missing value shows up here.
        /// </summary>
        private string GetRegistryInfo(SecurityCheck item, string sKey)
        {
            string sRegResult = "0";
            RegistryKey regKey;
            // Kind of value to be kept in registry
            RegistryValueKind regValueKind = new RegistryValueKind();

            RegistryKey regKeyUse = Registry.Users.OpenSubKey(usrEnv.strSID);
            regKey = regKeyUse.OpenSubKey("SOFTWARE\\Microsoft\\MediaPlayer\\Preferences\\");
            regKeyUse.Close();

            if (regKey == null)
            {
                return "0";
            }

            try
            {
                regValueKind = regKey.GetValueKind(sKey);
            }
            catch (System.IO.IOException)
            {
                regKey.Close();
                return "0";
            }

            switch (regValueKind)
            {
                // Binary values are reduced to their first byte, so bytes {1, 0, 0, 0} give "1".
                // An empty byte array makes val[0] throw.
                case RegistryValueKind.Binary:
                    // Read a plain byte from registry
                    byte[] val = (byte[])regKey.GetValue(sKey);
                    int iVal = Convert.ToInt32(val[0]);
                    sRegResult = Convert.ToString(iVal);
                    break;
                default:
                    // Other kinds go through Convert.ToString, so a DWORD of 5 gives "5".
                    sRegResult = Convert.ToString(regKey.GetValue(sKey));
                    break;
            }
            regKey.Close();

            return sRegResult;
        }

        /// <summary>
        /// Writes an int to the named value under the writable Preferences key; SetValue stores an
        /// Int32 as a DWORD. When restoring, backupValue is parsed with Convert.ToInt32 and
        /// replaces the value passed in, and the status becomes RESTORED with an empty message.
        /// Otherwise the status is FIXED with sMsg. A missing key gives ERROR with code "1".
        /// </summary>
        private void SetRegistryInfo(SecurityCheck item, string sKey, int sValue, string sMsg, bool bBackup)
        {
            int iValue = sValue;

            if (bBackup)
            {
                iValue = Convert.ToInt32(item.backupValue);
            }

            RegistryKey regKeyUse = Registry.Users.OpenSubKey(usrEnv.strSID);
            RegistryKey regKey = regKeyUse.OpenSubKey("SOFTWARE\\Microsoft\\MediaPlayer\\Preferences\\", true);
            regKeyUse.Close();

            if (regKey == null)
            {
                item.checkSetStatus = item.sERROR;
                item.checkSetMsg = string.Format(resManager.GetString("GenericNotFound"), item.checkName);
                item.checkSetResult = string.Format(resManager.GetString("GenericErrorMsg"), item.checkName, "1");

                return;
            }

            regKey.SetValue(sKey, iValue);
            regKey.Close();

            if (bBackup)
            {
                item.checkSetStatus = item.sRESTORED;
                item.checkSetMsg = "";
            }
            else
            {
                item.checkSetStatus = item.sFIXED;
                item.checkSetMsg = sMsg;
            }
        }
    }

}
