/*
 * Models security checks on installed applications and the backups they take. SecurityCheck holds
 * one check's state for one application; its DataMember fields are what DataContract serialization
 * writes out. It stores backups as timestamped .dat files in a per-application, per-check folder
 * and reads back the newest one. AppClass is the abstract base that owns a list of SecurityCheck
 * objects and provides registry, file and version helpers. It finds checks by ID and runs them
 * through the subclass's StartSecurityCheck: once with (true,false) for a check, twice for a fix,
 * and with the newest backup loaded into backupValue for a restore.
 */
using System;
using System.ServiceProcess;
using System.Text;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;
using System.IO;
using System.Security.Cryptography;

namespace GardeVik {
    //helper class
    [DataContract]
    public class SecurityCheck {
        [DataMember] public int appID;
        [DataMember] public string appName;
        [DataMember] public string appInfo;
        [DataMember] public bool appDetected;
        [DataMember] public int checkID;
        [DataMember] public string checkName;
        [DataMember] public string checkInfo;
        [DataMember] public bool checkGet;
        [DataMember] public string checkGetResult;
        [DataMember] public string checkGetMsg;
        [DataMember] public int checkGetStatus;
        [DataMember] public bool checkSet;
        [DataMember] public string checkSetResult;
        [DataMember] public string checkSetMsg;
        [DataMember] public int checkSetStatus;
        [DataMember] public string backupValue;
        [DataMember] public string backupDate;
        [DataMember] public bool updateManual;
        [DataMember] public string debug;
        /// <summary>
        /// Not a DataMember, so it is not serialized; it supplies strProgramFiles for the backup
        /// folder.
        /// </summary>
        private GardeVikUserEnv usrEnv;
        /// <summary>
        /// Status codes kept as serialized instance fields; checkGetStatus and checkSetStatus each
        /// hold one of these values.
        /// </summary>
        [DataMember] public int sERROR = 1;
        [DataMember] public int sINFO = 2;
        [DataMember] public int sWARN = 3;
        [DataMember] public int sFIXED = 4;
        [DataMember] public int sNOTFIXED = 5;
        [DataMember] public int sRESTORED = 6;
        //constructor
        public SecurityCheck(int aID, string aName, string aInfo, bool aDetected, GardeVikUserEnv aUsrEnv) {
            appID = aID;
            appName = aName;
            appInfo = aInfo;
            appDetected = aDetected;
            checkID = 0;
            checkName = "";
            checkInfo = "";
            checkGet = false;
            checkGetResult = "";
            checkGetMsg = "";
            // Field initializers run before the constructor body, so sERROR is already 1 here and
            // both statuses start as error.
            checkGetStatus = sERROR;
            checkSet = false;
            checkSetResult = "";
            checkSetMsg = "";
            checkSetStatus = sERROR;
            backupValue = "";
            backupDate = "";
            updateManual = false;
            //
            usrEnv = aUsrEnv;
            //
            debug = "";
        }
        //
        public void Timestamp() {
            // The format must match the ParseExact pattern in GetBackupData. Call this before
            // BackupRegType, whose file name is backupDate. Two backups in the same minute share a
            // name, and the later one replaces the earlier.
            backupDate = DateTime.Now.ToString("yyyyMMddHHmm");
        }
        //
        private string CheckBackupFolder(bool bCreateDir) {
            // The layout is strProgramFiles, a fixed subfolder, then backup, appID and checkID.
            // With bCreateDir false it returns "" as soon as any level is missing, and callers
            // read "" as no backup.
            string bkupFolder = usrEnv.strProgramFiles + "\\PelbeRex\\backup";
            string appFolder = "";
            string checkFolder = "";
            if (!Directory.Exists(bkupFolder)) {
                if (!bCreateDir) { return ""; }
                Directory.CreateDirectory(bkupFolder);
            }
            appFolder = Path.Combine(bkupFolder, appID.ToString());
            if (!Directory.Exists(appFolder)) {
                if (!bCreateDir) { return ""; }
                Directory.CreateDirectory(appFolder);
            }
            checkFolder = Path.Combine(appFolder, checkID.ToString());
            if (!Directory.Exists(checkFolder)) {
                if (!bCreateDir) { return ""; }
                Directory.CreateDirectory(checkFolder);
            }
            return checkFolder;
        }
        //
        private void BackupWriteFile(string fileName, string bValue) {
            FileStream fs = null;
            StreamWriter sw = null;
            // File.Create makes the file or empties an existing one; the StreamWriter then
            // replaces the contents with bValue.
            fs = File.Create(fileName);
            fs.Close();
            sw = new StreamWriter(fileName);
            sw.Write(bValue);
            sw.Close();
        }
        //
        public string BackupRegType(string bValue) {
            // Missing folders are created here. The value is returned unchanged, so a caller can
            // back up a value and keep using it in one expression.
            string checkFolder = CheckBackupFolder(true);
            string backupFile = Path.Combine(checkFolder, backupDate + ".dat");
            //
            BackupWriteFile(backupFile, bValue);
            return bValue;
        }
        //
        public string GetBackupData() {
            string sResult = "";
            string fileName = "";
            string dateValue = "";
            DateTime newTime;
            DateTime validTime;
            StreamReader sr = null;
            // Passing false means a read never creates folders.
            string checkFolder = CheckBackupFolder(false);
            if (checkFolder == "") { return ""; }
            //analisys
            DirectoryInfo di = new DirectoryInfo(checkFolder);
            // GetFiles does not promise any order, so the loop below compares every parsed
            // timestamp instead of trusting the first or last entry. A .dat name that does not
            // match the yyyyMMddHHmm pattern makes ParseExact throw FormatException.
            FileInfo[] res = di.GetFiles("*.dat");
            if (res.Length == 0) { return ""; }
            dateValue = res[0].Name.Replace(".dat", "");
            validTime = DateTime.ParseExact(dateValue, "yyyyMMddHHmm", System.Globalization.CultureInfo.InvariantCulture);
            fileName = res[0].FullName;
            for (int i = 0; i < res.Length; i++) {
                dateValue = res[i].Name.Replace(".dat", "");
                newTime = DateTime.ParseExact(dateValue,"yyyyMMddHHmm", System.Globalization.CultureInfo.InvariantCulture);
                if (newTime > validTime) {
                    validTime = newTime;
                    fileName = res[i].FullName;
                }
            }
            sr = new StreamReader(fileName);
            sResult = sr.ReadToEnd();
            sr.Close();
            return sResult;
        }
    }
    //classes for each application, to be inherited
    public abstract class AppClass {
        public enum appType { FlashPlayer = 4, Java = 5 }
        public int appID;
        public string appName;
        public string appInfo;
        public bool appDetected;
        /// <summary>
        /// Holds SecurityCheck objects; the ID lookups below search it by checkID.
        /// </summary>
        public System.Collections.ArrayList securityChecks;
        public System.Resources.ResourceManager resManager;
        public GardeVikUserEnv usrEnv;
        public int iSecChecks;
        //
        public abstract SecurityCheck StartSecurityCheck(SecurityCheck secCheck, bool bCheck, bool bBackup);
        //constructor
        public AppClass() {
            appID = 0;
            iSecChecks = 0;
            appName = "";
            appInfo = "";
            appDetected = false;
            securityChecks = new System.Collections.ArrayList();
            // Supplies the localized messages that StartBackupFromID writes into checkSetMsg.
            resManager = new System.Resources.ResourceManager("GardeVikServiceFree.Resources", System.Reflection.Assembly.GetExecutingAssembly());
        }
        //
        public bool CheckBestVer(string appVer, string appVerNew) {
            string tmpV1 = "";
            string tmpV2 = "";
            string sV1 = appVer.Replace("_", ".");
            string sV2 = appVerNew.Replace("_", ".");
            //se la stringa di versione ha una R al centro, la sostituisce con un punto
            sV1 = sV1.Replace("r", ".");
            // Only a lowercase r is replaced.
            sV2 = sV2.Replace("r", ".");
            var arrValueA = sV1.Split('.').ToList();
            var arrValueB = sV2.Split('.').ToList();
            int tmpValueA = 0;
            int tmpValueB = 0;
            //alignment of strings and normalization to have A and B of the same length
            int lenA = arrValueA.Count; int lenB = arrValueB.Count;
            if (lenA>lenB) {
                for (int i = 0; i < (lenA - lenB); i++) {
                    arrValueB.Add("0");
                }
            }
            if (lenA<lenB) {
                for (int i = 0; i < (lenB - lenA); i++) {
                    arrValueA.Add("0");
                }
            }
            //
            for (int i = 0; i < (arrValueA.Count); i++) {
                // Non-digit characters are dropped from each segment. A segment with no digits
                // leaves an empty string, which counts as 0.
                tmpV1 = System.Text.RegularExpressions.Regex.Replace(arrValueA[i], @"[\D]", "");
                tmpV2 = System.Text.RegularExpressions.Regex.Replace(arrValueB[i], @"[\D]", "");
                // A segment too large for int also fails TryParse and counts as 0.
                int.TryParse(tmpV1, out tmpValueA);
                int.TryParse(tmpV2, out tmpValueB);
                // The first segment that differs decides the result; later segments are never
                // read.
                if (tmpValueA > tmpValueB) {
                    return true;
                }
                if (tmpValueA < tmpValueB) {
                    return false;
                }
            }
            return true;
        }
        //
        public Microsoft.Win32.RegistryKey OpenSubKey(string strKey) {
            // It tries the 32-bit view first. For example, SOFTWARE\X becomes
            // SOFTWARE\Wow6432Node\X under HKEY_LOCAL_MACHINE. Then it tries the path as given,
            // then the user's hive. The match on SOFTWARE\ is case-sensitive. Keys open writable,
            // and the caller closes the returned key.
            string app64Key = "";
            Microsoft.Win32.RegistryKey rKey = null;
            if (strKey.IndexOf(@"SOFTWARE\") > -1) {
                app64Key = strKey.Replace(@"SOFTWARE\", @"SOFTWARE\Wow6432Node\");
                rKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(app64Key, true);
            }
            if (rKey == null) { rKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strKey, true); }
            if (rKey == null) {
                // The last fallback is the user's hive under HKEY_USERS\SID, since a service does
                // not run as that user. A user whose hive is not loaded has no such key.
                Microsoft.Win32.RegistryKey rKeyU = Microsoft.Win32.Registry.Users.OpenSubKey(usrEnv.strSID);
                if (rKeyU != null) {
                    rKey = rKeyU.OpenSubKey(strKey, true);
                    rKeyU.Close();
                }
            }
            return rKey;
        }
        //
        public string ReadFile(string fileName) {
            StreamReader sr = null;
            string sResult = "";
            // A missing file returns "", which callers cannot tell apart from an empty file.
            // Exceptions other than the two caught below propagate.
            if (!File.Exists(fileName)) {
                return "";
            }
            try {
                sr = new StreamReader(fileName);
            }
            catch (FileNotFoundException) {
                return "";
            }
            catch (DirectoryNotFoundException) {
                return "";
            }
            sResult = sr.ReadToEnd();
            sr.Close();
            //
            return sResult;
        }
        //
        public bool WriteFile(string fileName, string sData) {
            StreamWriter sw = null;
            // Only overwrites a file that exists and never creates one; false means nothing was
            // written.
            if (!File.Exists(fileName)) {
                return false;
            }
            try {
                sw = new StreamWriter(fileName);
            } catch (FileNotFoundException) {
                return false;
            } catch (DirectoryNotFoundException) {
                return false;
            }
            sw.Write(sData);
            sw.Close();
            return true;
        }
        //
        public string GetVersionFromCLSID(string keyName) {
            string appVersion = "";
            // keyName is a path under HKEY_CLASSES_ROOT. The default value of its InprocServer32
            // subkey is read as a file path, and that file's version is returned, or "" if the key
            // or file is missing.
            Microsoft.Win32.RegistryKey rKeySUB = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(keyName + @"\InprocServer32");
            if (rKeySUB == null) { return appVersion; }
            appVersion = GetVersionFromPath(System.Convert.ToString(rKeySUB.GetValue("")),0);
            rKeySUB.Close();
            //
            return appVersion;
        }
        //
        //iType=0 version from file, iType=1 version from product
        public string GetVersionFromPath(string sVer, int iType) {
            string appVersion = "";
            if (File.Exists(sVer)) {
                System.Diagnostics.FileVersionInfo myFileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(sVer);
                switch (iType) {
                    case 0: appVersion = myFileVersionInfo.FileVersion ?? ""; break;
                    case 1: appVersion = myFileVersionInfo.ProductVersion+"."+myFileVersionInfo.FileVersion; break;
                }
                //
                appVersion = appVersion.Replace(",", ".");
            }
            return appVersion;
        }
        //
        public bool GetMFPlugVersion(string sKey, ref string appMFVer) {
            // The key is found through OpenSubKey's fallbacks. Its "Path" value names a file whose
            // version is written to appMFVer. If the key is missing, appMFVer is left untouched;
            // if the file is missing, it becomes "". The method returns true only for a non-empty
            // version.
            bool bFound = false;
            Microsoft.Win32.RegistryKey rKeySUB = this.OpenSubKey(sKey);
            if (rKeySUB == null) { return false; }
            appMFVer = this.GetVersionFromPath(System.Convert.ToString(rKeySUB.GetValue("Path", "")), 0);
            rKeySUB.Close();
            //
            if (appMFVer != "") { bFound = true; }
            return bFound;
        }
        /// <summary>
        /// Returns the first match if IDs repeat, or null when none matches.
        /// </summary>
        public SecurityCheck GetSecurityCheckFromID(int checkID) {
            //get secCheck by Id in SecurityChecks
            foreach (SecurityCheck sec in securityChecks) {
                if (sec.checkID == checkID) {
                    return sec;
                }
            }
            return null;
        }
        public SecurityCheck StartCheckFromID(int checkID) {
            //get secCheck by Id in SecurityChecks
            SecurityCheck sec = GetSecurityCheckFromID(checkID);
            if (sec!=null) {
                // Runs the subclass logic with (true,false) and returns whatever it returns.
                return StartSecurityCheck(sec,true, false);
            }
            return null;
        }
        //
        public SecurityCheck StartFixFromID(int checkID) {
            //get secCheck by Id in SecurityChecks
            SecurityCheck sec = GetSecurityCheckFromID(checkID);
            if (sec != null) {
                // The result of this first call is discarded; the second call's result, with
                // (false,false), is what the caller gets.
                StartSecurityCheck(sec, true, true);
                return StartSecurityCheck(sec, false, false);
            }
            return null;
        }
        //
        public SecurityCheck StartBackupFromID(int checkID) {
            //get secCheck by Id in SecurityChecks
            SecurityCheck sec = GetSecurityCheckFromID(checkID);
            string sBkpData = "";
            if (sec != null) {
                //recover backup
                sBkpData = sec.GetBackupData();
                // The status and message are set on the object stored in securityChecks, but the
                // caller still gets null.
                if (sBkpData =="") {
                    sec.checkSetStatus = sec.sNOTFIXED;
                    sec.checkSetMsg = resManager.GetString("GenericRestoreUnavailable");
                    return null;
                }
                // The restored content travels to the subclass through backupValue.
                sec.backupValue = sBkpData;
                sec = StartSecurityCheck(sec, false, true);
                // The restore message is written only when the subclass did not report sNOTFIXED;
                // otherwise its own message stays.
                if (sec.checkSetStatus != sec.sNOTFIXED) {
                    sec.checkSetMsg = resManager.GetString("GenericRestoreDone");
                }
                return sec;
            }
            return null;
        }
    }
}
