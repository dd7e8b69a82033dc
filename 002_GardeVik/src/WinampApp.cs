/*
 * Models Winamp as two checks: the installed version against a reference from resources, and the
 * newverchk flag in winamp.ini under the user's application data folder. The constructor locates
 * the install through the user's own registry hive, found by SID, and reads the version of
 * winamp.exe before building the checks, which receive that detection result. In set mode the
 * updater check rewrites the flag to 1, or to the backed-up value when restoring, and only does so
 * while no winamp process is running.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.ServiceProcess;
using Microsoft.Win32;

namespace GardeVik
{
	public class WinampApp : AppClass
	{
		/// <summary>
		/// Version of winamp.exe in the registered install folder; it stays empty when Winamp is
		/// not found.
		/// </summary>
		private string appVer = "";

		/// <summary>
		/// Create an instance of WinampApp object
		/// </summary>
		/// <param name="ahUsrEnv">Gardevik user environment</param>
		public WinampApp(GardeVikUserEnv ahUsrEnv)
		{
			appID = 17;
			appName = "Winamp Media Player";
			appInfo = resManager.GetString("WinampInformation");
			appDetected = false;
			usrEnv = ahUsrEnv;
			appDetected = GetAppVersion();

			SecurityCheck secChk = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
			secChk.checkID = 1;
			secChk.checkName = resManager.GetString("GenericCheckVersion");
			secChk.updateManual = true;
			securityChecks.Add(secChk);

			secChk = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
			secChk.checkID = 2;
			secChk.checkName = resManager.GetString("GenericCheckUpdater");
			securityChecks.Add(secChk);

			// Two checks are registered, with IDs 1 and 2 matching the cases in
			// StartSecurityCheck.
			iSecChecks = securityChecks.Count;
		}

		/// <summary>
		/// Start a security setting check or repair
		/// </summary>
		/// <param name="secCheck">Current SecurityCheck object</param>
		/// <param name="bCheck">Check (true) or Set (false) a security configuration</param>
		/// <param name="bBackup">Restore security configuration</param>
		/// <returns>SecurityCheck</returns>
		public override SecurityCheck StartSecurityCheck(SecurityCheck secCheck, bool bCheck, bool bBackup) 
		{
			secCheck.Timestamp();
			string strData = "";
			string strTemp = "";
			string strTemp2 = "";
			int idx = 0;
			int idy = 0;
			string strRegValue = "";
			Process[] ps;

			// An undetected install fails every check with error code 1, in the get or set fields
			// depending on the mode.
			if (appDetected == false)
			{
				if(bCheck == true)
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
				case 1: //Current version
					if(bCheck == true)
					{
						strRegValue = resManager.GetString("_WinampVersion_");
						if (appVer == strRegValue || CheckBestVer(appVer, strRegValue) == true)
						{
							secCheck.checkGetStatus = secCheck.sINFO;
							secCheck.checkGetResult = appVer;
							secCheck.checkGetMsg = string.Format(resManager.GetString("GenericUpToDate"), secCheck.appName);
						}
						else
						{
							secCheck.checkGetStatus = secCheck.sWARN;
							secCheck.checkGetResult = appVer;
							secCheck.checkGetMsg = string.Format(resManager.GetString("GenericNotUpToDate"), secCheck.appName, strRegValue);
						}
					}
					else
					{
						// Version updates are never applied; set mode reports them as not fixed.
						secCheck.checkSetStatus = secCheck.sNOTFIXED;
						secCheck.checkSetMsg = string.Format(resManager.GetString("GenericNoAutomaticUpdate"), secCheck.appName);
					}
					break;

				case 2: //Updater
					strTemp = usrEnv.strAppData + "\\Winamp\\winamp.ini";
					strData = ReadFile(strTemp);
					strTemp2 = "newverchk=";
					if (strData != "")
					{
						idx = 0;
						idy = 0;
						string strTemp3 = "";
						string strValue = "";
						// IndexOf finds the first newverchk= in the file, but the edit below also
						// replaces any later copy that has the same value.
						idx = strData.IndexOf(strTemp2);
						if (idx > 0)
						{
							strTemp3 = strData.Substring(idx);
							// idy is the key's own equals sign, so idy+2 keeps one character after
							// it. For example, newverchk=0 gives the fragment newverchk=0 and the
							// value 0, and only the first digit of a longer value is read.
							idy = strTemp3.IndexOf("=");
							strTemp3 = strTemp3.Substring(0, idy+2); //include the value, e.g. "0" or "1"

							if(bCheck == true)
							{
								// In backup mode the value read is saved for a later restore. The
								// value 1 is reported as enabled and anything else as disabled.
								strValue = Convert.ToString(strTemp3[strTemp3.Length-1]);
								if (bBackup == true)
								{
									secCheck.backupValue = secCheck.BackupRegType(strValue);
								}
								if (Convert.ToInt32(strValue) == 1)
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
								// The ini file is edited only while no winamp process is running;
								// otherwise the repair is reported as not fixed.
								ps = Process.GetProcessesByName("winamp");
								if (ps.Length != 0)
								{
									secCheck.checkSetStatus = secCheck.sNOTFIXED;
									secCheck.checkSetMsg = string.Format(resManager.GetString("GenericStarted"), secCheck.appName);
								}
								else
								{
									strValue = "1";
									if (bBackup == true)
									{
										strValue = secCheck.backupValue;
									}
									// Only the uncommented fragment is replaced. newverchk=0
									// becomes newverchk=1, or the backed-up value when restoring.
									strData = strData.Replace(strTemp3, strTemp2 + strValue);
									if (WriteFile(strTemp, strData) == true)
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
										// A failed write reports error code 2 against the
										// application name.
										secCheck.checkSetStatus = secCheck.sERROR;
										secCheck.checkSetMsg = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.appName, "2");
									}
								}
							}
						}
						else
						{
							// A winamp.ini without the key reports an error in both the get and
							// set fields.
							secCheck.checkGetStatus = secCheck.sERROR;
							secCheck.checkGetMsg = resManager.GetString("GenericUpdateMsg");
							secCheck.checkSetStatus = secCheck.sERROR;
							secCheck.checkSetMsg = resManager.GetString("GenericUpdateMsg");
						}
					}
					else
					{
						// A missing or empty winamp.ini fails both fields with error code 2.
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
		/// Get latest version of application and check if installation is available
		/// </summary>
		/// <returns>Returns success/failure depending on status of the check</returns>
		bool GetAppVersion()
		{
			string strTemp = "";

			// The lookup is per user: first the HKEY_USERS hive named by the user's SID, then its
			// SOFTWARE\Winamp key. If either is missing, Winamp counts as not installed.
			RegistryKey rkUsr = Registry.Users.OpenSubKey(usrEnv.strSID);
			if (rkUsr == null)
			{
				return false;
			}
			RegistryKey rkUsrSW = rkUsr.OpenSubKey("SOFTWARE\\Winamp\\");
			rkUsr.Close();
			if (rkUsrSW == null)
			{
				return false;
			}
			// The key's default value is taken as the install folder, and winamp.exe in that
			// folder supplies the version.
			strTemp = Convert.ToString(rkUsrSW.GetValue(""));
			rkUsrSW.Close();
			appVer = GetVersionFromPath(strTemp + "\\winamp.exe", 0);
			if(appVer == "")
			{
				return false;
			}

			return true;
		}
	}
}
