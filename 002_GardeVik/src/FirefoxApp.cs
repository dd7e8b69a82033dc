/*
 * Checks Mozilla Firefox for the current user in two ways: one check compares the installed
 * version with reference versions from resources, and five more look for specific user_pref lines
 * in the default profile's prefs.js and can remove or re-add them. The constructor reads the
 * version from the registry, builds the prefix table ffSettings and creates checks 1 to 6; checks
 * 2 to 6 find their table row at checkID - 2. StartSecurityCheck is the single entry point. With
 * bCheck it fills the checkGet fields, otherwise the checkSet fields, and it sends settings checks
 * through GetPrefFilePath and ReadFile to CheckSettings or FixSettings. When a backup is
 * requested, CheckSettings stores whether the line was present, and FixSettings later converts
 * that value back to decide how to restore.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Management;
using Microsoft.Win32;

namespace GardeVik
{
    /// <summary>
    /// Uses application ID 7. The detection result found in the constructor is copied into every
    /// check and also gates StartSecurityCheck.
    /// </summary>
    public class FirefoxApp : AppClass
    {
        /// <summary>
        /// Each entry is a two-element ArrayList: [0] is the localized label shown to the user and
        /// [1] is the start of the pref line, up to and including the comma after the quoted name.
        /// Entry i belongs to check ID i + 2, so the order of the Add calls below fixes the check
        /// IDs.
        /// </summary>
        public ArrayList ffSettings;
        /// <summary>
        /// Registry version text with anything after the first space cut off. It stays empty when
        /// Firefox is not found.
        /// </summary>
        private string appVer = "";
		
        public FirefoxApp(GardeVikUserEnv ahUsrEnv)
        {
            this.appID = 7;
            this.appName = "Mozilla Firefox";
            this.appInfo = resManager.GetString("FirefoxInformation");
            this.appDetected = false;
            this.usrEnv = ahUsrEnv;

            // Detection has to run first because every SecurityCheck created below copies
            // appDetected when it is constructed.
            this.appDetected = GetAppVersion();

            SecurityCheck secCheck = new SecurityCheck(this.appID, this.appName, this.appInfo, this.appDetected, this.usrEnv);
            secCheck.checkID = 1;
            secCheck.checkName = resManager.GetString("GenericCheckVersion");
            // The version check can only be reported, never fixed: the set side of case 1 always
            // ends in not-fixed.
            secCheck.updateManual = true;
            this.securityChecks.Add(secCheck);

            ffSettings = new ArrayList();
            ArrayList strTmpArray = new ArrayList();
            strTmpArray.Add(resManager.GetString("FirefoxProperty1"));
            // The prefix includes the closing quote and the comma, so searching for it cannot
            // match a longer pref name that only starts with the same text.
            strTmpArray.Add("user_pref(\"app.update.enabled\",");
            ffSettings.Add(strTmpArray);

            strTmpArray = new ArrayList();
            strTmpArray.Add(resManager.GetString("FirefoxProperty2"));
            strTmpArray.Add("user_pref(\"app.update.auto\",");
            ffSettings.Add(strTmpArray);

            strTmpArray = new ArrayList();
            strTmpArray.Add(resManager.GetString("FirefoxProperty3"));
            strTmpArray.Add("user_pref(\"xpinstall.whitelist.required\",");
            ffSettings.Add(strTmpArray);

            strTmpArray = new ArrayList();
            strTmpArray.Add(resManager.GetString("FirefoxProperty4"));
            strTmpArray.Add("user_pref(\"browser.safebrowsing.malware.enabled\",");
            ffSettings.Add(strTmpArray);

            strTmpArray = new ArrayList();
            strTmpArray.Add(resManager.GetString("FirefoxProperty5"));
            strTmpArray.Add("user_pref(\"browser.safebrowsing.enabled\",");
            ffSettings.Add(strTmpArray);

            for(int i = 0; i < ffSettings.Count; i++)
            {
                secCheck = new SecurityCheck(this.appID, this.appName, this.appInfo, this.appDetected, this.usrEnv);
                // IDs 2 to 6 are assigned here. For example, ID 4 reads row 2, the
                // xpinstall.whitelist.required entry, in CheckSettings and FixSettings.
                secCheck.checkID = 2 + i;
                strTmpArray = (ArrayList) ffSettings[i];
                secCheck.checkName = resManager.GetString("GenericCheckSecuritySettings") + " [" + strTmpArray[0] + "]";
                this.securityChecks.Add(secCheck);
            }

            // Taken from the list after all checks are added, so adding a row to ffSettings raises
            // this count with no other edit.
            this.iSecChecks = this.securityChecks.Count;
        }
		
        // ======================================================================
        public override SecurityCheck StartSecurityCheck(SecurityCheck secCheck, bool bCheck, bool bBackup)
        {
            secCheck.Timestamp();

            string strContent = "", prefPath = "";
            
            // With Firefox absent, every check, version or settings, stops here with error code 1
            // on whichever side (get or set) the call asks for.
            if (this.appDetected == false)
            {
                if (bCheck)
                {
                    secCheck.checkGetStatus = secCheck.sERROR;
                    secCheck.checkGetMsg = String.Format(resManager.GetString("GenericNotFound"), secCheck.checkName);
                    secCheck.checkGetResult = String.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "1");
                }
                else
                {
                    secCheck.checkSetStatus = secCheck.sERROR;
                    secCheck.checkSetMsg = String.Format(resManager.GetString("GenericNotFound"), secCheck.checkName);
                    secCheck.checkSetResult = String.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "1");
                }
                return secCheck;
            }

            switch(secCheck.checkID)
            {
                case 1:             // update only manualy
                    if (bCheck)
                    {
                        string strVer = resManager.GetString("_MozillaFirefox_");
                        string strVer2 = resManager.GetString("_MozillaFirefox2_");
                        string strTestVer = "";
                        bool bUpdate = false;

                        // Only the first character of each version string is compared, so a
                        // reference is used only for installs that share its leading digit. For
                        // example, 3.6.8 is tested only against a reference that starts with 3.
                        if (appVer.Substring(0,1) == strVer.Substring(0,1))
                        {
                            if(!CheckBestVer(appVer, strVer))
                            {
                                bUpdate = true;
                                strTestVer = strVer;
                            }
                        }

                        // If both references share the installed leading digit and both report an
                        // update, this later test wins and the message names strVer2.
                        if (appVer.Substring(0,1) == strVer2.Substring(0,1))
                        {
                            if(!CheckBestVer(appVer, strVer2))
                            {
                                bUpdate = true;
                                strTestVer = strVer2;
                            }
                        }

                        // A major version that neither reference covers, e.g. 9.0.1, is measured
                        // against the second one.
                        if (appVer.Substring(0,1) != strVer.Substring(0,1) && appVer.Substring(0,1) != strVer2.Substring(0,1) && !CheckBestVer(appVer, strVer2))
                        {
                            bUpdate = true;
                            strTestVer = strVer2;
                        }

                        if (bUpdate)
                        {
                            secCheck.checkGetStatus = secCheck.sWARN;
                            secCheck.checkGetMsg = String.Format(resManager.GetString("GenericNotUpToDate"), secCheck.appName, strTestVer);
                        }
                        else
                        {
                            secCheck.checkGetStatus = secCheck.sINFO;
                            secCheck.checkGetMsg = String.Format(resManager.GetString("GenericUpToDate"), secCheck.appName);
                        }

                        // The installed version is always returned as the result, whether or not
                        // an update is due.
                        secCheck.checkGetResult = appVer;
                    }
                    else
                    {
                        secCheck.checkSetStatus = secCheck.sNOTFIXED;
                        secCheck.checkSetMsg = String.Format(resManager.GetString("GenericNoAutomaticUpdate"), secCheck.appName);
                    }
                    break;

                default:            // read settings from prefs.js
                    // prefs.js is located and read on both the check and the fix path. Empty
                    // content, which comes from a missing profile, a missing file or an empty
                    // file, turns into error code 2 below.
                    prefPath = GetPrefFilePath();
                    strContent = ReadFile(prefPath);
                    if (bCheck)
                    {
                        if (strContent != "")
                        {
                            CheckSettings(strContent, secCheck, bBackup);
                        }
                        else
                        {
                            secCheck.checkGetStatus = secCheck.sERROR;
                            secCheck.checkGetMsg = String.Format(resManager.GetString("GenericNotFound"), secCheck.checkName);
                            secCheck.checkGetResult = String.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "2");
                        }
                    }
                    else
                    {
                        if (strContent != "")
                        {
                            FixSettings(prefPath, strContent, secCheck, bBackup);
                        }
                        else
                        {
                            secCheck.checkSetStatus = secCheck.sERROR;
                            secCheck.checkSetMsg = String.Format(resManager.GetString("GenericNotFound"), secCheck.checkName);
                            secCheck.checkSetResult = String.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "2");
                        }
                    }
                    break;
            }
            return secCheck;
        }
		
        // ======================================================================
        private bool GetAppVersion()
        {
            string strReg = "", strVer = "";
            int pos = 0;

            RegistryKey ffKey = OpenSubKey("SOFTWARE\\Mozilla\\Mozilla Firefox\\");
            if (ffKey == null)
            {
                return false;
            }
            
            // CurrentVersion 3.5.16 (en-GB)
            strReg = Convert.ToString(ffKey.GetValue("CurrentVersion"));
            // Keeps the text before the first space, so "3.5.16 (en-GB)" gives "3.5.16". A value
            // with no space is kept whole, and a missing value converts to an empty string.
            pos = strReg.IndexOf(" ");
            if (pos < 0) { pos = strReg.Length; }
            appVer = strReg.Substring(0, pos);

            return true;
        }
        
        // ======================================================================
        private string GetPrefFilePath()
        {
            // C:\Documents and Settings\user\Application Data\Mozilla\Firefox\Profiles\nvcwxvvo.default
            string dirPath = "";
            // Only the first profile folder whose name contains "default" is used. With none, or
            // no Profiles folder, the empty path is returned, and ReadFile yields empty content
            // for it.
            string prefPath = usrEnv.strAppData + "\\Mozilla\\Firefox\\Profiles";
            DirectoryInfo fPath = new DirectoryInfo(prefPath);
            if (!fPath.Exists)
            {
                return dirPath;
            }
            DirectoryInfo[] subPath = fPath.GetDirectories();
            foreach (DirectoryInfo item in subPath)
            {
                // Contains is a case-sensitive ordinal test. The first matching folder, in the
                // order GetDirectories returns them, is used.
                if (item.Name.Contains("default"))
                {
                    dirPath = prefPath + "\\" + item.Name + "\\prefs.js";
                    break;
                }
            }
            return dirPath;
        }

        // ======================================================================
        private void CheckSettings(string prefFile, SecurityCheck item, bool bBackup)
        {
            // Guards the table lookup below; IDs 2 to 6 map to rows 0 to 4.
            if ((item.checkID - 1) > ffSettings.Count)
            {
                item.checkGetStatus = item.sERROR;
                item.checkGetMsg = String.Format(resManager.GetString("GenericNotFound"), item.checkName);
                item.checkGetResult = String.Format(resManager.GetString("GenericErrorMsg"), item.checkName, "2");
                return;
            }

            ArrayList items = (ArrayList) ffSettings[item.checkID-2];
            // Any occurrence of the prefix counts, whatever value follows it. A present line
            // reports the property as turned off (warning); no line reports it as on.
            if (prefFile.Contains(Convert.ToString(items[1])))
            {
                item.checkGetStatus = item.sWARN;
                item.checkGetMsg = String.Format(resManager.GetString("FirefoxPropertyDisabled"), Convert.ToString(items[0]));

                // The backup stores presence as a boolean string: "False" when the line exists and
                // "True" when it does not. FixSettings turns it back into a bool with
                // Convert.ToBoolean.
                if (bBackup == true)
                {
                    item.backupValue = item.BackupRegType("False");
                }
            }
            else
            {
                item.checkGetStatus = item.sINFO;
                item.checkGetMsg = String.Format(resManager.GetString("FirefoxPropertyEnabled"), Convert.ToString(items[0]));

                if (bBackup == true)
                {
                    item.backupValue = item.BackupRegType("True");
                }
            }
            return;
        }
		
        // ======================================================================
        private void FixSettings(string prefName, string prefFile, SecurityCheck item, bool bBackup)
        {
            int index1 = 0, index2 = 0;
            string strValue = "";
            bool bDefValue = true;

            if ((item.checkID-1)> ffSettings.Count)
            {
                item.checkGetStatus = item.sERROR;
                item.checkGetMsg = String.Format(resManager.GetString("GenericNotFound"), item.checkName);
                item.checkGetResult = String.Format(resManager.GetString("GenericErrorMsg"), item.checkName, "2");
                return;
            }

            // No edit is tried while any process named firefox is running. The check is reported
            // as not fixed and the file is left untouched.
            Process[] isRun = Process.GetProcessesByName("firefox");
            if(isRun.Length != 0)
            {
                item.checkSetStatus = item.sNOTFIXED;
                item.checkSetMsg = String.Format(resManager.GetString("GenericStarted"), item.appName);
                return;
            }

            // Without a backup, bDefValue stays true, so the goal is to remove the pref line. On a
            // restore the stored flag decides: true removes the line, false keeps it or re-adds
            // it.
            if(bBackup == true)
            {
                bDefValue = Convert.ToBoolean(item.backupValue);
            }

            ArrayList items = (ArrayList) ffSettings[item.checkID-2];
            index1 = prefFile.IndexOf(Convert.ToString(items[1]));
            if (index1 > 0)
            {
                // Restoring a backup that recorded the pref line as present: the line stays.
                if (!bDefValue)
                {
                    item.checkSetStatus = item.sRESTORED;
                    item.checkSetMsg = "";
                    return;
                }
                strValue = prefFile.Substring(index1);
                // Removes the whole line including its "\n". If no newline follows, the line runs
                // to the end of the file and is removed whole.
                index2 = strValue.IndexOf("\n");
                if (index2 > -1)
                {
                    strValue = strValue.Substring(0, index2+1);
                }
                // Replace removes every identical copy of that line text, not only the first one.
                prefFile = prefFile.Replace(strValue, "");

                if (WriteFile(prefName, prefFile))
                {
                    item.checkSetStatus = item.sFIXED;
                    item.checkSetMsg = String.Format(resManager.GetString("FirefoxPropertyEnabled"), Convert.ToString(items[0]));

                    // A successful removal done as part of a restore is reported as restored
                    // instead of fixed.
                    if (bDefValue)
                    {
                        if (bBackup)
                        {
                            item.checkSetStatus = item.sRESTORED;
                            item.checkSetMsg = "";
                        }
                    }
                }
                else
                {
                    item.checkSetStatus = item.sERROR;
                    item.checkSetMsg = String.Format(resManager.GetString("GenericNotFound"), item.checkName);
                    return;
                }
            }
            else
            {
                if (!bDefValue)
                {
                    // Restoring a backup taken while the line existed re-adds it with the value
                    // false and a CRLF ending, for example: user_pref("app.update.auto", false);
                    prefFile = prefFile + Convert.ToString(items[1]) + " false);\r\n";

                    if (WriteFile(prefName, prefFile))
                    {
                        item.checkSetStatus = item.sRESTORED;
                        item.checkSetMsg = "";
                        return;
                    }
                    else
                    {
                        item.checkSetStatus = item.sERROR;
                        item.checkSetMsg = String.Format(resManager.GetString("GenericNotFound"), item.checkName);
                        return;
                    }
                }
                else
                {
                    // There is nothing to remove and nothing to re-add, so the file is not written
                    // and the check is reported as fixed, or as restored when a backup drives it.
                    item.checkSetStatus = item.sFIXED;
                    item.checkSetMsg = String.Format(resManager.GetString("FirefoxPropertyEnabled"), Convert.ToString(items[0]));

                    if(bBackup == true)
                    {
                        item.checkSetStatus = item.sRESTORED;
                        item.checkSetMsg = "";
                    }
                }
            }
        }
    }
}
