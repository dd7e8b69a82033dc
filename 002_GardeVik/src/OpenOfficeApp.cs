/*
 * Inspects an OpenOffice installation: its version, whether automatic update checking is on, the
 * update check interval and the macro security level. The version comes from registry subkeys at
 * construction and decides appDetected. The other three settings are read as plain text from
 * per-user XML configuration files under strAppData, with registrymodifications.xcu as the
 * fallback. StartSecurityCheck handles one check per call. Check mode fills the checkGet fields
 * and, with bBackup, saves the current value in backupValue. Fix mode rewrites the value in the
 * file text, or with bBackup writes the saved value back. File writes are skipped while a soffice
 * process runs.
 */
using System;
using System.ServiceProcess;
using System.Text;
using System.Management;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Windows.Forms;

using Microsoft.Win32;
using NetFwTypeLib;

// Namespace
namespace GardeVik
{
    // OpenOffice Class
    public class OpenOfficeApp : AppClass
    {
        /// <summary>
        /// Version of the last registry subkey that yields a readable version. It stays empty if no
        /// subkey does.
        /// </summary>
        private string appVer = "";

        // Public methods ------------------------------------------------------------------------
        public OpenOfficeApp(GardeVikUserEnv ahUsrEnv)
        {
            // Add securitychecks
            appID = 22;
            appName = "OpenOffice";
            appInfo = resManager.GetString("OpenOfficeInformation");
            appDetected = false;
            usrEnv = ahUsrEnv;

            // Get Application Data
            appDetected = GetAppVersion();

            // All four checks share the single appDetected result. When no version was found, each
            // of them stops at the guard in StartSecurityCheck.
            SecurityCheck secCheck = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            secCheck.checkID = 1;
            secCheck.checkName = resManager.GetString("GenericCheckVersion");
            secCheck.updateManual = true;
            securityChecks.Add(secCheck);

            secCheck = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            secCheck.checkID = 2;
            // Unlike check 1, checks 2 to 4 do not set updateManual here, and they have fix-mode
            // branches that edit a configuration file.
            secCheck.checkName = resManager.GetString("GenericCheckUpdater");
            securityChecks.Add(secCheck);

            secCheck = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            secCheck.checkID = 3;
            secCheck.checkName = resManager.GetString("GenericCheckUpdateFrequency");
            securityChecks.Add(secCheck);

            secCheck = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            secCheck.checkID = 4;
            secCheck.checkName = resManager.GetString("OpenOfficeCheckMacroSecurity");
            securityChecks.Add(secCheck);

            // iSecChecks equals the four checks registered above.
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

            // strFile holds the path that was read last, and that same path is written back in fix
            // mode. foName holds the whole text of that file, and sSearchKey holds the property
            // tag being looked for.
            string strFile = "";
            string foName = "";
            string sSearchKey = "";

            // This guard covers all four checks. Without a detected install, each one reports code
            // "1" in the Get or Set fields according to the mode, before any file is read.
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

            switch (secCheck.checkID)
            {
                case (1): //Check version
                    if (bCheck == true)
                    {
                        string strVersions = resManager.GetString("_OpenOfficeVersion_");

                        // The version passes on an exact match with the expected version from
                        // resources, or when CheckBestVer accepts appVer. Otherwise sWARN is set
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
                        // Version updates are manual, so fix mode only reports sNOTFIXED and
                        // writes nothing.
                        secCheck.checkSetStatus = secCheck.sNOTFIXED;
                        secCheck.checkSetMsg = string.Format(resManager.GetString("GenericNoAutomaticUpdate"), secCheck.appName);
                    }
                    break;
                case (2): //Auto updater

                    // File **************
                    strFile = usrEnv.strAppData + "\\OpenOffice.org\\3\\user\\registry\\data\\org\\openoffice\\Office\\Jobs.xcu";

                    // Read file
                    foName = ReadFile(strFile);
                    // The tag form carrying only oor:type is tried first.
                    sSearchKey = "<prop oor:name=\"AutoCheckEnabled\" oor:type=\"xs:boolean\">";

                    // If no founded read alternative file
                    if (foName == "")
                    {
                        // An empty read switches to registrymodifications.xcu. strFile now points
                        // there, so a later write goes to the same file that was read.
                        strFile = usrEnv.strAppData + "\\OpenOffice.org\\3\\user\\registrymodifications.xcu";
                        foName = ReadFile(strFile);
                    }

                    if (foName != "")
                    {
                        int iCount = 0;
                        int fCount = 0;

                        string allFoName = "";
                        string newFoName = "";
                        string strValue = "";
                        string strNewValue = "";

                        // Search for ref
                        iCount = foName.IndexOf(sSearchKey);
                        // The oor:op="fuse" form of the tag is looked for only when the plain form
                        // is absent.
                        if (iCount < 0)
                        {
                            sSearchKey = "<prop oor:name=\"AutoCheckEnabled\" oor:op=\"fuse\" oor:type=\"xs:boolean\">";
                            iCount = foName.IndexOf(sSearchKey);
                        }
                        // A match must start after position 0. The property block then runs from
                        // the tag up to the first </prop> that follows it.
                        if (iCount > 0)
                        {
                            allFoName = foName.Substring(iCount);
                            fCount = allFoName.IndexOf("</prop>");
                            allFoName = allFoName.Substring(0, fCount);

                            // Change allFoName
                            iCount = allFoName.IndexOf("<value>");
                            fCount = allFoName.IndexOf("</value>");
                            // The value is the text between the first <value> and </value> in the
                            // block, and 7 is the length of "<value>". For example, with <value>
                            // at 40 and </value> at 51, Substring(47, 4) returns "true".
                            strValue = allFoName.Substring(iCount + 7, fCount - (iCount + 7));

                            if (bCheck == true)
                            {                                
                                // An empty value counts as "false". This substituted value, not
                                // the raw text, is what bBackup saves. Only the exact text "false"
                                // gives sWARN, and any other text gives sINFO.
                                if (strValue == "")
                                    strValue = "false";

                                // Backup
                                if (bBackup == true)
                                    secCheck.backupValue = secCheck.BackupRegType(strValue);

                                // Check
                                if (strValue == "false")
                                {
                                    secCheck.checkGetStatus = secCheck.sWARN;
                                    secCheck.checkGetMsg = string.Format(resManager.GetString("GenericDisabled"), secCheck.checkName);
                                }
                                else
                                {
                                    secCheck.checkGetStatus = secCheck.sINFO;
                                    secCheck.checkGetMsg = string.Format(resManager.GetString("GenericEnabled"), secCheck.checkName);
                                }
                            }
                            else
                            {
                                // Check process
                                Process[] proc;

                                // Fix mode is refused with sNOTFIXED while any process named
                                // soffice is running, and the file is left untouched in that case.
                                proc = Process.GetProcessesByName("soffice");
                                if (proc.Length != 0)
                                {
                                    secCheck.checkSetStatus = secCheck.sNOTFIXED;
                                    secCheck.checkSetMsg = string.Format(resManager.GetString("GenericStarted"), secCheck.appName);
                                }
                                else
                                {
                                    // The fix turns checking on. With bBackup, the value written
                                    // is backupValue instead, which check mode with bBackup fills.
                                    // The restore therefore depends on an earlier check-mode call.
                                    strNewValue = "true";

                                    // Backup
                                    if (bBackup == true)
                                        strNewValue = secCheck.backupValue;

                                    // The old value is swapped inside the extracted block first,
                                    // and then that block is swapped in the whole text. This
                                    // limits the change to text matching the AutoCheckEnabled
                                    // block, but foName.Replace still replaces every identical
                                    // copy of that block.
                                    newFoName = allFoName.Replace("<value>" + strValue + "</value>", "<value>" + strNewValue + "</value>");
                                    foName = foName.Replace(allFoName, newFoName);

                                    // A failed write reports sERROR with code "1". A successful
                                    // restore reports sRESTORED with an empty message, and a
                                    // successful fix reports sFIXED.
                                    if (WriteFile(strFile, foName) == true)
                                    {
                                        if (bBackup == true)
                                        {
                                            secCheck.checkSetStatus = secCheck.sRESTORED;
                                            secCheck.checkSetMsg = "";
                                        }
                                        else
                                        {
                                            secCheck.checkSetStatus = secCheck.sFIXED;
                                            secCheck.checkSetMsg = string.Format(resManager.GetString("GenericEnabled"), secCheck.checkName);
                                        }
                                    }
                                    else
                                    {
                                        secCheck.checkSetStatus = secCheck.sERROR;
                                        secCheck.checkSetMsg = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.appName, "1");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // When neither tag form is found, the error goes into the Get fields
                            // even in fix mode, with code "2", and nothing is written.
                            secCheck.checkGetStatus = secCheck.sERROR;
                            secCheck.checkGetMsg = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.appName, "2");
                        }
                    }
                    else
                    {
                        // When neither configuration file yields text, the Get fields carry the
                        // not-found error with code "3", whatever the mode.
                        secCheck.checkGetStatus = secCheck.sERROR;
                        secCheck.checkGetMsg = string.Format(resManager.GetString("GenericNotFound"), secCheck.checkName);
                        secCheck.checkGetResult = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "3");
                    }
                    break;
                case (3): //Auto updater freq

                    // File **************
                    strFile = usrEnv.strAppData + "\\OpenOffice.org\\3\\user\\registry\\data\\org\\openoffice\\Office\\Jobs.xcu";

                    // Read file
                    foName = ReadFile(strFile);
                    // Uses the same pair of files as check 2, but looks for the CheckInterval
                    // property, which is typed as xs:long.
                    sSearchKey = "<prop oor:name=\"CheckInterval\" oor:type=\"xs:long\">";

                    // If no founded read alternative file
                    if (foName == "")
                    {
                        strFile = usrEnv.strAppData + "\\OpenOffice.org\\3\\user\\registrymodifications.xcu";
                        foName = ReadFile(strFile);
                    }

                    if (foName != "")
                    {
                        int iCount = 0;
                        int fCount = 0;

                        string allFoName = "";
                        string strValue = "";
                        string strNewValue = "";

                        // Search for ref
                        iCount = foName.IndexOf(sSearchKey);
                        if (iCount < 0)
                        {
                            // The fuse form is tried only when the plain form is missing.
                            sSearchKey = "<prop oor:name=\"CheckInterval\" oor:op=\"fuse\" oor:type=\"xs:long\">";
                            iCount = foName.IndexOf(sSearchKey);
                        }
                        if (iCount > 0)
                        {
                            allFoName = foName.Substring(iCount);
                            fCount = allFoName.IndexOf("</prop>");
                            allFoName = allFoName.Substring(0, fCount);

                            // Change allFoName
                            iCount = allFoName.IndexOf("<value>");
                            fCount = allFoName.IndexOf("</value>");
                            // The same extraction as in check 2: the text between <value> and
                            // </value>, with 7 skipping the opening tag.
                            strValue = allFoName.Substring(iCount + 7, fCount - (iCount + 7));

                            if (bCheck == true)
                            {
                                // Default
                                if (strValue == "")
                                    strValue = "99999";
                                
                                // Backup
                                if (bBackup == true)
                                    secCheck.backupValue = secCheck.BackupRegType(strValue);

                                // An empty value has just been defaulted to "99999", which is
                                // above the limit and so warns. Any interval over 86400 warns:
                                // 604800 gives sWARN, while 3600 gives sINFO. Text that is not a
                                // whole number makes Convert.ToInt32 throw.
                                if (Convert.ToInt32(strValue) > 86400)
                                {
                                    secCheck.checkGetStatus = secCheck.sWARN;
                                    secCheck.checkGetMsg = string.Format(resManager.GetString("GenericUpdateFrequencyNotOk"), secCheck.appName);
                                }
                                else
                                {
                                    secCheck.checkGetStatus = secCheck.sINFO;
                                    secCheck.checkGetMsg = string.Format(resManager.GetString("GenericUpdateFrequencyOk"), secCheck.appName);
                                }
                            }
                        }
                        else
                        {
                            // Without a CheckInterval property the check warns. This branch runs
                            // in both modes, and in fix mode the code below then adds the
                            // property.
                            secCheck.checkGetStatus = secCheck.sWARN;
                            secCheck.checkGetMsg = string.Format(resManager.GetString("GenericUpdateFrequencyNotOk"), secCheck.appName);
                        }

                        // Unlike checks 2 and 4, this fix path sits outside the found/not-found
                        // branch, so it also runs when the property is missing.
                        if (bCheck == false)
                        {
                            // Check process
                            Process[] proc;

                            proc = Process.GetProcessesByName("soffice");
                            if (proc.Length != 0)
                            {
                                secCheck.checkSetStatus = secCheck.sNOTFIXED;
                                secCheck.checkSetMsg = string.Format(resManager.GetString("GenericStarted"), secCheck.appName);
                            }
                            else
                            {
                                // The fix value is 86400, or the backed-up value when restoring.
                                strNewValue = "86400";

                                // Backup
                                if (bBackup == true)
                                    strNewValue = secCheck.backupValue;

                                string strFoName_new = "";

                                // iCount still holds the tag position here. For a found property
                                // the value is swapped inside its block, and the block is then
                                // replaced in the whole text, as in check 2.
                                if (iCount > 0)
                                {
                                    strFoName_new = allFoName.Replace("<value>" + strValue + "</value>", "<value>" + strNewValue + "</value>");
                                    foName = foName.Replace(allFoName, strFoName_new);
                                }
                                else
                                {
                                    // Otherwise a CheckInterval property with the value 86400 is
                                    // inserted after every node tag named Arguments, whatever
                                    // strNewValue holds. If no such tag exists, the text stays
                                    // unchanged and is written back as it was read.
                                    string oFind = "<node oor:name=\"Arguments\">";
                                    string oRep = "<node oor:name=\"Arguments\">\n" +
                                            "	<prop oor:name=\"CheckInterval\" oor:type=\"xs:long\">\n" +
                                            "	 <value>86400</value>\n" +
                                            "	</prop>";

                                    foName = foName.Replace(oFind, oRep);
                                }

                                // The write outcome is reported the same way as in check 2:
                                // sRESTORED or sFIXED on success, and sERROR with code "1" on
                                // failure.
                                if (WriteFile(strFile, foName) == true)
                                {
                                    if (bBackup == true)
                                    {
                                        secCheck.checkSetStatus = secCheck.sRESTORED;
                                        secCheck.checkSetMsg = "";
                                    }
                                    else
                                    {
                                        secCheck.checkSetStatus = secCheck.sFIXED;
                                        secCheck.checkSetMsg = string.Format(resManager.GetString("GenericUpdateFrequencyOk"), secCheck.appName);
                                    }
                                }
                                else
                                {
                                    secCheck.checkSetStatus = secCheck.sERROR;
                                    secCheck.checkSetMsg = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.appName, "1");
                                }
                            }                            
                        }
                    }
                    else
                    {
                        // Neither configuration file yields text, so the Get fields report code
                        // "3".
                        secCheck.checkGetStatus = secCheck.sERROR;
                        secCheck.checkGetMsg = string.Format(resManager.GetString("GenericNotFound"), secCheck.checkName);
                        secCheck.checkGetResult = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "3");
                    }
                    break;
                case (4): //Macro security

                    // File **************
                    strFile = usrEnv.strAppData + "\\OpenOffice.org\\3\\user\\registry\\data\\org\\openoffice\\Office\\Common.xcu";

                    // Read file
                    foName = ReadFile(strFile);
                    // Macro security is read from Common.xcu instead of Jobs.xcu. The fallback
                    // file is the same as for the other checks.
                    sSearchKey = "<prop oor:name=\"MacroSecurityLevel\" oor:type=\"xs:int\">";

                    // If no founded read alternative file
                    if (foName == "")
                    {
                        strFile = usrEnv.strAppData + "\\OpenOffice.org\\3\\user\\registrymodifications.xcu";
                        foName = ReadFile(strFile);
                    }

                    if (foName != "")
                    {
                        int iCount = 0;
                        int fCount = 0;

                        string allFoName = "";
                        string newFoName = "";
                        string strValue = "";
                        string strNewValue = "";

                        // Search for ref
                        iCount = foName.IndexOf(sSearchKey);
                        if (iCount < 0)
                        {
                            // The fuse form of the MacroSecurityLevel tag is the second attempt.
                            sSearchKey = "<prop oor:name=\"MacroSecurityLevel\" oor:op=\"fuse\" oor:type=\"xs:int\">";
                            iCount = foName.IndexOf(sSearchKey);
                        }
                        if (iCount > 0)
                        {
                            allFoName = foName.Substring(iCount);
                            fCount = allFoName.IndexOf("</prop>");
                            allFoName = allFoName.Substring(0, fCount);

                            // Change allFoName
                            fCount = allFoName.IndexOf("</value>");
                            // Only the single character just before </value> is taken, so
                            // <value>2</value> gives "2". The value is not measured from the
                            // <value> tag as it is in checks 2 and 3.
                            strValue = allFoName.Substring(fCount - 1, 1);

                            if (bCheck == true)
                            {
                                // Default
                                if (strValue == "")
                                    strValue = "0";
                                
                                // Backup
                                if (bBackup == true)
                                    secCheck.backupValue = secCheck.BackupRegType(strValue);

                                // Check
                                if (Convert.ToInt32(strValue) < 2)
                                {
                                    // Levels below 2 warn. For example, 1 gives sWARN, while 2 or
                                    // 3 give sINFO and the message for secure macros.
                                    secCheck.checkGetStatus = secCheck.sWARN;
                                    secCheck.checkGetMsg = resManager.GetString("OpenOfficeMacroError");
                                }
                                else
                                {
                                    secCheck.checkGetStatus = secCheck.sINFO;
                                    secCheck.checkGetMsg = resManager.GetString("OpenOfficeMacroInfo");
                                }
                            }
                            else
                            {
                                // Check process
                                Process[] proc;

                                proc = Process.GetProcessesByName("soffice");
                                if (proc.Length != 0)
                                {
                                    secCheck.checkSetStatus = secCheck.sNOTFIXED;
                                    secCheck.checkSetMsg = string.Format(resManager.GetString("GenericStarted"), secCheck.appName);
                                }
                                else
                                {
                                    // The fix sets the level to 2, or back to the saved
                                    // backupValue when restoring.
                                    strNewValue = "2";

                                    // Backup
                                    if (bBackup == true)
                                        strNewValue = secCheck.backupValue;

                                    // The old value is matched as <value>x</value>, using the
                                    // single character read above, and only that match in the
                                    // block is replaced.
                                    newFoName = allFoName.Replace("<value>" + strValue + "</value>", "<value>" + strNewValue + "</value>");
                                    foName = foName.Replace(allFoName, newFoName);

                                    if (WriteFile(strFile, foName) == true)
                                    {
                                        if (bBackup == true)
                                        {
                                            secCheck.checkSetStatus = secCheck.sRESTORED;
                                            secCheck.checkSetMsg = "";
                                        }
                                        else
                                        {
                                            secCheck.checkSetStatus = secCheck.sFIXED;
                                            secCheck.checkSetMsg = resManager.GetString("OpenOfficeMacroInfo");
                                        }
                                    }
                                    else
                                    {
                                        secCheck.checkSetStatus = secCheck.sERROR;
                                        secCheck.checkSetMsg = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.appName, "1");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With no MacroSecurityLevel property, both the Get and Set fields
                            // report the satisfied state, and nothing is written in either mode.
                            secCheck.checkGetStatus = secCheck.sINFO;
                            secCheck.checkGetMsg = resManager.GetString("OpenOfficeMacroInfo");
                            secCheck.checkSetStatus = secCheck.sFIXED;
                            secCheck.checkSetMsg = resManager.GetString("OpenOfficeMacroInfo");
                        }
                    }
                    else
                    {
                        // Neither file yields text, so the Get fields carry the not-found error
                        // with code "3".
                        secCheck.checkGetStatus = secCheck.sERROR;
                        secCheck.checkGetMsg = string.Format(resManager.GetString("GenericNotFound"), secCheck.checkName);
                        secCheck.checkGetResult = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "3");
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

            // Becomes true once any subkey yields a version. It never turns back to false.
            bool sFound = false;
            
            string atRegPath = "";

            // Versions
            RegistryKey key = OpenSubKey("SOFTWARE\\OpenOffice.org\\OpenOffice.org\\");
            // Without the OpenOffice.org key the app counts as not installed, and appVer stays
            // empty.
            if (key == null)
                return (false);

            // Enumerate
            foreach (string subKeyName in key.GetSubKeyNames())
            {
                // Each subkey is opened only to read its Path value, which is used directly as the
                // file to take a version from.
                RegistryKey prodKey = key.OpenSubKey(subKeyName);

                if (prodKey != null)
                {
                    atRegPath = System.Convert.ToString(prodKey.GetValue("Path"));

                    string strVer = GetVersionFromPath(atRegPath, 0);
                    // The subkey is closed before the empty-version test, so the subkeys that get
                    // skipped are closed too.
                    prodKey.Close();
                    // A subkey without a readable version, such as one left by an older install,
                    // is skipped.
                    if (strVer == "")
                        continue;

                    // Each later subkey with a version overwrites the earlier one. The version
                    // that is kept therefore belongs to the last such subkey in enumeration order.
                    this.appVer = strVer;
                    sFound = true;
                }
            }
            // The parent key is closed only after every subkey has been visited.
            key.Close();

            return sFound;
        }        
    }// OpenOfficeApp
}
