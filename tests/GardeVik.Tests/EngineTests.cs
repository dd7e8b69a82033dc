/*
 * Each test gets a new GardeVikService and a new Layout of folders, and SetEnv points the engine
 * at those folders. The tests cover detection, checks, fixes with their backups, and restores from
 * the newest backup, on Firefox prefs, Java's deployment.properties, VLC's vlcrc, OpenOffice
 * settings and registry policies, plus the version and backup helpers the plug-ins share. The
 * assembly attribute turns off parallel runs for all test collections, since tests share the
 * registry and environment variables with the client tests. Registry keys a test creates are
 * deleted in finally blocks, so they do not change what later tests detect.
 */
extern alias engine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Xunit;
using GardeVikService = engine::GardeVik.GardeVikService;
using SecurityCheck = engine::GardeVik.SecurityCheck;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GardeVik.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts with fresh folders and no
    /// plug-ins; Dispose removes the folders.
    /// </summary>
    public class EngineTests : IDisposable
    {
        private Layout layout = new Layout();
        private GardeVikService service = new GardeVikService();

        public void Dispose()
        {
            layout.Dispose();
        }

        /// <summary>
        /// Passes an empty SID; JavaUpdatePolicyMissing passes a real one as well.
        /// </summary>
        private void SetEnv()
        {
            service.SetEnv(layout.strAppData, layout.strUserProfile, layout.strWinDir, layout.strProgramFiles, layout.strCommonProgramFiles, "");
        }

        [Fact]
        public void SetEnvDetectsInstalledApplications()
        {
            // A prefs file with no settings; the detected names come back in the order SetEnv adds
            // their plug-ins.
            layout.Prefs("# Mozilla User Preferences\n");
            SetEnv();

            List<SecurityCheck> checkList = service.GetCheckList();
            ArrayList appDetected = service.GetAppDetected();
            Assert.Equal(23, service.GetTotalApp());
            Assert.Equal(new object[] { "Microsoft Windows", "Microsoft Internet Explorer", "Java", "Mozilla Firefox", "Microsoft Windows Media Player" }, appDetected.ToArray());
            Assert.Contains(checkList, c => c.appID == 7 && c.checkID == 1 && c.appDetected);
            // The summed counters can exceed the listed checks, so only "at least" is asserted.
            Assert.True(service.GetSecChecksNum() >= checkList.Count);
        }
    
        [Fact]
        public void StartCheckGivesInfoAndWarn()
        {
            layout.Prefs("# Mozilla User Preferences\n");
            SetEnv();

            // Firefox 10.0.2 is current enough and gives INFO; Java 1.6.0_20 is older than
            // 1.6.0_31 and gives WARN, with the newer version named in the message.
            SecurityCheck firefox = service.StartCheck(7, 1);
            SecurityCheck java = service.StartCheck(5, 1);
            Assert.Equal(firefox.sINFO, firefox.checkGetStatus);
            Assert.Equal("10.0.2", firefox.checkGetResult);
            Assert.Equal(java.sWARN, java.checkGetStatus);
            Assert.Equal("1.6.0_20", java.checkGetResult);
            Assert.Contains("1.6.0_31", java.checkGetMsg);
        }

        private const string strUpdateOff = "user_pref(\"app.update.enabled\", false);\n";

        [Fact]
        public void StartFixBacksUpAndRewrites()
        {
            layout.Prefs("# Mozilla User Preferences\n" + strUpdateOff);
            SetEnv();

            // The fix removes the update-off line and first saves the old state, "False", to a
            // .dat file named by backupDate under backup\7\2.
            SecurityCheck fix = service.StartFix(7, 2);
            Assert.Equal(fix.sFIXED, fix.checkSetStatus);
            Assert.DoesNotContain("app.update.enabled", layout.Prefs());
            string strBackup = Path.Combine(layout.strProgramFiles, "PelbeRex", "backup", "7", "2", fix.backupDate + ".dat");
            Assert.Equal("False", File.ReadAllText(strBackup));
        }

        [Fact]
        public void StartBackupRestoresTheBackup()
        {
            layout.Prefs("# Mozilla User Preferences\n" + strUpdateOff);
            SetEnv();
            // The fix has to run first, because it writes the backup that StartBackup reads.
            service.StartFix(7, 2);

            SecurityCheck restore = service.StartBackup(7, 2);
            Assert.Equal(restore.sRESTORED, restore.checkSetStatus);
            Assert.Contains("user_pref(\"app.update.enabled\", false);", layout.Prefs());

            // No backup for check 3: null, with the reason left on the stored check.
            Assert.Null(service.StartBackup(7, 3));
            // StartBackup returns null, but the check kept by the plug-in still holds NOTFIXED and
            // the resource message.
            SecurityCheck stored = service.GetCheckList().Find(c => c.appID == 7 && c.checkID == 3);
            Assert.Equal(stored.sNOTFIXED, stored.checkSetStatus);
            Assert.Equal(GardeVikService.resManager.GetString("GenericRestoreUnavailable"), stored.checkSetMsg);
        }

        [Fact]
        public void FirefoxPrefsLastLineAndLineKeptOnRestore()
        {
            // No Profiles folder yet: the settings check still answers.
            SetEnv();
            Assert.NotNull(service.StartCheck(7, 2));

            // The pref on the last line, with no newline after it, is removed.
            layout.Prefs("# Mozilla User Preferences\n" + strUpdateOff.TrimEnd('\n'));
            SecurityCheck fix = service.StartFix(7, 2);
            Assert.Equal(fix.sFIXED, fix.checkSetStatus);
            Assert.DoesNotContain("app.update.enabled", layout.Prefs());

            // Restoring "False" while the line is there again keeps it.
            layout.Prefs("# Mozilla User Preferences\n" + strUpdateOff);
            // Restoring "False" when the line is already there keeps one copy of it.
            SecurityCheck restore = service.StartBackup(7, 2);
            Assert.Equal(restore.sRESTORED, restore.checkSetStatus);
            Assert.Contains(strUpdateOff, layout.Prefs());
        }

        [Fact]
        public void JavaDeploymentLastLineAndAbsentProperty()
        {
            // Last line with no newline: the fix flips true to false and ends the rewritten line
            // with CRLF, while the earlier LF stays as it was.
            string strDeployment = @"Users\user\AppData\Roaming\Sun\Java\Deployment\deployment.properties";
            string strFile = layout.File(strDeployment, "#deployment.properties\ndeployment.security.askgrantdialog.notinca=true");
            SetEnv();
            Assert.Equal("FIXED", Status(service.StartFix(5, 4)));
            Assert.Equal("#deployment.properties\ndeployment.security.askgrantdialog.notinca=false\r\n", File.ReadAllText(strFile));

            layout.File(strDeployment, "#deployment.properties\ndeployment.security.jsse.hostmismatch.warning=false");
            // Check 5 moves the host-mismatch warning from false to true.
            Assert.Equal("FIXED", Status(service.StartFix(5, 5)));
            Assert.EndsWith("deployment.security.jsse.hostmismatch.warning=true\r\n", File.ReadAllText(strFile));

            // A backup of False for the sandbox warning, which the file does not hold: it is written.
            layout.File(@"Program Files\PelbeRex\backup\5\6\201201010000.dat", "False");
            Assert.Equal("RESTORED", Status(service.StartBackup(5, 6)));
            Assert.EndsWith("deployment.security.sandbox.awtwarningwindow=false\r\n", File.ReadAllText(strFile));
        }

        [Fact]
        public void JavaUpdatePolicyMissing()
        {
            // No Policy key and no Frequency value give WARN, and the fix for check 2 still
            // succeeds.
            SetEnv();
            // No Policy key and no Frequency value: a warning.
            Assert.Equal("WARN", Status(service.StartCheck(5, 3)));
            // Automatic update is turned on without the user's Policy key.
            Assert.Equal("FIXED", Status(service.StartFix(5, 2)));
            // A user whose hive is not loaded: the key is missing, which is no failure.
            service.SetEnv(layout.strAppData, layout.strUserProfile, layout.strWinDir, layout.strProgramFiles, layout.strCommonProgramFiles, "S-1-5-21-1-2-3-1001");
            // With a SID whose hive is not loaded, the missing key is read as WARN and not as an
            // error.
            Assert.Equal("WARN", Status(service.StartCheck(5, 3)));
        }

        [Fact]
        public void SuitesFoundByPathReadTheirSettings()
        {
            // Both paths point at an existing file, the engine assembly, so detection by path
            // finds OpenOffice and VLC.
            string strExe = typeof(GardeVikService).Assembly.Location;
            RegistryKey rKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\OpenOffice.org\OpenOffice.org\3.4");
            rKey.SetValue("Path", strExe);
            rKey.Close();
            // Left by an older install, with no path.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\OpenOffice.org\OpenOffice.org\2.4").Close();
            rKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\VideoLAN\VLC");
            rKey.SetValue("", strExe);
            rKey.Close();
            try
            {
                // The macro level as the modifications file writes it.
                layout.File(@"Users\user\AppData\Roaming\OpenOffice.org\3\user\registrymodifications.xcu", "<?xml version=\"1.0\"?>\n<item oor:path=\"/org.openoffice.Office.Common/Security/Scripting\"><prop oor:name=\"MacroSecurityLevel\" oor:op=\"fuse\" oor:type=\"xs:int\"><value>0</value></prop></item>\n");
                // Ten days between update checks is not one.
                string strVlcrc = layout.File(@"Users\user\AppData\Roaming\vlc\vlcrc", "[qt]\nqt-updates-days=10\n");
                SetEnv();
                // Macro security level 0 gives WARN for OpenOffice (appID 22, check 4).
                Assert.Equal("WARN", Status(service.StartCheck(22, 4)));
                Assert.Equal("WARN", Status(service.StartCheck(18, 3)));
                // VLC (appID 18) check 3: ten days warns, and the fix writes 1, keeping the LF
                // line endings.
                Assert.Equal("FIXED", Status(service.StartFix(18, 3)));
                Assert.Equal("[qt]\nqt-updates-days=1\n", File.ReadAllText(strVlcrc));
            }
            finally
            {
                // Deleted so that OpenOffice and VLC are not detected in other tests.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\OpenOffice.org");
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\VideoLAN");
            }
        }

        [Fact]
        public void AutorunRestoreRemovesAbsentValues()
        {
            // The Explorer policy key exists but has no autorun values, so the restore has nothing
            // to put back.
            string strExplorer = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Explorer";
            Registry.LocalMachine.CreateSubKey(strExplorer).Close();
            try
            {
                SetEnv();
                // The fix writes 255 to NoDriveTypeAutoRun.
                Assert.Equal("FIXED", Status(service.StartFix(1, 8)));
                Assert.Equal(255, HKLMValue(strExplorer, "NoDriveTypeAutoRun"));
                // The restore deletes both autorun values, since neither existed before the fix.
                Assert.Equal("RESTORED", Status(service.StartBackup(1, 8)));
                Assert.Null(HKLMValue(strExplorer, "NoDriveTypeAutoRun"));
                Assert.Null(HKLMValue(strExplorer, "NoDriveAutoRun"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(strExplorer);
            }
        }

        private static object HKLMValue(string strKey, string strName)
        {
            using (RegistryKey rKey = Registry.LocalMachine.OpenSubKey(strKey))
            {
                return rKey.GetValue(strName);
            }
        }

        /// <summary>
        /// A check's set status comes before its get status: a fixed check whose get status is WARN
        /// reads "FIXED". A null check reads "null", and any other state reads "other".
        /// </summary>
        private static string Status(SecurityCheck secCheck)
        {
            return secCheck == null ? "null" : (secCheck.checkSetStatus == secCheck.sFIXED ? "FIXED" : secCheck.checkSetStatus == secCheck.sRESTORED ? "RESTORED" : secCheck.checkGetStatus == secCheck.sWARN ? "WARN" : secCheck.checkGetStatus == secCheck.sINFO ? "INFO" : "other");
        }

        [Fact]
        public void SettingsStoreWritesHKLM()
        {
            // SetHKLMValue picks the value kind from the type: an int becomes a DWord, a string a
            // string, and a byte array binary data.
            service.SetHKLMValue(@"SOFTWARE\GardeVik", "ah_seclevel", 1);
            service.SetHKLMValue(@"SOFTWARE\GardeVik", "ah_language", "EN");
            service.SetHKLMValue(@"SOFTWARE\GardeVik", "ah_data", new byte[] { 1, 171 });
            RegistryKey rKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GardeVik");
            Assert.Equal(RegistryValueKind.DWord, rKey.GetValueKind("ah_seclevel"));
            Assert.Equal("EN", rKey.GetValue("ah_language"));
            Assert.Equal(new byte[] { 1, 171 }, rKey.GetValue("ah_data"));

            string strRun = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            // The Run value is stored as given, quotes included; removing it returns true and
            // leaves no value.
            Assert.True(service.SetStartupReg("\"/opt/GardeVik.exe\"", true));
            Assert.Equal("\"/opt/GardeVik.exe\"", Registry.LocalMachine.OpenSubKey(strRun).GetValue("GardeVik"));
            Assert.True(service.SetStartupReg("\"/opt/GardeVik.exe\"", false));
            Assert.Null(Registry.LocalMachine.OpenSubKey(strRun).GetValue("GardeVik"));
            Assert.True(service.KeepAlive());
        }

        [Fact]
        public void UnreadableFirewallIsAnErrorAndUnknownChecksGiveNull()
        {
            SetEnv();
            // No firewall product is listed, and the firewall itself cannot be read here.
            SecurityCheck firewall = service.StartCheck(1, 7);
            Assert.Equal(firewall.sERROR, firewall.checkGetStatus);
            // No plug-in has appID 99, and Firefox has no check 42: both give null.
            Assert.Null(service.StartFix(99, 1));
            Assert.Null(service.StartCheck(7, 42));
        }

        [Theory]
        [InlineData("10.0.2", "9.0.1", true)]
        [InlineData("1.6.0_20", "1.6.0_31", false)]
        [InlineData("11.6r4", "11.6.4", true)]
        [InlineData("5.0", "5.0.0.1", false)]
        [InlineData("", "10.0.2", false)]
        public void CheckBestVerComparesNumbersBySegment(string strVer, string strBest, bool bBest)
        {
            Assert.Equal(bBest, new engine::GardeVik.JavaApp(new engine::GardeVik.GardeVikUserEnv()).CheckBestVer(strVer, strBest));
        }

        [Fact]
        public void FileWithoutVersionGivesEmptyVersion()
        {
            // A file with no version resource gives an empty string, not an exception.
            string strFile = layout.File(@"Program Files\Plain\plain.dll", "no version resource");
            Assert.Equal("", new engine::GardeVik.JavaApp(new engine::GardeVik.GardeVikUserEnv()).GetVersionFromPath(strFile, 0));
        }

        [Fact]
        public void GetBackupDataTakesTheNewestStamp()
        {
            // The stamps are written out of order; 201201010000 is the largest number, so its
            // content is the one returned.
            layout.File(@"Program Files\PelbeRex\backup\7\2\201112312359.dat", "older");
            layout.File(@"Program Files\PelbeRex\backup\7\2\201201010000.dat", "newest");
            layout.File(@"Program Files\PelbeRex\backup\7\2\201101010000.dat", "oldest");
            engine::GardeVik.GardeVikUserEnv usrEnv = new engine::GardeVik.GardeVikUserEnv();
            usrEnv.strProgramFiles = layout.strProgramFiles;
            SecurityCheck secCheck = new SecurityCheck(7, "Mozilla Firefox", "", true, usrEnv);
            secCheck.checkID = 2;

            Assert.Equal("newest", secCheck.GetBackupData());
        }
    }
}
