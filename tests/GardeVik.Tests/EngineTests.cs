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
    public class EngineTests : IDisposable
    {
        private Layout layout = new Layout();
        private GardeVikService service = new GardeVikService();

        public void Dispose()
        {
            layout.Dispose();
        }

        private void SetEnv()
        {
            service.SetEnv(layout.strAppData, layout.strUserProfile, layout.strWinDir, layout.strProgramFiles, layout.strCommonProgramFiles, "");
        }

        [Fact]
        public void SetEnvDetectsInstalledApplications()
        {
            layout.Prefs("# Mozilla User Preferences\n");
            SetEnv();

            List<SecurityCheck> checkList = service.GetCheckList();
            ArrayList appDetected = service.GetAppDetected();
            Assert.Equal(23, service.GetTotalApp());
            Assert.Equal(new object[] { "Microsoft Windows", "Microsoft Internet Explorer", "Java", "Mozilla Firefox", "Microsoft Windows Media Player" }, appDetected.ToArray());
            Assert.Contains(checkList, c => c.appID == 7 && c.checkID == 1 && c.appDetected);
            Assert.True(service.GetSecChecksNum() >= checkList.Count);
        }
    
        [Fact]
        public void StartCheckGivesInfoAndWarn()
        {
            layout.Prefs("# Mozilla User Preferences\n");
            SetEnv();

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
            service.StartFix(7, 2);

            SecurityCheck restore = service.StartBackup(7, 2);
            Assert.Equal(restore.sRESTORED, restore.checkSetStatus);
            Assert.Contains("user_pref(\"app.update.enabled\", false);", layout.Prefs());

            // No backup for check 3: null, with the reason left on the stored check.
            Assert.Null(service.StartBackup(7, 3));
            SecurityCheck stored = service.GetCheckList().Find(c => c.appID == 7 && c.checkID == 3);
            Assert.Equal(stored.sNOTFIXED, stored.checkSetStatus);
            Assert.Equal(GardeVikService.resManager.GetString("GenericRestoreUnavailable"), stored.checkSetMsg);
        }

        [Fact]
        public void SettingsStoreWritesHKLM()
        {
            service.SetHKLMValue(@"SOFTWARE\GardeVik", "ah_seclevel", 1);
            service.SetHKLMValue(@"SOFTWARE\GardeVik", "ah_language", "EN");
            service.SetHKLMValue(@"SOFTWARE\GardeVik", "ah_data", new byte[] { 1, 171 });
            RegistryKey rKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GardeVik");
            Assert.Equal(RegistryValueKind.DWord, rKey.GetValueKind("ah_seclevel"));
            Assert.Equal("EN", rKey.GetValue("ah_language"));
            Assert.Equal(new byte[] { 1, 171 }, rKey.GetValue("ah_data"));

            string strRun = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            Assert.True(service.SetStartupReg("\"/opt/GardeVik.exe\"", true));
            Assert.Equal("\"/opt/GardeVik.exe\"", Registry.LocalMachine.OpenSubKey(strRun).GetValue("GardeVik"));
            Assert.True(service.SetStartupReg("\"/opt/GardeVik.exe\"", false));
            Assert.Null(Registry.LocalMachine.OpenSubKey(strRun).GetValue("GardeVik"));
            Assert.True(service.KeepAlive());
        }

        [Fact]
        public void FailingOrUnknownChecksGiveNull()
        {
            SetEnv();
            // The personal firewall check needs WMI, which throws here.
            Assert.Null(service.StartCheck(1, 7));
            Assert.Null(service.StartFix(99, 1));
            Assert.Null(service.StartCheck(7, 42));
        }

        [Theory]
        [InlineData("10.0.2", "9.0.1", true)]
        [InlineData("1.6.0_20", "1.6.0_31", false)]
        [InlineData("11.6r4", "11.6.4", true)]
        [InlineData("5.0", "5.0.0.1", false)]
        public void CheckBestVerComparesNumbersBySegment(string strVer, string strBest, bool bBest)
        {
            Assert.Equal(bBest, new engine::GardeVik.JavaApp(new engine::GardeVik.GardeVikUserEnv()).CheckBestVer(strVer, strBest));
        }

        [Fact]
        public void GetBackupDataTakesTheNewestStamp()
        {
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
