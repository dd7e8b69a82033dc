/*
 * Audits and adjusts Opera for one user. The constructor detects Opera by reading the version of
 * opera.exe under Program Files and registers three checks, which StartSecurityCheck dispatches by
 * checkID. Checks 2 and 3 work on operaprefs.ini in the user's AppData folder. Each finds a
 * "Name=" entry and reads the single character after the equals sign; in fix mode it rewrites that
 * entry with a new digit by string replacement and saves it with WriteFile. Fixing is refused
 * while any process named opera is running. With bBackup, a check run saves the current digit in
 * backupValue and a fix run writes it back instead of the secure value.
 */
using System;

using Microsoft.Win32;
using System.Diagnostics;

namespace GardeVik
{
    public class OperaApp : AppClass
    {
        /// <summary>
        /// Version text from opera.exe. When it is empty, Opera counts as not found and every check
        /// reports the not-detected error.
        /// </summary>
        private string appVer = "";


        /// <summary>
        /// usrEnv is set before GetAppVersion because the exe path comes from
        /// usrEnv.strProgramFiles. Checks copy appDetected when they are created, so detection
        /// comes first.
        /// </summary>
        public OperaApp(GardeVikUserEnv ahUsrEnv)
        {
            appID = 13;
            appName = "Opera";
            appInfo = resManager.GetString("OperaInformation");
            appDetected = false;

            usrEnv = ahUsrEnv;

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


            // Comprobar URL
            a = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            a.checkID = 3;
            a.checkName = resManager.GetString("OperaCheckFraud");
            securityChecks.Add(a);


            iSecChecks = securityChecks.Count;
        }

        /// <summary>
        /// Returns the same SecurityCheck, with the get fields filled in check mode (bCheck true)
        /// or the set fields in fix mode. The four local strings are shared by the cases below:
        /// file path, file contents, and the two entry names.
        /// </summary>
        public override SecurityCheck StartSecurityCheck(SecurityCheck secCheck, bool bCheck, bool bBackup)
        {
            secCheck.Timestamp();

            string filePathRead = "";
            string fileDataRead = "";
            string fileFraud = "";
            string fileUpdate = "";


            // When Opera is missing, an error with code "1" goes to the get or the set side,
            // depending on the mode.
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
                        string appBest = resManager.GetString("_OperaVersion_");

                        // Equal strings count as up to date without calling CheckBestVer;
                        // otherwise a true result from CheckBestVer is needed.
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
                        // No automatic version update exists, so the fix only reports NOTFIXED.
                        secCheck.checkSetStatus = secCheck.sNOTFIXED;
                        secCheck.checkSetMsg = string.Format(resManager.GetString("GenericNoAutomaticUpdate"), secCheck.appName);
                    }

                    break;

                case 2: // Actualizaciones
                    // The file is read whole on every call, in both modes. An empty result takes
                    // the not-found branch at the end of this case.
                    filePathRead = usrEnv.strAppData + "\\Opera\\Opera\\operaprefs.ini";
                    fileDataRead = ReadFile(filePathRead);
                    fileUpdate = "Level Of Update Automation=";   // Automáticamente
                    if (fileDataRead != "")
                    {
                        int iPos = 0;
                        int iPosBase = 0;
                        string strChange = "";
                        string strChange2 = "";

                        iPos = fileDataRead.IndexOf(fileUpdate);
                        // Only a match after position 0 is processed. A match at the very start of
                        // the file is handled like no match and takes the else branch below.
                        if (iPos > 0)
                        {
                            strChange = fileDataRead.Substring(iPos);
                            iPosBase = strChange.IndexOf("=");
                            // strChange is cut to the name, the equals sign and one more
                            // character. For "Level Of Update Automation=1" followed by a line
                            // break it becomes "Level Of Update Automation=1", and its last
                            // character is the setting. Only that one character is read.
                            strChange = strChange.Substring(0, iPosBase + 2);

                            if (bCheck)
                            {
                                strChange2 = Convert.ToString(strChange[strChange.Length - 1]);
                                if (bBackup)
                                {
                                    // The single character is backed up through BackupRegType
                                    // before it is judged.
                                    secCheck.backupValue = secCheck.BackupRegType(strChange2);
                                }

                                // Digits 0 and 1 warn, each with its own message; 2 is the desired
                                // setting; any other digit is an error. A character that is not a
                                // digit makes Convert.ToInt32 throw.
                                switch (Convert.ToInt32(strChange2))
                                {
                                    case 0:
                                        secCheck.checkGetStatus = secCheck.sWARN;
                                        secCheck.checkGetMsg = resManager.GetString("OperaUpdateMsg1");
                                        break;
                                    case 1:
                                        secCheck.checkGetStatus = secCheck.sWARN;
                                        secCheck.checkGetMsg = resManager.GetString("OperaUpdateMsg2");
                                        break;
                                    case 2:
                                        secCheck.checkGetStatus = secCheck.sINFO;
                                        secCheck.checkGetMsg = resManager.GetString("OperaUpdateMsg3");
                                        break;
                                    default:
                                        secCheck.checkGetStatus = secCheck.sERROR;
                                        secCheck.checkGetMsg = resManager.GetString("GenericUpdateMsg");
                                        break;
                                }
                            }
                            else
                            {
                                // If Opera is running, the write is skipped and the fix reports
                                // NOTFIXED, leaving the file unchanged.
                                Process[] p = Process.GetProcessesByName("opera");
                                if (p.Length != 0)
                                {
                                    secCheck.checkSetStatus = secCheck.sNOTFIXED;
                                    secCheck.checkSetMsg = string.Format(resManager.GetString("GenericStarted"), secCheck.appName);
                                }
                                else
                                {
                                    // Writes "2" normally, or the saved backupValue as it stands
                                    // when restoring.
                                    strChange2 = "2";
                                    if (bBackup)
                                    {
                                        strChange2 = secCheck.backupValue;
                                    }

                                    // Replace swaps every occurrence of the exact matched text, so
                                    // "...Automation=0" becomes "...Automation=2". The rest of the
                                    // file is kept as it was.
                                    fileDataRead = fileDataRead.Replace(strChange, fileUpdate + strChange2);
                                    if (WriteFile(filePathRead, fileDataRead))
                                    {
                                        if (bBackup)
                                        {
                                            secCheck.checkSetStatus = secCheck.sRESTORED;
                                            secCheck.checkSetMsg = "";
                                        }
                                        else
                                        {
                                            secCheck.checkSetStatus = secCheck.sFIXED;
                                            secCheck.checkSetMsg = resManager.GetString("OperaUpdateMsg3");
                                        }
                                    }
                                    else
                                    {
                                        secCheck.checkSetStatus = secCheck.sERROR;
                                        // A write failure in this case reports code "1", formatted
                                        // with the app name rather than the check name.
                                        secCheck.checkSetMsg = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.appName, "1");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A missing entry counts as already in the desired state. Both the get
                            // and the set fields are filled at once, so fix mode reports FIXED
                            // without writing anything.
                            secCheck.checkGetStatus = secCheck.sINFO;
                            secCheck.checkGetMsg = resManager.GetString("OperaUpdateMsg3");

                            // Reparación (cuando se descubra que el parámetro no existe)
                            secCheck.checkSetStatus = secCheck.sFIXED;
                            secCheck.checkSetMsg = resManager.GetString("OperaUpdateMsg3");
                        }
                    }
                    else
                    {
                        // An empty read fills both the get and the set fields with error code "2",
                        // whichever mode was called.
                        secCheck.checkGetStatus = secCheck.sERROR;
                        secCheck.checkGetMsg = string.Format(resManager.GetString("GenericNotFound"), secCheck.checkName);
                        secCheck.checkGetResult = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "2");
                        secCheck.checkSetStatus = secCheck.sERROR;
                        secCheck.checkSetMsg = string.Format(resManager.GetString("GenericNotFound"), secCheck.checkName);
                        secCheck.checkSetResult = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "2");
                    }
                    break;

                case 3: // Detección de fraude
                    filePathRead = usrEnv.strAppData + "\\Opera\\Opera\\operaprefs.ini";
                    fileDataRead = ReadFile(filePathRead);
                    // Same parsing as in case 2, on the "Enable Trust Rating=" entry; here 1 is
                    // the desired digit.
                    fileFraud = "Enable Trust Rating=";           // habilitado
                    if (fileDataRead != "")
                    {
                        int iPos = 0;
                        int iPosBase = 0;
                        string strChange = "";
                        string strChange2 = "";

                        iPos = fileDataRead.IndexOf(fileFraud);
                        if (iPos > 0)
                        {
                            strChange = fileDataRead.Substring(iPos);
                            iPosBase = strChange.IndexOf("=");
                            strChange = strChange.Substring(0, iPosBase + 2);

                            if (bCheck)
                            {
                                strChange2 = Convert.ToString(strChange[strChange.Length - 1]);
                                if (bBackup)
                                {
                                    secCheck.backupValue = secCheck.BackupRegType(strChange2);
                                }

                                // Any digit other than 1, including 0 and 2, reports WARN. A
                                // character that is not a digit throws in Convert.ToInt32.
                                if (Convert.ToInt32(strChange2) == 1)
                                {
                                    secCheck.checkGetStatus = secCheck.sINFO;
                                    secCheck.checkGetMsg = string.Format(resManager.GetString("GenericEnabled"), secCheck.checkName);
                                }
                                else
                                {
                                    secCheck.checkGetStatus = secCheck.sWARN;
                                    secCheck.checkGetMsg = string.Format(resManager.GetString("GenericDisabled"), secCheck.checkName);
                                }
                            }
                            else
                            {
                                // Fixing is again blocked while any process named opera exists.
                                Process[] p = Process.GetProcessesByName("opera");
                                if (p.Length != 0)
                                {
                                    secCheck.checkSetStatus = secCheck.sNOTFIXED;
                                    secCheck.checkSetMsg = string.Format(resManager.GetString("GenericStarted"), secCheck.appName);
                                }
                                else
                                {
                                    // The secure value written is "1". When restoring, backupValue
                                    // is written as it stands, whatever text it holds.
                                    strChange2 = "1";
                                    if (bBackup)
                                    {
                                        strChange2 = secCheck.backupValue;
                                    }

                                    // For example, "Enable Trust Rating=0" becomes "Enable Trust
                                    // Rating=1" everywhere that exact text occurs.
                                    fileDataRead = fileDataRead.Replace(strChange, fileFraud + strChange2);
                                    if (WriteFile(filePathRead, fileDataRead))
                                    {
                                        if (bBackup)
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
                                        // A write failure in this case reports code "2", unlike
                                        // the "1" used in case 2.
                                        secCheck.checkSetMsg = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.appName, "2");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A missing entry counts as enabled. In fix mode it is reported FIXED
                            // without any write.
                            secCheck.checkGetStatus = secCheck.sINFO;
                            secCheck.checkGetMsg = string.Format(resManager.GetString("GenericEnabled"), secCheck.checkName);

                            // Reparación (cuando se descubra que el parámetro no existe)
                            secCheck.checkSetStatus = secCheck.sFIXED;
                            secCheck.checkSetMsg = string.Format(resManager.GetString("GenericEnabled"), secCheck.checkName);
                        }
                    }
                    else
                    {
                        // An empty or unread file sets both sides to error code "2".
                        secCheck.checkGetStatus = secCheck.sERROR;
                        secCheck.checkGetMsg = string.Format(resManager.GetString("GenericNotFound"), secCheck.checkName);
                        secCheck.checkGetResult = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "2");
                        secCheck.checkSetStatus = secCheck.sERROR;
                        secCheck.checkSetMsg = string.Format(resManager.GetString("GenericNotFound"), secCheck.checkName);
                        secCheck.checkSetResult = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "2");
                    }
                    break;

            }


            return secCheck;
        }




        /// <summary>
        /// Reads the version of strProgramFiles + \Opera\opera.exe with GetVersionFromPath mode 1.
        /// The text is kept as returned, with no cut at a space. Opera counts as detected only when
        /// that text is non-empty.
        /// </summary>
        private bool GetAppVersion()
        {
            string sAppPath = usrEnv.strProgramFiles + "\\Opera\\opera.exe";
            string sVersion = GetVersionFromPath(sAppPath, 1);

            appVer = sVersion;

            // Devolver false si la versión está en blanco
            if (appVer == "") return false;

            return true;
        }





    }
}
