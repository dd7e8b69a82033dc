using System;
using System.IO;
using Microsoft.Win32;

namespace GardeVik.Tests
{
    /// <summary>
    /// A Windows-like layout in a fresh folder (AppData, profile, Windows, Program Files), with
    /// Java 1.6.0_20 and Firefox 10.0.2 in the registry. Mono caches open keys per process, so
    /// the registry keeps the same applications for every test and only the folder is new.
    /// </summary>
    public class Layout : IDisposable
    {
        public string strRoot = Path.Combine(Path.GetTempPath(), "gv" + Guid.NewGuid().ToString("N"));
        public string strAppData, strUserProfile, strWinDir, strProgramFiles, strCommonProgramFiles;

        public Layout()
        {
            strUserProfile = Dir("Users\\user");
            strAppData = Dir("Users\\user\\AppData\\Roaming");
            strWinDir = Dir("Windows");
            strProgramFiles = Dir("Program Files");
            strCommonProgramFiles = Dir("Program Files\\Common Files");
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\JavaSoft\Java Runtime Environment\1.6.0_20").Close();
            // Closed at once, so that the plug-ins' own handles read the value from disk.
            RegistryKey rKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Mozilla\Mozilla Firefox");
            rKey.SetValue("CurrentVersion", "10.0.2 (en-GB)");
            rKey.Close();
        }

        public string Dir(string strPath)
        {
            string strDir = Path.Combine(strRoot, strPath.Replace('\\', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(strDir);
            return strDir;
        }

        public string File(string strPath, string strText)
        {
            string strFile = Path.Combine(strRoot, strPath.Replace('\\', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(strFile));
            System.IO.File.WriteAllText(strFile, strText);
            return strFile;
        }

        public void Prefs(string strPrefs)
        {
            File(@"Users\user\AppData\Roaming\Mozilla\Firefox\Profiles\ab12cd.default\prefs.js", strPrefs);
        }

        public string Prefs()
        {
            return System.IO.File.ReadAllText(Path.Combine(strAppData, "Mozilla", "Firefox", "Profiles", "ab12cd.default", "prefs.js"));
        }

        public void Dispose()
        {
            Directory.Delete(strRoot, true);
        }
    }
}
