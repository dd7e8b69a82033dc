/*
 * Checks and adjusts a Java runtime for one user: the installed versions, the automatic update
 * policy and three warning properties in the user's deployment.properties file. The constructor
 * loads the installed version list into arVer and registers six checks, numbered 1 to 6.
 * StartSecurityCheck is then called per check. bCheck picks between reporting into the checkGet
 * fields and changing the system into the checkSet fields. bBackup saves the seen state in
 * backupValue during a check, and writes that state back during a set. Registry values come
 * through GetRegistryInfo; the file properties are edited as plain text.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.Win32;

namespace GardeVik
{
    public class JavaApp : AppClass
    {
        /// <summary>
        /// Names of runtime subkeys longer than three characters, rebuilt from scratch by every
        /// GetAppVersion call; both the version report and the update notice read it.
        /// </summary>
        private ArrayList arVer;

        public JavaApp(GardeVikUserEnv ahUsrEnv)
        {
            appID = (Int32) AppClass.appType.Java;
            appName = "Java";
            appInfo = GardeVikService.resManager.GetString("JavaInformation"); //"Runtime Environment and Plugin";
            appDetected = false;
            usrEnv = ahUsrEnv;

            // This result gates every later call: with no runtime version listed,
            // StartSecurityCheck answers all six checks with an error and returns early.
            appDetected = GetAppVersion();
            
            // Verificar versão atual (CheckID=1).
            SecurityCheck t1 = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            t1.checkID = 1;
            t1.checkName = GardeVikService.resManager.GetString("GenericCheckVersion"); //"Version";
            // Only the version check sets updateManual; checks 2 to 6 keep the SecurityCheck
            // constructor's default.
            t1.updateManual = true;
            securityChecks.Add(t1);

            // Verificar configuração de atualização automática (CheckID=2).
            SecurityCheck t2 = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            t2.checkID = 2;
            t2.checkName = GardeVikService.resManager.GetString("JavaCheckUpdate"); //"Update Available";
            securityChecks.Add(t2);
                    
            // Verificar se a atualização de verificação está ativa (CheckID=3).
            SecurityCheck t3 = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            t3.checkID = 3;
            t3.checkName = GardeVikService.resManager.GetString("GenericCheckUpdateFrequency"); //"Update Check Frequency";
            securityChecks.Add(t3);

            // Verificar se o aviso de certificados expirados está activo (CheckID=4).
            SecurityCheck t4 = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            t4.checkID = 4;
            t4.checkName = GardeVikService.resManager.GetString("GenericCheckSecuritySettings") + " [" + GardeVikService.resManager.GetString("JavaProperty1") + "]";
            securityChecks.Add(t4);

            // Verificar se o aviso de Informação a enviar a outro Website deixar de aparecer (CheckID=5).
            SecurityCheck t5 = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            t5.checkID = 5;
            t5.checkName = GardeVikService.resManager.GetString("GenericCheckSecuritySettings") + " [" + GardeVikService.resManager.GetString("JavaProperty2") + "]";
            securityChecks.Add(t5);

            // Verificar se o aviso de Informação ao mostrar janelas em execução no modo de sandbox (CheckID=6).
            SecurityCheck t6 = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
            t6.checkID = 6;
            t6.checkName = GardeVikService.resManager.GetString("GenericCheckSecuritySettings") + " [" + GardeVikService.resManager.GetString("JavaProperty3") + "]";
            securityChecks.Add(t6);
                    
            // Equals 6 here, since every check above is added without a condition.
            iSecChecks = securityChecks.Count;

        }

        /// <summary>
        /// Dispatches on checkID after stamping the time. A check run only reads state and writes
        /// checkGetStatus, checkGetMsg and checkGetResult. A set run changes the machine or file
        /// and writes checkSetStatus and checkSetMsg. With bBackup, a set run writes the saved
        /// state instead of the recommended one and ends in sRESTORED unless a write failed. An
        /// unknown checkID returns the item with only the timestamp changed.
        /// </summary>
        public override SecurityCheck StartSecurityCheck(SecurityCheck secCheck, bool bCheck, bool bBackup)
        {
            // Update timestamp
            secCheck.Timestamp();

            string strData = "";
            string strDeploymentFile = "";
            string strPropName = "";

            // Verificar se a aplicação está instalada ou não.
            if (!appDetected)
            {
                // This guard also covers checks 4 to 6, which read a file rather than the runtime
                // key, so an undetected runtime hides their results too; every error path in this
                // class passes "1" as the error text's second argument.
                if (bCheck)
                {
                    secCheck.checkGetStatus = secCheck.sERROR;
                    secCheck.checkGetMsg = string.Format(GardeVikService.resManager.GetString("GenericNotFound"), secCheck.checkName);
                    secCheck.checkGetResult = string.Format(GardeVikService.resManager.GetString("GenericErrorMsg"), secCheck.checkName, "1");
                }
                else
                {
                    secCheck.checkSetStatus = secCheck.sERROR;
                    secCheck.checkSetMsg = string.Format(GardeVikService.resManager.GetString("GenericNotFound"), secCheck.checkName);
                    secCheck.checkSetResult = string.Format(GardeVikService.resManager.GetString("GenericErrorMsg"), secCheck.checkName, "1");
                }
                return (secCheck);
            }

            switch (secCheck.checkID)
            {
                case 1:
                    // GetAppVersion is called again so that a version installed or removed since
                    // construction is seen; arVer is replaced even when nothing is found.
                    if (bCheck)
                    { 
                        // Verificar se a aplicação está instalada na versão correcta.
                        GetAppVersion();
                        CheckAppVersion(secCheck);
                    }
                    else
                    {
                        // Actualizar a aplicação.
                        secCheck.checkSetStatus = secCheck.sNOTFIXED;
                        secCheck.checkSetMsg = string.Format(GardeVikService.resManager.GetString("GenericNoAutomaticUpdate"), secCheck.appName); //"No automatic update available for [{0}].";
                        // arVer comes from the latest GetAppVersion call, in the constructor or an
                        // earlier check run, since this branch does not read the registry again.
                        if (arVer.Count > 1)
                        {
                            secCheck.checkSetMsg += " - " + string.Format(GardeVikService.resManager.GetString("GenericVersionFixMulti"), secCheck.appName);
                        }
                    }
                    break;

                case 2:
                    // Verificar se a aplicação tem as actualizações automáticas activas.
                    if (bCheck)
                    { 
                        // Read from the user's own hive under HKEY_USERS\<SID>, not from the
                        // machine key that check 3 uses. A binary value arrives as hex digits, any
                        // other kind as its text form, and a missing value as an empty string.
                        string appData = GetRegistryInfo(secCheck, false, "EnableAutoUpdateCheck");

                        // The string handed to BackupRegType is the raw read above; the restore
                        // path below passes backupValue to HexString2Bytes, so it expects hex
                        // digits.
                        if (bBackup) secCheck.backupValue = secCheck.BackupRegType(appData); // "SZ" Faz backup ao SZ/DWORD

                        if (appData == "") // Enabled
                        {
                            // An empty result counts as enabled, whether the value is absent, the
                            // Policy key is missing or the read failed; when the key is missing,
                            // this branch replaces the error status GetRegistryInfo had set.
                            secCheck.checkGetStatus = secCheck.sINFO;
                            secCheck.checkGetMsg = string.Format(GardeVikService.resManager.GetString("GenericEnabled"), secCheck.checkName);
                        }
                        else // Disabled
                        {
                            secCheck.checkGetStatus = secCheck.sWARN;
                            secCheck.checkGetMsg = string.Format(GardeVikService.resManager.GetString("GenericDisabled"), secCheck.checkName);
                        }
                    }
                    else
                    {
                        RegistryKey hkcuClassUser, regKey;

                        // Opened writable because both restore and repair change values.
                        // CreateSubKey opens the Policy key when it exists or creates it, so no
                        // separate existence test is needed before deleting or setting.
                        hkcuClassUser = Registry.Users.OpenSubKey(usrEnv.strSID, true);
                        regKey = hkcuClassUser.CreateSubKey(@"SOFTWARE\JavaSoft\Java Update\Policy\");

                        if (bBackup)
                        {
                            // The saved text becomes binary data two hex digits per byte, e.g. a
                            // backup of "0100" is written as the bytes 01 00.
                            regKey.SetValue("EnableAutoUpdateCheck", HexString2Bytes(secCheck.backupValue));
                            secCheck.checkSetStatus = secCheck.sRESTORED;
                            secCheck.checkSetMsg = "";
                        }
                        else
                        {
                            // Fazer o que for necessário para activar as actualizações automáticas.
                            try { regKey.DeleteValue("EnableAutoUpdateCheck"); }
                            catch (ArgumentException) {} // Ignora se não existir.

                            secCheck.checkSetStatus = secCheck.sFIXED;
                            secCheck.checkSetMsg = string.Format(GardeVikService.resManager.GetString("GenericEnabled"), secCheck.checkName);
                        }                        
                    }
                    
                    break;

                case 3:
                    // Verificar se a frequência de actualização está activada.
                    if (bCheck)
                    {
                        // Frequency comes from the machine Policy key; a DWORD holding 127 is
                        // returned as the text "127", which is the form the test below compares.
                        string appData2 = GetRegistryInfo(secCheck, true, "Frequency");

                        if (bBackup) secCheck.backupValue = secCheck.BackupRegType(appData2); // "SZ" Faz backup ao SZ/DWORD
                        
                        // Only exactly 127 is accepted as the good frequency. Any other stored
                        // number, or none, reports a warning, and repair writes 127 back.
                        if (appData2 == "127") // Frequency Enabled
                        {
                            secCheck.checkGetStatus = secCheck.sINFO;
                            secCheck.checkGetMsg = string.Format(GardeVikService.resManager.GetString("GenericUpdateFrequencyOk"), secCheck.appName);
                        }
                        else // Frequency Disabled
                        {
                            secCheck.checkGetStatus = secCheck.sWARN;
                            secCheck.checkGetMsg = string.Format(GardeVikService.resManager.GetString("GenericUpdateFrequencyNotOk"), secCheck.appName);
                        }
                    }
                    else
                    {   // Definir os valores necessários para a frequência de actualização em HKEY_LOCAL_MACHINE.

                        // Written on repair unless a restore replaces it with the saved number.
                        int freq = 127;
                        bool jschedONashell = false;
                        string jschedCmd = "";

                        // Matar o jusched.
                        Process[] processes = Process.GetProcessesByName("jusched");
                        // Every running jusched process is killed and awaited before the registry
                        // write. jschedONashell records that at least one was running, so only a
                        // scheduler that was already running gets started again.
                        foreach (Process p in processes)
                        {
                            p.Kill();
                            p.WaitForExit();
                            jschedONashell = true;
                        }
                        
                        // Arranque em Local Machine
                        RegistryKey regKeyLM = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run\");
                        // The start command is read from the SunJavaUpdateSched entry of the
                        // machine Run key; an absent key or value leaves jschedCmd empty, which
                        // later skips the restart.
                        if (regKeyLM != null)
                            jschedCmd = Convert.ToString(regKeyLM.GetValue("SunJavaUpdateSched", ""));

                        if (bBackup)
                        {
                            // A restore writes back the number saved during the check instead of
                            // 127.
                            freq = Convert.ToInt32(secCheck.backupValue);
                        }

                        // Frequência em Local Machine
                        RegistryKey objRegKey = OpenSubKey(@"SOFTWARE\JavaSoft\Java Update\Policy\") ?? Registry.LocalMachine.CreateSubKey(@"SOFTWARE\JavaSoft\Java Update\Policy\");
                        // When OpenSubKey yields null, the Policy key is created under
                        // HKEY_LOCAL_MACHINE, so there is a key to write to. An int passed to
                        // SetValue is stored as REG_DWORD.
                        objRegKey.SetValue("Frequency", freq);

                        if (bBackup)
                        {
                            secCheck.checkSetStatus = secCheck.sRESTORED;
                            secCheck.checkSetMsg = "";
                        }
                        else
                        {
                            secCheck.checkSetStatus = secCheck.sFIXED;
                            secCheck.checkSetMsg = string.Format(GardeVikService.resManager.GetString("GenericUpdateFrequencyOk"), secCheck.appName);
                        }
                        
                        // Reiniciar o jusched.
                        if (jschedCmd != "")
                        {
                            // A restart needs both a recorded start command and a scheduler that
                            // was running earlier, and it comes after the new Frequency is stored.
                            // With the Run entry present but no jusched process found, nothing is
                            // started.
                            if (jschedONashell)
                            {
                                ProcessStartInfo jschedStart = new ProcessStartInfo(jschedCmd);
                                Process.Start(jschedStart);
                            }
                        }
                    }
                    break;

                // Checks 4 to 6 share one pattern: read deployment.properties, find the key's
                // line, and judge the value by the first character after the equals sign.
                case 4:
                    // Public static boolean askGrantDialogNotShownInCAMode = false; [JavaArg1 [Configurar Alertas de Segurança Java]]
                    // Mostrar aviso para Certificado expirado activado.
                    strDeploymentFile = usrEnv.strAppData + @"\Sun\Java\Deployment\deployment.properties";
                    // The AppData copy is tried first, and an empty read switches to the LocalLow
                    // copy under the profile. strDeploymentFile keeps the last path read, so any
                    // write goes back to that same file.
                    strPropName = GardeVikService.resManager.GetString("JavaProperty1");
                    // The file is read anew on every call, check or set, so edits made between
                    // runs are seen.
                    strData = ReadFile(strDeploymentFile);

                    if (strData == "")
                    {
                        // Check em LocalLow em Win7.
                        strDeploymentFile = usrEnv.strUserProfile + @"\AppData\LocalLow\Sun\Java\Deployment\deployment.properties";
                        strData = ReadFile(strDeploymentFile);
                    }

                    if (bCheck)
                    {
                        if (strData == "") {
                            secCheck.checkGetStatus = secCheck.sERROR;
                            secCheck.checkGetMsg = string.Format(GardeVikService.resManager.GetString("GenericNotFound"), secCheck.checkName);
                            secCheck.checkGetResult = string.Format(GardeVikService.resManager.GetString("GenericErrorMsg"), secCheck.checkName, "1");
                        } else 
                        { 
                            // The key text is 43 characters long, so index 43 of the substring is
                            // the value's first character:
                            // "deployment.security.askgrantdialog.notinca=false" has 'f' there.
                            // Only a value starting with 'f' counts as the desired disabled state.
                            int i = strData.IndexOf("deployment.security.askgrantdialog.notinca=");
                            if (i > -1)
                            {
                                string strTemporaria = strData.Substring(i);
                                if (strTemporaria[43] == 'f') // false
                                {
                                    secCheck.checkGetStatus = secCheck.sINFO;
                                    secCheck.checkGetMsg = string.Format(GardeVikService.resManager.GetString("JavaPropertyDisabled"), strPropName);
                                    if (bBackup) secCheck.backupValue = secCheck.BackupRegType("False"); // "SZ" Faz backup ao SZ/DWORD
                                } 
                                else 
                                {
                                    secCheck.checkGetStatus = secCheck.sWARN;
                                    secCheck.checkGetMsg = string.Format(GardeVikService.resManager.GetString("JavaPropertyEnabled"), strPropName);
                                    if (bBackup) secCheck.backupValue = secCheck.BackupRegType("True"); // "SZ" Faz backup ao SZ/DWORD
                                }
                            }
                            else
                            {
                                // A missing key is reported like any non-false value and backed up
                                // as "True"; a later restore of that state removes the line again.
                                secCheck.checkGetStatus = secCheck.sWARN;
                                secCheck.checkGetMsg = string.Format(GardeVikService.resManager.GetString("JavaPropertyEnabled"), strPropName);
                                if (bBackup) secCheck.backupValue = secCheck.BackupRegType("True"); // "SZ" Faz backup ao SZ/DWORD
                            }
                        }
                    }
                    else 
                    {
                        // An empty read stops the set path before any write, with the same error
                        // as the check path.
                        if (strData == "") {
                            secCheck.checkSetStatus = secCheck.sERROR;
                            secCheck.checkSetMsg = string.Format(GardeVikService.resManager.GetString("GenericNotFound"), secCheck.checkName);
                            secCheck.checkSetResult = string.Format(GardeVikService.resManager.GetString("GenericErrorMsg"), secCheck.checkName, "1");
                        } else 
                        { 
                            // When restoring, the saved value is read as a boolean; a plain repair
                            // leaves booBackup false, which sends it to the write-false logic
                            // below.
                            Boolean booBackup = false;
                            if (bBackup) booBackup = Convert.ToBoolean(secCheck.backupValue);
                        
                            int i = strData.IndexOf("deployment.security.askgrantdialog.notinca=");
                            int x = 0;
                            string strTemporaria = "";
                            if (i > -1) {
                                strTemporaria = strData.Substring(i);
                                x = strTemporaria.IndexOf("\n");
                                // Cuts the property down to its own line, including the trailing
                                // "\n" (a last line without one stays whole), so that Replace swaps
                                // or removes the whole line and leaves no leftover line break.
                                if (x > -1) strTemporaria = strTemporaria.Substring(0,x+1);
                                // Restoring an enabled or absent state deletes the whole property
                                // line from the text. The break then leaves the switch and skips
                                // the status adjustment at the end of this case.
                                if (booBackup) { // Restore
                                    strData = strData.Replace(strTemporaria, "");
                                    if (WriteFile(strDeploymentFile, strData)) {
                                        secCheck.checkSetStatus = secCheck.sRESTORED;
                                        secCheck.checkSetMsg = "";
                                    } 
                                    else 
                                    {
                                        secCheck.checkSetStatus = secCheck.sNOTFIXED;
                                        secCheck.checkSetMsg = string.Format(GardeVikService.resManager.GetString("JavaPropertyEnabled"), strPropName);
                                    }
                                    break;
                                }
                                // A value already starting with 'f' needs no write and is marked
                                // sFIXED; otherwise the line is swapped for the false form.
                                // String.Replace swaps every occurrence of that exact line text,
                                // not only the one found.
                                if (strTemporaria[43] != 'f') {
                                    strData = strData.Replace(strTemporaria, "deployment.security.askgrantdialog.notinca=false\r\n");
                                    if (WriteFile(strDeploymentFile, strData)) {
                                        secCheck.checkSetStatus = secCheck.sFIXED;
                                        secCheck.checkSetMsg = string.Format(GardeVikService.resManager.GetString("JavaPropertyDisabled"), strPropName);
                                    } else {
                                        secCheck.checkSetStatus = secCheck.sNOTFIXED;
                                        secCheck.checkSetMsg = string.Format(GardeVikService.resManager.GetString("JavaPropertyEnabled"), strPropName);
                                    }
                                } else {
                                    secCheck.checkSetStatus = secCheck.sFIXED;
                                    secCheck.checkSetMsg = string.Format(GardeVikService.resManager.GetString("JavaPropertyDisabled"), strPropName);
                                }
                            }
                            else
                            {
                                // The key is missing, so the line is appended at the end. CRLF matches the line ending used by the replacement
                                // above.
                                strData += "deployment.security.askgrantdialog.notinca=false\r\n";
                                if (WriteFile(strDeploymentFile,strData)) {
                                    secCheck.checkSetStatus = secCheck.sFIXED;
                                    secCheck.checkSetMsg = string.Format(GardeVikService.resManager.GetString("JavaPropertyDisabled"), strPropName);
                                } else {
                                    secCheck.checkSetStatus = secCheck.sNOTFIXED;
                                    secCheck.checkSetMsg = string.Format(GardeVikService.resManager.GetString("JavaPropertyEnabled"), strPropName);
                                }
                            }
                            
                            // Restoring a false state runs the same code as a repair. So a
                            // successful outcome is relabelled sRESTORED with an empty message,
                            // while a failed write keeps sNOTFIXED.
                            if (bBackup && secCheck.checkSetStatus != secCheck.sNOTFIXED) {
                                secCheck.checkSetStatus = secCheck.sRESTORED;
                                secCheck.checkSetMsg = "";
                            }
                        }
                    }
                    break;

                case 5:
                    // Public static boolean showWarningIfNotActiveHostname = false; // aviso de que pode não ser activo [JavaArg2 [Configurar Alertas de Segurança Java]]
                    // Mostrar aviso de hostname incorrecto (Informação a enviar a outro Website) activado.
                    strDeploymentFile = usrEnv.strAppData + @"\Sun\Java\Deployment\deployment.properties";
                    strPropName = GardeVikService.resManager.GetString("JavaProperty2");
                    strData = ReadFile(strDeploymentFile);

                    if (strData == "")
                    {
                        // Check em LocalLow em Win7.
                        strDeploymentFile = usrEnv.strUserProfile + @"\AppData\LocalLow\Sun\Java\Deployment\deployment.properties";
                        strData = ReadFile(strDeploymentFile);
                    }

                    if (bCheck)
                    {
                        if (strData == "")
                        {
                            secCheck.checkGetStatus = secCheck.sERROR;
                            secCheck.checkGetMsg = string.Format(GardeVikService.resManager.GetString("GenericNotFound"), secCheck.checkName);
                            secCheck.checkGetResult = string.Format(GardeVikService.resManager.GetString("GenericErrorMsg"), secCheck.checkName, "1");
                        }
                        else
                        {
                            // The key text is 46 characters, so index 46 is the value's first
                            // character. The desired state is the reverse of check 4: a value not
                            // starting with 'f', or a missing key, reports INFO, and only 'f'
                            // warns.
                            int i = strData.IndexOf("deployment.security.jsse.hostmismatch.warning=");
                            if (i > -1)
                            {
                                string strTemporaria = strData.Substring(i);
                                if (strTemporaria[46] != 'f') // false
                                {
                                    secCheck.checkGetStatus = secCheck.sINFO;
                                    secCheck.checkGetMsg = string.Format(GardeVikService.resManager.GetString("JavaPropertyEnabled"), strPropName);
                                    if (bBackup) secCheck.backupValue = secCheck.BackupRegType("True"); // "SZ" Faz backup ao SZ/DWORD
                                } 
                                else 
                                {
                                    secCheck.checkGetStatus = secCheck.sWARN;
                                    secCheck.checkGetMsg = string.Format(GardeVikService.resManager.GetString("JavaPropertyDisabled"), strPropName);
                                    if (bBackup) secCheck.backupValue = secCheck.BackupRegType("False"); // "SZ" Faz backup ao SZ/DWORD
                                }
                            }
                            else
                            {
                                secCheck.checkGetStatus = secCheck.sINFO;
                                secCheck.checkGetMsg = string.Format(GardeVikService.resManager.GetString("JavaPropertyEnabled"), strPropName);
                                if (bBackup) secCheck.backupValue = secCheck.BackupRegType("True"); // "SZ" Faz backup ao SZ/DWORD
                            }
                        }
                    }
                    else
                    {
                        if (strData == "")
                        {
                            secCheck.checkSetStatus = secCheck.sERROR;
                            secCheck.checkSetMsg = string.Format(GardeVikService.resManager.GetString("GenericNotFound"), secCheck.checkName);
                            secCheck.checkSetResult = string.Format(GardeVikService.resManager.GetString("GenericErrorMsg"), secCheck.checkName, "1");
                        }
                        else
                        {
                            // Starts true so a plain repair takes the enable path; only restoring
                            // a saved False state makes it false.
                            Boolean booBackup = true;
                            if (bBackup) booBackup = Convert.ToBoolean(secCheck.backupValue);
                        
                            int i = strData.IndexOf("deployment.security.jsse.hostmismatch.warning=");
                            int x = 0;
                            string strTemporaria = "";
                            if (i > -1)
                            {
                                strTemporaria = strData.Substring(i);
                                x = strTemporaria.IndexOf("\n");
                                if (x > -1) strTemporaria = strTemporaria.Substring(0,x+1);
                                // Restoring a False state rewrites the found line in the false
                                // form and leaves the switch with break, so the append step
                                // further down never runs for a key that was found.
                                if (!booBackup) { // Restore
                                    strData = strData.Replace(strTemporaria, "deployment.security.jsse.hostmismatch.warning=false\r\n"); 
                                    if (WriteFile(strDeploymentFile, strData)) {
                                        secCheck.checkSetStatus = secCheck.sRESTORED;
                                        secCheck.checkSetMsg = "";
                                    } 
                                    else 
                                    {
                                        secCheck.checkSetStatus = secCheck.sNOTFIXED;
                                        secCheck.checkSetMsg = string.Format(GardeVikService.resManager.GetString("JavaPropertyDisabled"), strPropName);
                                    }
                                    break;
                                }
                                // Repair writes only when the value starts with 'f', turning it
                                // into true; any other value is left as it is and marked sFIXED.
                                if (strTemporaria[46] == 'f') {
                                    strData = strData.Replace(strTemporaria, "deployment.security.jsse.hostmismatch.warning=true\r\n");
                                    if (WriteFile(strDeploymentFile, strData)) {
                                        secCheck.checkSetStatus = secCheck.sFIXED;
                                        secCheck.checkSetMsg = string.Format(GardeVikService.resManager.GetString("JavaPropertyEnabled"), strPropName);
                                    } else {
                                        secCheck.checkSetStatus = secCheck.sNOTFIXED;
                                        secCheck.checkSetMsg = string.Format(GardeVikService.resManager.GetString("JavaPropertyDisabled"), strPropName);
                                    }
                                } else {
                                    secCheck.checkSetStatus = secCheck.sFIXED;
                                    secCheck.checkSetMsg = string.Format(GardeVikService.resManager.GetString("JavaPropertyEnabled"), strPropName);
                                }
                            }
                            else
                            {
                                // A missing key already reads as enabled, so repair reports sFIXED
                                // without touching the file.
                                secCheck.checkSetStatus = secCheck.sFIXED;
                                secCheck.checkSetMsg = string.Format(GardeVikService.resManager.GetString("JavaPropertyEnabled"), strPropName);
                            }

                            // When the backup was False, the false line is appended after any
                            // earlier handling.
                            if (!booBackup) {
                                // Reached with booBackup false only when the key was absent,
                                // because the found-key restore path ends with break. A file
                                // lacking the key then gains
                                // "deployment.security.jsse.hostmismatch.warning=false" and CRLF
                                // at its end.
                                strData += "deployment.security.jsse.hostmismatch.warning=false\r\n";
                                if (WriteFile(strDeploymentFile,strData)) {
                                    secCheck.checkSetStatus = secCheck.sRESTORED;
                                    secCheck.checkSetMsg = "";
                                } else {
                                    secCheck.checkSetStatus = secCheck.sNOTFIXED;
                                    secCheck.checkSetMsg = string.Format(GardeVikService.resManager.GetString("JavaPropertyDisabled"), strPropName);
                                }
                            }

                            // A successful restore that went through the enable logic is
                            // relabelled sRESTORED, and the message is cleared.
                            if (bBackup && secCheck.checkSetStatus != secCheck.sNOTFIXED) {
                                secCheck.checkSetStatus = secCheck.sRESTORED;
                                secCheck.checkSetMsg = "";
                            }
                        }
                    }   
                    break;

                case 6:
                    // Public static boolean showWindowIfStartedInSandbox = false; // (profiles HIGH MEDIUM (mensagem se reconhecida pelo sistema como sendo insegura) LOW "nenhuma")
                    // Mostrar aviso para janelas em sandbox activado.
                    strDeploymentFile = usrEnv.strAppData + @"\Sun\Java\Deployment\deployment.properties";
                    strPropName = GardeVikService.resManager.GetString("JavaProperty3");
                    strData = ReadFile(strDeploymentFile);

                    if (strData == "")
                    {
                        // Check em LocalLow em Win7.
                        strDeploymentFile = usrEnv.strUserProfile + @"\AppData\LocalLow\Sun\Java\Deployment\deployment.properties";
                        strData = ReadFile(strDeploymentFile);
                    }

                    if (bCheck)
                    {
                        if (strData == "")
                        {
                            secCheck.checkGetStatus = secCheck.sERROR;
                            secCheck.checkGetMsg = string.Format(GardeVikService.resManager.GetString("GenericNotFound"), secCheck.checkName);
                            secCheck.checkGetResult = string.Format(GardeVikService.resManager.GetString("GenericErrorMsg"), secCheck.checkName, "1");
                        }
                        else
                        {
                            // The key text is 45 characters, so index 45 is the value's first
                            // character. As in check 5, only a value starting with 'f' warns, and
                            // a missing key reads as enabled.
                            int i = strData.IndexOf("deployment.security.sandbox.awtwarningwindow=");
                            if (i > -1)
                            {
                                string strTemporaria = strData.Substring(i);
                                if (strTemporaria[45] != 'f') // false
                                {
                                    secCheck.checkGetStatus = secCheck.sINFO;
                                    secCheck.checkGetMsg = string.Format(GardeVikService.resManager.GetString("JavaPropertyEnabled"), strPropName);
                                    if (bBackup) secCheck.backupValue = secCheck.BackupRegType("True"); // "SZ" Faz backup ao SZ/DWORD
                                } 
                                else 
                                {
                                    secCheck.checkGetStatus = secCheck.sWARN;
                                    secCheck.checkGetMsg = string.Format(GardeVikService.resManager.GetString("JavaPropertyDisabled"), strPropName);
                                    if (bBackup) secCheck.backupValue = secCheck.BackupRegType("False"); // "SZ" Faz backup ao SZ/DWORD
                                }
                            }
                            else
                            {
                                secCheck.checkGetStatus = secCheck.sINFO;
                                secCheck.checkGetMsg = string.Format(GardeVikService.resManager.GetString("JavaPropertyEnabled"), strPropName);
                                if (bBackup) secCheck.backupValue = secCheck.BackupRegType("True"); // "SZ" Faz backup ao SZ/DWORD
                            }
                        }
                    }
                    else
                    {
                        if (strData == "")
                        {
                            secCheck.checkSetStatus = secCheck.sERROR;
                            secCheck.checkSetMsg = string.Format(GardeVikService.resManager.GetString("GenericNotFound"), secCheck.checkName);
                            secCheck.checkSetResult = string.Format(GardeVikService.resManager.GetString("GenericErrorMsg"), secCheck.checkName, "1");
                        }
                        else
                        {
                            // Routed as in check 5: true for a repair or for restoring an enabled
                            // state, false only when restoring a saved False state.
                            Boolean booBackup = true;
                            if (bBackup) booBackup = Convert.ToBoolean(secCheck.backupValue);
                        
                            int i = strData.IndexOf("deployment.security.sandbox.awtwarningwindow=");
                            int x = 0;
                            string strTemporaria = "";
                            if (i > -1)
                            {
                                strTemporaria = strData.Substring(i);
                                x = strTemporaria.IndexOf("\n");
                                if (x > -1) strTemporaria = strTemporaria.Substring(0,x+1);
                                // The found line becomes the false form, and break leaves the
                                // switch, so the append step below is skipped.
                                if (!booBackup) { // Restore
                                    strData = strData.Replace(strTemporaria, "deployment.security.sandbox.awtwarningwindow=false\r\n"); 
                                    if (WriteFile(strDeploymentFile, strData)) {
                                        secCheck.checkSetStatus = secCheck.sRESTORED;
                                        secCheck.checkSetMsg = "";
                                    } 
                                    else 
                                    {
                                        secCheck.checkSetStatus = secCheck.sNOTFIXED;
                                        secCheck.checkSetMsg = string.Format(GardeVikService.resManager.GetString("JavaPropertyDisabled"), strPropName);
                                    }
                                    break;
                                }
                                // Only a false value is rewritten, here to true; anything else is
                                // marked sFIXED with no write.
                                if (strTemporaria[45] == 'f') {
                                    strData = strData.Replace(strTemporaria, "deployment.security.sandbox.awtwarningwindow=true\r\n");
                                    if (WriteFile(strDeploymentFile, strData)) {
                                        secCheck.checkSetStatus = secCheck.sFIXED;
                                        secCheck.checkSetMsg = string.Format(GardeVikService.resManager.GetString("JavaPropertyEnabled"), strPropName);
                                    } else {
                                        secCheck.checkSetStatus = secCheck.sNOTFIXED;
                                        secCheck.checkSetMsg = string.Format(GardeVikService.resManager.GetString("JavaPropertyDisabled"), strPropName);
                                    }
                                } else {
                                    secCheck.checkSetStatus = secCheck.sFIXED;
                                    secCheck.checkSetMsg = string.Format(GardeVikService.resManager.GetString("JavaPropertyEnabled"), strPropName);
                                }
                            }
                            else
                            {
                                secCheck.checkSetStatus = secCheck.sFIXED;
                                secCheck.checkSetMsg = string.Format(GardeVikService.resManager.GetString("JavaPropertyEnabled"), strPropName);
                            }

                            // When the backup was False and the key was not found above, the
                            // false line is appended.
                            if (!booBackup) {
                                strData += "deployment.security.sandbox.awtwarningwindow=false\r\n";
                                if (WriteFile(strDeploymentFile,strData)) {
                                    secCheck.checkSetStatus = secCheck.sRESTORED;
                                    secCheck.checkSetMsg = "";
                                } else {
                                    secCheck.checkSetStatus = secCheck.sNOTFIXED;
                                    secCheck.checkSetMsg = string.Format(GardeVikService.resManager.GetString("JavaPropertyDisabled"), strPropName);
                                }
                            }

                            // A successful restore of an enabled state ends as sRESTORED with an
                            // empty message; a failed write keeps sNOTFIXED.
                            if (bBackup && secCheck.checkSetStatus != secCheck.sNOTFIXED) {
                                secCheck.checkSetStatus = secCheck.sRESTORED;
                                secCheck.checkSetMsg = "";
                            }
                        }
                    }   
                    break;
            }

            return (secCheck);
            
        } // StarSecurytyCheck

        /// <summary>
        /// Gathers subkey names under the runtime key into a fresh arVer and returns whether any
        /// were kept. arVer is replaced before the key is opened, so a missing key leaves it empty
        /// rather than null and callers can still read its Count.
        /// </summary>
        private bool GetAppVersion()
        {
            bool bFound = false;
            RegistryKey regKey;

            arVer = new ArrayList();

            // HKEY_LOCAL_MACHINE
            regKey = OpenSubKey(@"SOFTWARE\JavaSoft\Java Runtime Environment\");
            if (regKey == null)
                return (false);

            foreach (string regKeyName in regKey.GetSubKeyNames())
            {
                 //Remove e.g. 1.7 to compare only long versions
                if (regKeyName.Length > 3)
                {
                    arVer.Add(Convert.ToString(regKeyName));
                    bFound = true;
                }
            }
            return (bFound);
        }

        /// <summary>
        /// Each version is written into checkGetResult in turn, so the last name listed is the one
        /// compared with the resource version, and s gathers all names with a space after each.
        /// Several versions force a warning after the comparison: {"1.6.0_31", "1.7.0_45"} compares
        /// "1.7.0_45", then warns and appends "[1.6.0_31 1.7.0_45 ]". Returns whether the compared
        /// version passed.
        /// </summary>
        private bool CheckAppVersion(SecurityCheck item) {
            bool bUpdated = false;
            string s = "";

            foreach (string v in arVer)
            {
                item.checkGetResult = v;
                s += v + " ";
            }

            string strCurrentyVersion = GardeVikService.resManager.GetString("_JavaVersion_");

            if (item.checkGetResult == strCurrentyVersion || CheckBestVer(item.checkGetResult, strCurrentyVersion))
            {
                item.checkGetStatus = item.sINFO;
                item.checkGetMsg = string.Format(GardeVikService.resManager.GetString("GenericUpToDate"), item.appName);
                bUpdated = true;
            }
            else
            {
                item.checkGetStatus = item.sWARN;
                item.checkGetMsg = string.Format(GardeVikService.resManager.GetString("GenericNotUpToDate"), item.appName, strCurrentyVersion);
                bUpdated = false;                    
            }
            if (arVer.Count > 1)
            {
                item.checkGetStatus = item.sWARN;
                item.checkGetMsg += " - " + string.Format(GardeVikService.resManager.GetString("GenericVersionMulti"), item.appName) + " [" + s + "]";
            }

            return (bUpdated);
        }

        /// <summary>
        /// Reads one value from the Java Update Policy key: from the machine key when HKLM is true,
        /// otherwise from the user's hive under HKEY_USERS\&lt;SID&gt;. A missing key marks item
        /// with an error and returns an empty string. The null-conditional sends a missing SID hive
        /// down that same path.
        /// </summary>
        private string GetRegistryInfo(SecurityCheck item, bool HKLM, string sKey) {
            string strData = "";
            RegistryKey regKey;

            if (HKLM)
            {
                // HKEY_LOCAL_MACHINE
                regKey = OpenSubKey(@"SOFTWARE\JavaSoft\Java Update\Policy\");
            }
            else
            {
                // HKEY_CURRENT_USER
                RegistryKey hkcuClassUser;

                hkcuClassUser = Registry.Users.OpenSubKey(usrEnv.strSID);
                regKey = hkcuClassUser?.OpenSubKey(@"SOFTWARE\JavaSoft\Java Update\Policy\");
            }

            if (regKey == null) {
                item.checkGetStatus = item.sERROR;
                item.checkGetMsg = string.Format(GardeVikService.resManager.GetString("GenericNotFound"), item.checkName);
                item.checkGetResult = string.Format(GardeVikService.resManager.GetString("GenericErrorMsg"), item.checkName, "1");
                return ("");
            }

            try {       
                            
                // GetValueKind throws when the value does not exist, and the empty catch below
                // turns that into an empty result as well.
                RegistryValueKind regValKind = regKey.GetValueKind(sKey);

                switch (regValKind)
                {
                    case RegistryValueKind.Binary:
                        // Binary data becomes uppercase hex without separators, e.g. the bytes 01
                        // 0A give "010A", the form HexString2Bytes reads back.
                        strData = System.BitConverter.ToString((byte[]) regKey.GetValue(sKey)).Replace("-", "");
                        break;
                    default:
                        // Other kinds use their text form, so a DWORD of 127 becomes "127" and a
                        // string value is returned as it is.
                        strData = Convert.ToString(regKey.GetValue(sKey));
                        break;
                }
            } catch {}
            return(strData);
        }

        // Convert a hex string to a .NET Byte array.
        private byte[] HexString2Bytes(string hexString)
        {
            // An odd digit count cannot form whole bytes, so it returns null before any parsing;
            // an empty string gives an empty array.
            int discarded = hexString.Length;
            if (discarded % 2 == 1)
                return null;

            int hexStringLength = hexString.Length / 2;
            byte[] b = new byte[hexStringLength];
            try
            {
                // Each byte comes from the pair at offset i*2, so "0A1F" gives 0x0A then 0x1F. A
                // pair that is not hex ends the loop, and the catch returns the bytes parsed so
                // far with the rest left at zero.
                for (int i = 0; i != hexStringLength; i++)
                {
                    b[i] = (byte) int.Parse(hexString.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
                }
            }
            catch {}

            return (b);
        }
    }
}
