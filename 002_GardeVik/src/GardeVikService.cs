/*
 * Keeps one user's folders and a list of application plug-ins, both built by SetEnv, and answers
 * the client's calls from that list. The counting and listing methods walk the plug-ins in the
 * order SetEnv adds them. StartCheck, StartFix and StartBackup pass through StartOnApp, which
 * picks a plug-in by appID and turns any failure into null. Before SetEnv the list is empty, so
 * counts read 0 and every start call gives null. SetHKLMValue and SetStartupReg write the registry
 * directly and need no environment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.ServiceModel;
using Microsoft.Win32;

namespace GardeVik
{
    /// <summary>
    /// The service that the host serves. One instance keeps the user's environment and the 23
    /// plug-ins, built by SetEnv in appID order, from call to call.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class GardeVikService : IGardeVikService
    {
        /// <summary>
        /// Static, so every instance shares it; tests compare the messages a plug-in leaves on a
        /// check with strings read from it.
        /// </summary>
        public static ResourceManager resManager = new ResourceManager("GardeVikServiceFree.Resources", Assembly.GetExecutingAssembly());

        /// <summary>
        /// Set up empty so that calls made before SetEnv find no plug-ins instead of a null list.
        /// </summary>
        private GardeVikUserEnv usrEnv = new GardeVikUserEnv();
        private List<AppClass> appList = new List<AppClass>();

        /// <summary>
        /// Lets the client see that the endpoint answers; it has no other effect.
        /// </summary>
        public bool KeepAlive()
        {
            return true;
        }

        /// <summary>
        /// Each call replaces both the environment and the plug-in list, so any state left on
        /// checks by earlier calls is dropped.
        /// </summary>
        public void SetEnv(String strAppData, String strUserProfile, string strWinDir, string strProgramFiles, string strCommonProgramFiles, string strSID)
        {
            usrEnv = new GardeVikUserEnv();
            usrEnv.strAppData = strAppData;
            usrEnv.strUserProfile = strUserProfile;
            usrEnv.strWinDir = strWinDir;
            usrEnv.strProgramFiles = strProgramFiles;
            usrEnv.strCommonProgramFiles = strCommonProgramFiles;
            usrEnv.strSID = strSID;

            // The order of these Add calls fixes the order of GetCheckList and of the names in
            // GetAppDetected.
            appList = new List<AppClass>();
            appList.Add(new WindowsApp(usrEnv));
            appList.Add(new InternetExplorerApp(usrEnv));
            appList.Add(new AcrobatReaderApp(usrEnv));
            appList.Add(new FlashPlayerApp(usrEnv));
            appList.Add(new JavaApp(usrEnv));
            appList.Add(new MSOfficeApp(usrEnv));
            appList.Add(new FirefoxApp(usrEnv));
            appList.Add(new ShockwavePlayerApp(usrEnv));
            appList.Add(new SilverlightApp(usrEnv));
            appList.Add(new MSMediaPlayerApp(usrEnv));
            appList.Add(new QuickTimePlayerApp(usrEnv));
            appList.Add(new RealPlayerApp(usrEnv));
            appList.Add(new OperaApp(usrEnv));
            appList.Add(new ChromeApp(usrEnv));
            appList.Add(new SafariApp(usrEnv));
            appList.Add(new MSPresFoundApp(usrEnv));
            appList.Add(new WinampApp(usrEnv));
            appList.Add(new VLCApp(usrEnv));
            appList.Add(new PidginApp(usrEnv));
            appList.Add(new DivXPlayerApp(usrEnv));
            appList.Add(new iTunesApp(usrEnv));
            appList.Add(new OpenOfficeApp(usrEnv));
            appList.Add(new AIRApp(usrEnv));
        }

        /// <summary>
        /// Flattens the checks, plug-in by plug-in; in-process callers get the plug-ins' own
        /// objects, so they can read what an earlier start call left on a check.
        /// </summary>
        public List<SecurityCheck> GetCheckList()
        {
            List<SecurityCheck> checkList = new List<SecurityCheck>();
            foreach (AppClass app in appList)
            {
                foreach (SecurityCheck secCheck in app.securityChecks)
                {
                    checkList.Add(secCheck);
                }
            }
            return checkList;
        }

        public Int32 GetTotalApp()
        {
            return appList.Count;
        }

        /// <summary>
        /// Sums each plug-in's own counter, which can exceed the number of checks GetCheckList
        /// returns.
        /// </summary>
        public Int32 GetSecChecksNum()
        {
            int iSecChecks = 0;
            foreach (AppClass app in appList)
            {
                iSecChecks += app.iSecChecks;
            }
            return iSecChecks;
        }

        /// <summary>
        /// An application's name is added at its first detected check, and break keeps it from
        /// being added twice; with the test layout this gives five names.
        /// </summary>
        public ArrayList GetAppDetected()
        {
            ArrayList appDetected = new ArrayList();
            foreach (AppClass app in appList)
            {
                foreach (SecurityCheck secCheck in app.securityChecks)
                {
                    if (secCheck.appDetected)
                    {
                        appDetected.Add(app.appName);
                        break;
                    }
                }
            }
            return appDetected;
        }

        public SecurityCheck StartCheck(Int32 appID, Int32 checkID)
        {
            return StartOnApp(appID, app => app.StartCheckFromID(checkID));
        }

        public SecurityCheck StartFix(Int32 appID, Int32 checkID)
        {
            return StartOnApp(appID, app => app.StartFixFromID(checkID));
        }

        public SecurityCheck StartBackup(Int32 appID, Int32 checkID)
        {
            return StartOnApp(appID, app => app.StartBackupFromID(checkID));
        }

        /// <summary>
        /// CreateSubKey opens the key or makes it; the value kind follows the object's type, so an
        /// int becomes a DWord and a byte array becomes binary data. Errors are not caught here.
        /// </summary>
        public void SetHKLMValue(string keyName, string valueName, object value)
        {
            RegistryKey rKey = Registry.LocalMachine.CreateSubKey(keyName);
            rKey.SetValue(valueName, value);
            rKey.Close();
        }

        /// <summary>
        /// Adds or removes the client's Run entry "GardeVik"; false when the registry refuses.
        /// </summary>
        public Boolean SetStartupReg(string ahLocation, Boolean bSet)
        {
            try
            {
                // The machine-wide Run key; DeleteValue with false does not throw when the entry
                // is absent, so removing it twice still returns true.
                RegistryKey rKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
                if (bSet)
                {
                    rKey.SetValue("GardeVik", ahLocation);
                }
                else
                {
                    rKey.DeleteValue("GardeVik", false);
                }
                rKey.Close();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// An unknown appID and a plug-in that throws both give null, which the client counts as a
        /// failed check without ending its scan.
        /// </summary>
        private SecurityCheck StartOnApp(Int32 appID, Func<AppClass, SecurityCheck> start)
        {
            // Only the first plug-in with this appID is tried; an unknown checkID is left to the
            // plug-in, which gives null in the tests.
            foreach (AppClass app in appList)
            {
                if (app.appID == appID)
                {
                    try
                    {
                        return start(app);
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }
            return null;
        }
    }
}
