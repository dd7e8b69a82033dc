/*
 * Defines eight security checks for the operating system and, through StartSecurityCheck, either
 * inspects each one or changes the setting behind it. The constructor builds each check as a
 * SecurityCheck with an ID from 1 to 8. The switch in StartSecurityCheck sends that ID to a helper
 * that reads the registry, the Windows Firewall COM manager or the SecurityCenter WMI namespace.
 * Inspection writes to the item's checkGet fields and a change writes to its checkSet fields. The
 * bBackup flag links the two modes: an inspection with it set saves the current value in
 * backupValue, and a later change with it set writes that saved value back instead of the
 * recommended one, so the inspection must run first.
 */
using System;
using System.Text;
using Microsoft.Win32;
using System.Resources;
using GardeVik;
using System.Management;

namespace GardeVik
{
    /// <summary>
    /// Sets appDetected to true without any probe. Each check it builds receives appID 1 together
    /// with the same name, info and user environment.
    /// </summary>
    public class WindowsApp : AppClass
    {
        /// <summary>
        /// Every item gets the same app fields and differs only in checkID, checkName and, for
        /// some, checkInfo and updateManual. The IDs must match the case labels in
        /// StartSecurityCheck. iSecChecks takes the list's count after the eight additions.
        /// </summary>
        public WindowsApp(GardeVikUserEnv ahUsrEnv)
            : base()
        {
            appID = 1;
            appName = "Microsoft Windows";
            appInfo = resManager.GetString("WindowsInformation");
            appDetected = true;
            usrEnv = ahUsrEnv;
            // One variable is reused, but a new SecurityCheck is assigned to it before any field
            // is set, so entries already in the list are not altered.
            SecurityCheck item = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);

            item.checkID = 1;
            item.checkName = resManager.GetString("WindowsCheckWindowsServicePack");
            // Checks 1, 6 and 7 set updateManual, and their fix branches in StartSecurityCheck
            // change nothing and only report sNOTFIXED.
            item.updateManual = true;
            securityChecks.Add(item);

            item = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            item.checkID = 2;
            item.checkName = resManager.GetString("WindowsCheckWindowsUpdate");
            securityChecks.Add(item);

            item = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            item.checkID = 3;
            item.checkName = resManager.GetString("WindowsCheckWindowsFirewall1");
            securityChecks.Add(item);

            item = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            item.checkID = 4;
            item.checkName = resManager.GetString("WindowsCheckWindowsFirewall2");
            securityChecks.Add(item);

            item = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            item.checkID = 5;
            item.checkName = resManager.GetString("WindowsCheckWindowsFirewall3");
            securityChecks.Add(item);

            item = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            item.checkID = 6;
            item.checkName = resManager.GetString("WindowsCheckPersonalAntivirus");
            item.checkInfo = resManager.GetString("WindowsPersonalAntivirusInfo");
            item.updateManual = true;
            securityChecks.Add(item);

            item = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            item.checkID = 7;
            item.checkName = resManager.GetString("WindowsCheckPersonalFirewall");
            item.checkInfo = resManager.GetString("WindowsPersonalFirewallInfo");
            item.updateManual = true;
            securityChecks.Add(item);

            item = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            item.checkID = 8;
            item.checkName = resManager.GetString("WindowsCheckAutorun");
            securityChecks.Add(item);

            iSecChecks = securityChecks.Count;
        }

        /// <summary>
        /// With bCheck true it inspects and fills checkGetStatus, checkGetMsg and checkGetResult.
        /// With bCheck false it applies the fix or restore and fills the checkSet fields. The same
        /// instance is returned after Timestamp is called on it. An ID outside 1 to 8 gets only the
        /// timestamp.
        /// </summary>
        public override SecurityCheck StartSecurityCheck(SecurityCheck secCheck, bool bCheck, bool bBackup)
        {
            secCheck.Timestamp();
            switch (secCheck.checkID)
            {
                case 1:
                    if (bCheck)
                    {
                        CheckAppVersion(secCheck);
                    }
                    else
                    {
                        secCheck.checkSetStatus = secCheck.sNOTFIXED;
                        secCheck.checkSetMsg = String.Format(resManager.GetString("GenericNoAutomaticUpdate"), secCheck.appName);
                    }
                    break;
                case 2:
                    if (bCheck)
                    {
                        CheckWindowsUpdate(secCheck, bBackup);
                    }
                    else
                    {
                        FixWindowsUpdate(secCheck, bBackup);
                    }
                    break;
                case 3:
                    if (bCheck)
                    {
                        // The firewall helpers read and write COM properties that can throw. Each
                        // catch turns the exception into sERROR with code "1", "2" or "3" for
                        // checks 3, 4 and 5, so the message shows which of the three failed.
                        try
                        {
                            // CheckWindowsFirewall returns false both when the built-in firewall
                            // is off and when the COM manager could not be created. In either
                            // case, a third-party firewall listed by SecurityCenter replaces the
                            // warning or error with sINFO and message 7.
                            if (!CheckWindowsFirewall(secCheck,false, bBackup))
                            {
                                if (CheckWindowsFw() != "")
                                {
                                    secCheck.checkGetStatus = secCheck.sINFO;
                                    secCheck.checkGetMsg = resManager.GetString("WindowsFirewallMsg7");
                                }
                            }
                        }
                        catch (Exception)
                        {
                            secCheck.checkGetStatus = secCheck.sERROR;
                            secCheck.checkGetResult = String.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "1");
                        }
                    }
                    else
                    {
                        try
                        {
                            CheckWindowsFirewall(secCheck, true, bBackup);
                        }
                        catch (Exception)
                        {
                            secCheck.checkSetStatus = secCheck.sERROR;
                            secCheck.checkSetResult = String.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "1");
                        }
                    }
                    break;
                case 4:
                    if (bCheck)
                    {
                        try
                        {
                            CheckWindowsFirewallEx(secCheck, false, bBackup);
                        }
                        catch (Exception)
                        {
                            secCheck.checkGetStatus = secCheck.sERROR;
                            secCheck.checkGetResult = String.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "2");
                        }
                    }
                    else
                    {
                        try
                        {
                            CheckWindowsFirewallEx(secCheck, true, bBackup);
                        }
                        catch (Exception)
                        {
                            secCheck.checkSetStatus = secCheck.sERROR;
                            secCheck.checkSetResult = String.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "2");
                        }
                    }
                    break;
                case 5:
                    if (bCheck)
                    {
                        try
                        {
                            CheckWindowsFirewallNot(secCheck, false, bBackup);
                        }
                        catch (Exception)
                        {
                            secCheck.checkGetStatus = secCheck.sERROR;
                            secCheck.checkGetResult = String.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "3");
                        }
                    }
                    else
                    {
                        try
                        {
                            CheckWindowsFirewallNot(secCheck, true, bBackup);
                        }
                        catch (Exception)
                        {
                            secCheck.checkSetStatus = secCheck.sERROR;
                            secCheck.checkSetResult = String.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "3");
                        }
                    }
                    break;
                case 6:
                    if (bCheck)
                    {
                        // CheckWindowsAv returns the display names joined by spaces. It returns an
                        // empty string both when none are listed and when no SecurityCenter
                        // namespace could be reached, so both cases become sWARN.
                        secCheck.checkGetResult = CheckWindowsAv();
                        if (secCheck.checkGetResult == "")
                        {
                            secCheck.checkGetStatus = secCheck.sWARN;
                            secCheck.checkGetMsg = String.Format(resManager.GetString("GenericNotFound"), secCheck.checkName);
                        }
                        else
                        {
                            secCheck.checkGetStatus = secCheck.sINFO;
                            secCheck.checkGetMsg = String.Format(resManager.GetString("GenericFound"), secCheck.checkName);
                        }
                    }
                    else
                    {
                        secCheck.checkSetStatus = secCheck.sNOTFIXED;
                        secCheck.checkSetMsg = resManager.GetString("WindowsCheckPersonalAntivirusMsg");
                    }
                    break;
                case 7:
                    if (bCheck)
                    {
                        secCheck.checkGetResult = CheckWindowsFw();
                        if (secCheck.checkGetResult == "")
                        {
                            // With no third-party firewall listed, the built-in firewall being on
                            // still satisfies this check. Passing bBackup false keeps this probe
                            // from overwriting the saved value for check 7. A failure to read
                            // the firewall is an error, as in check 3.
                            try
                            {
                                if (CheckWindowsFirewall(secCheck, false, false))
                                {
                                    secCheck.checkGetStatus = secCheck.sINFO;
                                    secCheck.checkGetMsg = resManager.GetString("WindowsCheckPersonalFirewallMsg2");
                                }
                                else
                                {
                                    secCheck.checkGetStatus = secCheck.sWARN;
                                    secCheck.checkGetMsg = String.Format(resManager.GetString("GenericNotFound"), secCheck.checkName);
                                }
                            }
                            catch (Exception)
                            {
                                secCheck.checkGetStatus = secCheck.sERROR;
                                secCheck.checkGetResult = String.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "1");
                            }
                        }
                        else
                        {
                            // Any listed third-party firewall satisfies the check, whatever the
                            // state of the built-in one, and checkGetResult keeps the names
                            // returned by CheckWindowsFw.
                            secCheck.checkGetStatus = secCheck.sINFO;
                            secCheck.checkGetMsg = String.Format(resManager.GetString("GenericFound"), secCheck.checkName);
                        }
                    }
                    else
                    {
                        secCheck.checkSetStatus = secCheck.sNOTFIXED;
                        secCheck.checkSetMsg = resManager.GetString("WindowsCheckPersonalFirewallMsg");
                    }
                    break;
                case 8:
                    if (bCheck)
                    {
                        CheckAutorun(secCheck, bBackup);
                    }
                    else
                    {
                        FixAutorun(secCheck, bBackup);
                    }
                    break;
            }
            return secCheck;
        }

        /// <summary>
        /// Compares the running OS with a recommended service pack held in the resources. Error
        /// codes 1, 2 and 3 mark an OS that GetAppVersion does not name, a version string that does
        /// not split in two, and a missing resource entry. Example: "Windows XP|Service Pack 2"
        /// looks up the key "_WindowsXP_", and its value is then compared with "Service Pack 2".
        /// </summary>
        private void CheckAppVersion(SecurityCheck item)
        {
            string sAppVer = "";
            string sAppBestVer = "";

            sAppVer = GetAppVersion();

            // OS nao cadastrado no GardeVik Recommend
            if (sAppVer == "")
            {
                item.checkGetStatus = item.sERROR;
                item.checkGetMsg = String.Format(resManager.GetString("GenericNotFound"), item.checkName);
                item.checkGetResult = String.Format(resManager.GetString("GenericErrorMsg"), item.checkName, "1");
                return;
            }

            string[] slVers = sAppVer.Split('|');
            // Split yields exactly two parts only when the string holds a single '|'. Anything
            // else is reported as code 2.
            if (slVers.Length != 2)
            {
                item.checkGetStatus = item.sERROR;
                item.checkGetMsg = String.Format(resManager.GetString("GenericNotFound"), item.checkName);
                item.checkGetResult = String.Format(resManager.GetString("GenericErrorMsg"), item.checkName, "2");
                return;
            }

            // okay, agora comparar com o AH Recommend
            sAppBestVer = resManager.GetString("_" + slVers[0].Replace(" ", "") + "_");
            // ResourceManager.GetString returns null for a key it does not have, which is how an
            // OS without a recommendation reaches code 3.
            if (sAppBestVer == null)
            {
                item.checkGetStatus = item.sERROR;
                item.checkGetMsg = String.Format(resManager.GetString("GenericNotFound"), item.checkName);
                item.checkGetResult = String.Format(resManager.GetString("GenericErrorMsg"), item.checkName, "3");
                return;
            }

            // Equal strings count as up to date. Otherwise the result depends on CheckBestVer with
            // the installed pack first and the recommended one second.
            if (sAppBestVer == slVers[1] || CheckBestVer(slVers[1], sAppBestVer)) // temos a ultima?
            {
                item.checkGetStatus = item.sINFO;
                item.checkGetMsg = String.Format(resManager.GetString("GenericUpToDate"), item.checkName);
            }
            else
            {
                item.checkGetStatus = item.sWARN;
                item.checkGetMsg = String.Format(resManager.GetString("GenericNotUpToDate"), item.checkName, sAppBestVer);
            }
            // On both the up-to-date and the warning path, checkGetResult shows the version with
            // the separator turned into a space, e.g. "Windows XP Service Pack 2".
            sAppVer = sAppVer.Replace("|", " ");
            item.checkGetResult = sAppVer;
        }

        /// <summary>
        /// Maps Environment.OSVersion to "name|service pack". Only major 5 with minor 0 to 2 and
        /// major 6 with minor 0 or 1 are named. Any other version returns an empty string, which
        /// CheckAppVersion reports as code 1.
        /// </summary>
        public string GetAppVersion()
        {
            string sAppVer = "";
            string sOSServicePack = "";

            OperatingSystem os = Environment.OSVersion;

            // An empty ServicePack becomes "Service Pack 0", so an OS with no service pack still
            // has a second part to split and compare.
            if (os.ServicePack == "")
                sOSServicePack = "Service Pack 0";
            else
                sOSServicePack = os.ServicePack;

            switch (os.Version.Major)
            {
                case 5:
                    switch (os.Version.Minor)
                    {
                        case 0:
                            sAppVer = "Windows 2000" + "|" + sOSServicePack;
                            break;
                        case 1:
                            sAppVer = "Windows XP" + "|" + sOSServicePack;
                            break;
                        case 2:
                            sAppVer = "Windows 2003" + "|" + sOSServicePack;
                            break;
                    }
                    break;
                case 6:
                    switch (os.Version.Minor)
                    {
                        case 0:
                            sAppVer = "Windows Vista" + "|" + sOSServicePack;
                            break;
                        case 1:
                            sAppVer = "Windows 7" + "|" + sOSServicePack;
                            break;
                    }
                    break;
            }
            return sAppVer;
        }

        /// <summary>
        /// Autorun counts as disabled only when NoDriveTypeAutoRun is 255 and NoDriveAutoRun is
        /// 67108863. iReg counts the matches and must reach 2. Convert.ToInt32 turns an absent
        /// value (null) into 0, so a missing value never matches.
        /// </summary>
        public void CheckAutorun(SecurityCheck item, bool bBackup)
        {
            int iReg = 0;

            // OpenSubKey is the base-class helper. A null key is reported as error code 1, and
            // nothing is backed up.
            RegistryKey rk = OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Policies\\Explorer\\");
            if (rk == null)
            {
                item.checkGetStatus = item.sERROR;
                item.checkGetMsg = String.Format(resManager.GetString("GenericNotFound"), item.checkName);
                item.checkGetResult = String.Format(resManager.GetString("GenericErrorMsg"), item.checkName, "1");
                return;
            }

            int iNoDriveTypeAutoRun = Convert.ToInt32(rk.GetValue("NoDriveTypeAutoRun"));

            if (iNoDriveTypeAutoRun == 255)
                iReg++;

            int iNoDriveAutoRun = Convert.ToInt32(rk.GetValue("NoDriveAutoRun"));

            // The backup is taken before the second comparison, but it already holds both raw
            // values as "type|drive", the format FixAutorun splits on restore. An absent value
            // leaves its part empty.
            if (bBackup)
            {
                item.backupValue = item.BackupRegType(Convert.ToString(rk.GetValue("NoDriveTypeAutoRun")) + "|" +
                Convert.ToString(rk.GetValue("NoDriveAutoRun")));
            }
            rk.Close();

            if (iNoDriveAutoRun == 67108863)
                iReg++;

            // Example: NoDriveTypeAutoRun 255 with NoDriveAutoRun absent gives iReg 1, so the
            // check warns that autorun is enabled.
            if (iReg == 2)
            {
                item.checkGetStatus = item.sINFO;
                item.checkGetMsg = String.Format(resManager.GetString("GenericDisabled"), item.checkName);
                return;
            }

            item.checkGetStatus = item.sWARN;
            item.checkGetMsg = String.Format(resManager.GetString("GenericEnabled"), item.checkName);

        }

        /// <summary>
        /// With bBackup set, this writes back the values saved by CheckAutorun instead of the
        /// recommended 255 and 67108863. That requires backupValue to hold two '|'-separated
        /// integers, each of which may be empty.
        /// </summary>
        public void FixAutorun(SecurityCheck item, bool bBackup)
        {
            // Without a backup these defaults are written, and sl keeps both parts non-empty, so
            // neither value is deleted.
            int iNoDriveTypeAutoRun = 255;
            int iNoDriveAutoRun = 67108863;
            string[] sl = { "255", "67108863" };
            if (bBackup)
            {
                // An empty part stands for a value that was absent, and it is removed again.
                sl = item.backupValue.Split('|');
                // Example: a backup of "255|" writes 255 to NoDriveTypeAutoRun and deletes
                // NoDriveAutoRun, which brings back the state CheckAutorun saw.
                if (sl[0] != "") iNoDriveTypeAutoRun = Convert.ToInt32(sl[0]);
                if (sl[1] != "") iNoDriveAutoRun = Convert.ToInt32(sl[1]);
            }

            RegistryKey rk = OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Policies\\Explorer\\");
            if (rk == null)
            {
                item.checkSetStatus = item.sERROR;
                item.checkSetMsg = String.Format(resManager.GetString("GenericNotFound"), item.checkName);
                item.checkSetResult = String.Format(resManager.GetString("GenericErrorMsg"), item.checkName, "1");
                return;
            }
            // DeleteValue with false as its second argument does not throw when the value is
            // already absent.
            if (sl[0] == "") rk.DeleteValue("NoDriveTypeAutoRun", false); else rk.SetValue("NoDriveTypeAutoRun", iNoDriveTypeAutoRun);
            if (sl[1] == "") rk.DeleteValue("NoDriveAutoRun", false); else rk.SetValue("NoDriveAutoRun", iNoDriveAutoRun);
            rk.Close();

            // A restore reports sRESTORED with an empty message, while a fix reports sFIXED with
            // the disabled message.
            if (bBackup)
            {
                item.checkSetStatus = item.sRESTORED;
                item.checkSetMsg = "";
                return;
            }
            item.checkSetStatus = item.sFIXED;
            item.checkSetMsg = String.Format(resManager.GetString("GenericDisabled"), item.checkName);
        }

        /// <summary>
        /// Reads AUOptions under the Auto Update key of HKEY_LOCAL_MACHINE without write access.
        /// Only 4 gives sINFO. Values 1, 2 and 3 each warn with their own message. Anything else,
        /// including an absent value converted to 0, is sERROR with message 5.
        /// </summary>
        public void CheckWindowsUpdate(SecurityCheck item, bool bBackup)
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\WindowsUpdate\\Auto Update\\");
            if (rk == null)
            {
                item.checkGetStatus = item.sERROR;
                item.checkGetMsg = String.Format(resManager.GetString("GenericNotFound"), item.checkName);
                item.checkGetResult = String.Format(resManager.GetString("GenericErrorMsg"), item.checkName, "1");
                return;
            }

            int iValue = Convert.ToInt32(rk.GetValue("AUOptions"));
            rk.Close();
            if (bBackup)
            {
                // The converted integer is what goes to BackupRegType, so an absent value is saved
                // as "0".
                item.backupValue = item.BackupRegType(iValue.ToString());
            }

            switch (iValue)
            {
                case 1:
                    item.checkGetStatus = item.sWARN;
                    item.checkGetMsg = resManager.GetString("WindowsUpdateMsg1");
                    break;
                case 2:
                    item.checkGetStatus = item.sWARN;
                    item.checkGetMsg = resManager.GetString("WindowsUpdateMsg2");
                    break;
                case 3:
                    item.checkGetStatus = item.sWARN;
                    item.checkGetMsg = resManager.GetString("WindowsUpdateMsg3");
                    break;
                case 4:
                    item.checkGetStatus = item.sINFO;
                    item.checkGetMsg = resManager.GetString("WindowsUpdateMsg4");
                    break;
                default:
                    item.checkGetStatus = item.sERROR;
                    item.checkGetMsg = resManager.GetString("WindowsUpdateMsg5");
                    break;
            }
        }

        /// <summary>
        /// Writes 4, the only value CheckWindowsUpdate accepts, or with bBackup the integer parsed
        /// from backupValue. Here the key is opened writable, through Registry.LocalMachine
        /// directly.
        /// </summary>
        public void FixWindowsUpdate(SecurityCheck item, bool bBackup)
        {
            int iNewValue = 4;
            if (bBackup)
            {
                iNewValue = Convert.ToInt32(item.backupValue);
            }

            RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\WindowsUpdate\\Auto Update\\", true);
            if (rk == null)
            {
                item.checkSetStatus = item.sERROR;
                item.checkSetMsg = String.Format(resManager.GetString("GenericNotFound"), item.checkName);
                item.checkSetResult = String.Format(resManager.GetString("GenericErrorMsg"), item.checkName, "1");
                return;
            }
            rk.SetValue("AUOptions", iNewValue);
            rk.Close();

            if (bBackup)
            {
                item.checkSetStatus = item.sRESTORED;
                item.checkSetMsg = "";
                return;
            }

            item.checkSetStatus = item.sFIXED;
            item.checkSetMsg = resManager.GetString("WindowsUpdateMsg4");
        }

        /// <summary>
        /// Creates the Windows Firewall manager COM object from its ProgID. Passing false to
        /// GetTypeFromProgID makes a missing registration return null rather than throw, which
        /// becomes code 1, and code 2 covers a null instance. Errors go to the checkGet fields even
        /// when the caller is fixing.
        /// </summary>
        private NetFwTypeLib.INetFwMgr GetWindowsFwMgr(SecurityCheck item)
        {
            Type progType = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
            if (progType == null)
            {
                item.checkGetStatus = item.sERROR;
                item.checkGetMsg = String.Format(resManager.GetString("GenericNotFound"), item.checkName);
                item.checkGetResult = String.Format(resManager.GetString("GenericErrorMsg"), item.checkName, "1");
                return null;
            }
            NetFwTypeLib.INetFwMgr obj = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(progType);
            if (obj == null)
            {
                item.checkGetStatus = item.sERROR;
                item.checkGetMsg = String.Format(resManager.GetString("GenericNotFound"), item.checkName);
                item.checkGetResult = String.Format(resManager.GetString("GenericErrorMsg"), item.checkName, "2");
                return null;
            }
            return obj;
        }

        /// <summary>
        /// Returns true when the current profile's firewall is on, or once a fix or restore has
        /// been written. Returns false when it is off or the manager is unavailable. In fix mode
        /// bOn starts true, so a plain fix turns the firewall on, and a restore writes the Boolean
        /// parsed from backupValue.
        /// </summary>
        public bool CheckWindowsFirewall(SecurityCheck item, bool bFix, bool bBackup)
        {
            bool bOn = true;

            NetFwTypeLib.INetFwMgr encWinFwMgr = GetWindowsFwMgr(item);
            if (encWinFwMgr == null)
                return false;

            if (bFix)
            {
                if (bBackup)
                {
                    bOn = Convert.ToBoolean(item.backupValue);
                    item.checkSetStatus = item.sRESTORED;
                    item.checkSetMsg = "";
                }
                else
                {
                    item.checkSetStatus = item.sFIXED;
                    item.checkSetMsg = resManager.GetString("WindowsFirewallMsg1");
                }
                // The status is set before this write. If the write throws, the catch in
                // StartSecurityCheck replaces it with sERROR.
                encWinFwMgr.LocalPolicy.CurrentProfile.FirewallEnabled = bOn;
                return true;
            }

            bOn = encWinFwMgr.LocalPolicy.CurrentProfile.FirewallEnabled;

            if (bBackup)
            {
                // A backup is taken only in check mode. The text passed is "True" or "False",
                // which Convert.ToBoolean parses again on restore.
                item.backupValue = item.BackupRegType(bOn.ToString());
            }

            if (bOn)
            {
                item.checkGetStatus = item.sINFO;
                item.checkGetMsg = resManager.GetString("WindowsFirewallMsg1");
            }
            else
            {
                item.checkGetStatus = item.sWARN;
                item.checkGetMsg = resManager.GetString("WindowsFirewallMsg2");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Follows the same pattern for ExceptionsNotAllowed: true means no exceptions are allowed
        /// and counts as sINFO, and a plain fix sets it to true. It returns nothing, so
        /// StartSecurityCheck relies only on the status fields.
        /// </summary>
        public void CheckWindowsFirewallEx(SecurityCheck item, bool bFix, bool bBackup)
        {
            bool bOn = true;

            NetFwTypeLib.INetFwMgr encWinFwMgr = GetWindowsFwMgr(item);
            if (encWinFwMgr == null)
                return;

            if (bFix)
            {
                if (bBackup)
                {
                    bOn = Convert.ToBoolean(item.backupValue);
                    item.checkSetStatus = item.sRESTORED;
                    item.checkSetMsg = "";
                }
                else
                {
                    item.checkSetStatus = item.sFIXED;
                    item.checkSetMsg = resManager.GetString("WindowsFirewallMsg3");
                }
                encWinFwMgr.LocalPolicy.CurrentProfile.ExceptionsNotAllowed = bOn;
                return;
            }

            bOn = encWinFwMgr.LocalPolicy.CurrentProfile.ExceptionsNotAllowed;

            if (bBackup)
            {
                item.backupValue = item.BackupRegType(bOn.ToString());
            }

            if (bOn)
            {
                item.checkGetStatus = item.sINFO;
                item.checkGetMsg = resManager.GetString("WindowsFirewallMsg3");
            }
            else
            {
                item.checkGetStatus = item.sWARN;
                item.checkGetMsg = resManager.GetString("WindowsFirewallMsg4");
            }
        }

        /// <summary>
        /// NotificationsDisabled is read the other way round, so true is the warning case. bOn
        /// starts false, so a plain fix turns notifications back on by writing false.
        /// </summary>
        public void CheckWindowsFirewallNot(SecurityCheck item, bool bFix, bool bBackup)
        {
            bool bOn = false;

            NetFwTypeLib.INetFwMgr encWinFwMgr = GetWindowsFwMgr(item);
            if (encWinFwMgr == null)
                return;

            if (bFix)
            {
                if (bBackup)
                {
                    bOn = Convert.ToBoolean(item.backupValue);
                    item.checkSetStatus = item.sRESTORED;
                    item.checkSetMsg = "";
                }
                else
                {
                    item.checkSetStatus = item.sFIXED;
                    item.checkSetMsg = resManager.GetString("WindowsFirewallMsg6");
                }
                encWinFwMgr.LocalPolicy.CurrentProfile.NotificationsDisabled = bOn;
                return;
            }

            bOn = encWinFwMgr.LocalPolicy.CurrentProfile.NotificationsDisabled;

            if (bBackup)
            {
                item.backupValue = item.BackupRegType(bOn.ToString());
            }

            if (bOn)
            {
                item.checkGetStatus = item.sWARN;
                item.checkGetMsg = resManager.GetString("WindowsFirewallMsg5");
            }
            else
            {
                item.checkGetStatus = item.sINFO;
                item.checkGetMsg = resManager.GetString("WindowsFirewallMsg6");
            }
        }

        /// <summary>
        /// Connects to the local SecurityCenter2 WMI namespace and, if that throws, falls back to
        /// SecurityCenter. A null result means neither connection succeeded, and both product
        /// queries then return an empty string.
        /// </summary>
        private ManagementScope GetMgtScope()
        {
            bool error = false;
            ManagementScope mgtScope = null;

            try
            {
                mgtScope = new ManagementScope(@"\\.\ROOT\SecurityCenter2");
                mgtScope.Connect();
            }
            catch
            {
                error = true;
            }
            if (error)
            {
                try
                {
                    // error is reset before the second attempt, so only that attempt's outcome
                    // decides the return.
                    error = false;
                    mgtScope = new ManagementScope(@"\\.\ROOT\SecurityCenter");
                    mgtScope.Connect();
                }
                catch
                {
                    error = true;
                }
            }

            if (error)
                return null;

            return mgtScope;
        }

        /// <summary>
        /// Lists the AntiVirusProduct instances in the connected namespace and appends each
        /// displayName followed by a space, so two products A and B give "A B ". A
        /// ManagementException during enumeration ends the loop and keeps the names already
        /// gathered.
        /// </summary>
        public string CheckWindowsAv()
        {
            string sav = "";

            ManagementScope mgtScope = GetMgtScope();
            if (mgtScope == null)
                return sav;

            ObjectQuery ObjQ = new ObjectQuery("SELECT * FROM AntiVirusProduct");
            ManagementObjectSearcher LogonSearch = new ManagementObjectSearcher(mgtScope, ObjQ);
            ManagementObjectCollection LogonCollection = LogonSearch.Get();

            try
            {
                foreach (ManagementObject ProperySearcher in LogonCollection)
                {
                    sav += ProperySearcher["displayName"].ToString() + " ";
                }
            }
            catch (ManagementException)
            {
            }
            return sav;
        }

        /// <summary>
        /// Runs the same query against FirewallProduct. Checks 3 and 7 treat any non-empty result
        /// as a third-party firewall being present.
        /// </summary>
        public string CheckWindowsFw()
        {
            string sfw = "";

            ManagementScope mgtScope = GetMgtScope();
            if (mgtScope == null)
                return sfw;

            ObjectQuery ObjQ = new ObjectQuery("SELECT * FROM FirewallProduct");
            ManagementObjectSearcher LogonSearch = new ManagementObjectSearcher(mgtScope, ObjQ);
            ManagementObjectCollection LogonCollection = LogonSearch.Get();

            try
            {
                foreach (ManagementObject ProperySearcher in LogonCollection)
                {
                    sfw += ProperySearcher["displayName"].ToString() + " ";
                }
            }
            catch (ManagementException)
            {
            }
            return sfw;
        }

    }
}
