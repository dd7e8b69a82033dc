/*
 * Reports which Microsoft Office 2000, XP, 2003 and 2007 programs have settings for the current
 * user, and checks or raises each program's macro security level. The constructor pairs four
 * versions with six programs, creating version checks with IDs 1 to 24 and then macro checks with
 * IDs 25 to 48. Only checks whose per-user Office key exists under HKEY_USERS are added. Each
 * check stores a label such as "Microsoft Office Excel 2007" in checkGetResult, and GetAppKey
 * parses that label back into a registry path, so the label format links all the methods.
 * CheckMacroSecurity reads the Level value under the Security subkey and can back it up;
 * FixMacroSecurity writes a new level or restores the backup.
 */
using System;
using System.Collections;
using System.Management;
using System.Text;
using Microsoft.Win32;

namespace GardeVik
{
    public class MSOfficeApp : AppClass
    {
        /// <summary>
        /// officeName and officeVer are parallel lists: the same index gives a marketing name and
        /// its registry version number. For example, index 2 pairs "2003" with "11.0".
        /// </summary>
        private ArrayList officeName = new ArrayList();
        private ArrayList officeVer = new ArrayList();
        /// <summary>
        /// Program folder names as they appear under each Office version key.
        /// </summary>
        private ArrayList officeApp = new ArrayList();
		
        public MSOfficeApp(GardeVikUserEnv ahUsrEnv)
        {
            this.appID = 6;
            this.appName = "Microsoft Office";
            this.appInfo = resManager.GetString("WindowsInformation");
            this.appDetected = false;
            this.usrEnv = ahUsrEnv;

            this.officeName.Add("2000");
            this.officeVer.Add("9.0");
            this.officeName.Add("XP");
            this.officeVer.Add("10.0");
            this.officeName.Add("2003");
            this.officeVer.Add("11.0");
            this.officeName.Add("2007");
            this.officeVer.Add("12.0");
            this.officeApp.Add("Word");
            this.officeApp.Add("Excel");
            this.officeApp.Add("Access");
            this.officeApp.Add("PowerPoint");
            this.officeApp.Add("Visio");
            this.officeApp.Add("Publisher");

            SecurityCheck secCheck;
            int iID = 0;
            string strItem = "";
            bool bDetected = false;

            foreach (string version in officeVer)
            {
                foreach (string app in officeApp)
                {
                    secCheck = new SecurityCheck(this.appID, this.appName, this.appInfo, this.appDetected, this.usrEnv);
                    // IDs 1 to 24 are assigned here, with versions in the outer loop: Word 2000 is
                    // 1, Publisher 2000 is 6 and Word XP is 7.
                    secCheck.checkID = ++iID;
                    secCheck.updateManual = true;
                    // The label uses the marketing name. GetAppKey later splits it on spaces, so
                    // program and version names must contain no spaces.
                    secCheck.checkGetResult = "Microsoft Office " + app + " " + Convert.ToString(officeName[officeVer.IndexOf(version)]);
                    secCheck.checkName = resManager.GetString("GenericCheckVersion") + " " + secCheck.checkGetResult;
                    
                    bDetected = GetAppVersion(secCheck.checkGetResult);
                    if(bDetected)
                    {
                        secCheck.appDetected = true;
                        this.securityChecks.Add(secCheck);
                    }
                    // Counted whether or not the program was detected, so iSecChecks reaches 48
                    // even when fewer checks are listed.
                    this.iSecChecks++;
                }
            }

            // Macro Security
            foreach (string version in officeVer)
            {
                foreach (string app in officeApp)
                {
                    strItem = app + " " + Convert.ToString(officeName[officeVer.IndexOf(version)]);

                    secCheck = new SecurityCheck(this.appID, this.appName, this.appInfo, this.appDetected, this.usrEnv);
                    // iID continues from 24, so the first macro check, Word 2000, gets ID 25.
                    secCheck.checkID = ++iID;
                    secCheck.checkName = String.Format(resManager.GetString("MSOfficeCheckMacroSecurity"), strItem);
                    
                    secCheck.checkGetResult = "Microsoft Office " + strItem;
                    bDetected = GetAppVersion(secCheck.checkGetResult);
                    if(bDetected)
                    {
                        secCheck.appDetected = true;
                        this.securityChecks.Add(secCheck);
                    }
                    this.iSecChecks++;
                }
            }
        }

        // ======================================================================
        public override SecurityCheck StartSecurityCheck(SecurityCheck secCheck, bool bCheck, bool bBackup)
        {
            secCheck.Timestamp();

            if (bCheck)
            {
                // IDs up to the product of the two list sizes (4 × 6 = 24) are version checks;
                // higher IDs are macro checks.
                if (secCheck.checkID <= (officeVer.Count * officeApp.Count))
                {
                    if (secCheck.appDetected)
                    {
                        secCheck.checkGetStatus = secCheck.sINFO;
                        secCheck.checkGetMsg = String.Format(resManager.GetString("MSOfficeFound"), secCheck.checkGetResult);
                    }
                    else
                    {
                        secCheck.checkGetStatus = secCheck.sERROR;
                        secCheck.checkGetMsg = String.Format(resManager.GetString("MSOfficeNotFound"), secCheck.checkGetResult);
                    }
                }
                else
                {
                    if(secCheck.appDetected)
                    {
                        CheckMacroSecurity(secCheck, bBackup);
                    }
                    else
                    {
                        secCheck.checkGetStatus = secCheck.sERROR;
                        secCheck.checkGetMsg = String.Format(resManager.GetString("MSOfficeNotFound"), secCheck.checkGetResult);
                    }
                }
            }
            else
            {
                if (secCheck.checkID <= (officeVer.Count * officeApp.Count))
                {
                    // A found program cannot be updated automatically, so the set side only
                    // repeats that it was found.
                    secCheck.checkSetStatus = secCheck.sNOTFIXED;
                    secCheck.checkSetMsg = String.Format(resManager.GetString("MSOfficeFound"), secCheck.checkGetResult);
                }
                else
                {
                    if (secCheck.appDetected)
                    {
                        // The label is copied to the set result before the fix runs.
                        secCheck.checkSetResult = secCheck.checkGetResult;
                        FixMacroSecurity(secCheck, bBackup);
                    }
                    else
                    {
                        secCheck.checkSetStatus = secCheck.sERROR;
                        secCheck.checkSetMsg = String.Format(resManager.GetString("MSOfficeNotFound"), secCheck.checkGetResult);
                    }
                }
            }

            return secCheck;
        }

        // ======================================================================
        private string GetAppKey(string item)
        {
            string valueSearch = "";
            // For example, "Microsoft Office Word 2003" becomes "Word 2003" and splits into
            // ["Word", "2003"]. The path comes out as SOFTWARE\Microsoft\Office\11.0\Word\.
            string strTmp = item.Replace("Microsoft Office ", "");
            string strApp = strTmp;
            string[] aTmp = strApp.Split(' ');  // strApp = Excel 2007
            
            // SOFTWARE\Microsoft\Office\9.0\Excel\Security\ [2000] [9.0]
            // SOFTWARE\Microsoft\Office\10.0\Excel\Security\ [XP] [10.0]
            // SOFTWARE\Microsoft\Office\11.0\Excel\Security\ [2003] [11.0]
            // SOFTWARE\Microsoft\Office\12.0\Excel\Security\ [2007] [12.0]

            valueSearch = "SOFTWARE\\Microsoft\\Office\\";
            // The marketing name is looked up in officeName, and the version at that index is read
            // from officeVer.
            valueSearch = valueSearch + officeVer[officeName.IndexOf(aTmp[1])];
            valueSearch = valueSearch + "\\";
            valueSearch = valueSearch + aTmp[0];
            valueSearch = valueSearch + "\\";

            return valueSearch;
        }

        // ======================================================================
        private void CheckMacroSecurity(SecurityCheck item, bool bBackup)
        {
            string strValue = "", valueSearch = "";
            int iValue = 0;

            valueSearch = GetAppKey(item.checkGetResult);
            // Opened read-only in the hive of the user whose SID usrEnv holds. The parent key is
            // closed as soon as the child is open.
            RegistryKey officeKey = Registry.Users.OpenSubKey(usrEnv.strSID);
            RegistryKey officeTmp = officeKey.OpenSubKey(valueSearch + "Security\\");
            officeKey.Close();
            if (officeTmp == null)
            {
                // backup before any change
                if (bBackup == true)
                {
                    // An empty backup value records that no Security key existed. FixMacroSecurity
                    // answers that by deleting the key on restore.
                    item.backupValue = item.BackupRegType(strValue);
                }

                item.checkGetStatus = item.sWARN;
                item.checkGetMsg = String.Format(resManager.GetString("MSOfficeMacroError"), item.checkGetResult);
                return;
            }
            else
            {
                // A missing Level value converts to 0 and therefore counts as below 3.
                iValue = Convert.ToInt32(officeTmp.GetValue("Level"));
                officeTmp.Close();

                // backup before any change
                if (bBackup == true)
                {
                    item.backupValue = item.BackupRegType(iValue.ToString());
                }

                // Levels 0 to 2 give a warning; 3 or higher is accepted.
                if(iValue < 3)
                {
                    item.checkGetStatus = item.sWARN;
                    item.checkGetMsg = String.Format(resManager.GetString("MSOfficeMacroError2"), item.checkGetResult);
                }
                else
                {
                    item.checkGetStatus = item.sINFO;
                    item.checkGetMsg = String.Format(resManager.GetString("MSOfficeMacroInfo"), item.checkGetResult);
                }
                return;
            }
        }

        // ======================================================================
        private void FixMacroSecurity(SecurityCheck item, bool bBackup)
        {
            RegistryKey regFixKey = null;
            // Opened writable because the fix may create or delete the Security subkey.
            RegistryKey hklcUSER = Registry.Users.OpenSubKey(usrEnv.strSID, true);
            string valueSearch = GetAppKey(item.checkGetResult);
            // 3 is the level a plain fix writes; a restore replaces it with the backed-up value.
            int iValue = 3;

            if(bBackup == true)
            {
                if(item.backupValue == "")
                {
                    // Restoring an empty backup returns to the state with no Security key at all,
                    // instead of writing a level.
                    hklcUSER.DeleteSubKey(valueSearch + "Security\\");
                    hklcUSER.Close();
                    item.checkSetStatus = item.sRESTORED;
                    item.checkSetMsg = "";
                    return;
                }
                else
                {
                    iValue = Convert.ToInt32(item.backupValue);
                }
            }

            regFixKey = hklcUSER.OpenSubKey(valueSearch + "Security\\", true);
            if (regFixKey == null)
            {
                // A missing Security key is created so that the level can be written.
                regFixKey = hklcUSER.CreateSubKey(valueSearch + "Security\\");
                hklcUSER.Close();
                if (regFixKey == null)
                {                
                    item.checkSetStatus = item.sERROR;
                    item.checkSetMsg = String.Format(resManager.GetString("MSOfficeMacroErrorMsg"), item.checkGetResult, "1");
                    return;
                }
                else
                {
                    // An int passed to SetValue is stored as a DWORD.
                    regFixKey.SetValue("Level", iValue);
                    regFixKey.Close();
                    if (bBackup == true)
                    {
                        item.checkSetStatus = item.sRESTORED;
                        item.checkSetMsg = "";
                        return;
                    }
                    item.checkSetStatus = item.sFIXED;
                    item.checkSetMsg = String.Format(resManager.GetString("MSOfficeMacroInfo"), item.checkGetResult);
                    return;
                }
            }
            else
            {
                hklcUSER.Close();
                regFixKey.SetValue("Level", iValue);
                regFixKey.Close();

                if(bBackup == true)
                {
                    item.checkSetStatus = item.sRESTORED;
                    item.checkSetMsg = "";
                }
                else
                {
                    item.checkSetStatus = item.sFIXED;
                    item.checkSetMsg = String.Format(resManager.GetString("MSOfficeMacroInfo"), item.checkGetResult);
                }
                return;
            }
        }

        // ======================================================================
        private bool GetAppVersion(string item)
        {
            // Detection only means that the program's version key exists in this user's hive. The
            // null-conditional calls make a missing user hive count as not detected.
            string offSearch = GetAppKey(item);
            RegistryKey usrKey = Registry.Users.OpenSubKey(usrEnv.strSID);
            RegistryKey offVer = usrKey?.OpenSubKey(offSearch);
            usrKey?.Close();

            if (offVer == null)
            {
                return false;
            }
            else
            {
                offVer.Close();
                return true;
            }
        }
    }
}
