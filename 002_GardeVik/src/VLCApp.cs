/*
 * Models VLC media player as three checks: the installed version against a reference from
 * resources, the update notification flag, and the update interval in days. The last two are both
 * kept in the vlcrc file under the user's application data folder. The constructor finds the
 * executable through the registry and reads its version before building the checks, since each
 * check receives the detection result. In set mode the two file checks rewrite their key in vlcrc,
 * either to 1 or, when restoring, to the value saved during a backup check, and they do so only
 * while no vlc process is running.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.ServiceProcess;
using Microsoft.Win32;

namespace GardeVik
{
	public class VLCApp : AppClass
	{
		/// <summary>
		/// Version of the executable named in the registry; it stays empty when detection fails.
		/// </summary>
		private string appVer = "";

		/// <summary>
		/// Create an instance of VLCApp object
		/// </summary>
		/// <param name="ahUsrEnv">Gardevik user environment</param>
		public VLCApp(GardeVikUserEnv ahUsrEnv)
		{
			appID = 18;
			appName = "VLC Media Player";
			appInfo = resManager.GetString("VLCInformation");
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

			secChk = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
			secChk.checkID = 3;
			secChk.checkName = resManager.GetString("GenericCheckUpdateFrequency");
			securityChecks.Add(secChk);

			// Three checks are registered, with IDs 1 to 3 matching the cases in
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

			// Without a detected install, each check fails with error code 1, in the get or set
			// fields depending on bCheck.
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
						strRegValue = resManager.GetString("_VLCVersion_");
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
						// Version updates are never applied here; set mode reports them as not
						// fixed.
						secCheck.checkSetStatus = secCheck.sNOTFIXED;
						secCheck.checkSetMsg = string.Format(resManager.GetString("GenericNoAutomaticUpdate"), secCheck.appName);
					}
					break;

				case 2: //Update notification
					strTemp = usrEnv.strAppData + "\\vlc\\vlcrc";
					strData = ReadFile(strTemp);
					strTemp2 = "qt-updates-notif=";
					if (strData != "")
					{
						idx = 0;
						idy = 0;
						string strTemp3 = "";
						string strValue = "";
						// IndexOf also finds the key inside a commented line such as
						// #qt-updates-notif=0, because the match starts after the hash.
						idx = strData.IndexOf(strTemp2);
						if (idx > 0)
						{
							strTemp3 = strData.Substring(idx);
							// idy is the key's own equals sign, the last character of strTemp2, so
							// idy+2 keeps exactly one character after it. For example,
							// qt-updates-notif=1 yields the fragment qt-updates-notif=1 and the
							// value 1, and a longer value is cut to its first character.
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
								// The file is changed only when no vlc process is running.
								ps = Process.GetProcessesByName("vlc");
								if (ps.Length != 0)
								{
									secCheck.checkSetStatus = secCheck.sNOTFIXED;
									secCheck.checkSetMsg = string.Format(resManager.GetString("GenericStarted"), secCheck.appName);
								}
								else
								{
									// The new value is 1, or the backed-up value when restoring.
									strValue = "1";
									if (bBackup == true)
									{
										strValue = secCheck.backupValue;
									}
									// The commented form has to be replaced first, so
									// #qt-updates-notif=0 becomes qt-updates-notif=1. If the plain
									// replacement ran first, it would rewrite the text after the
									// hash and leave the line commented, and this replacement
									// would then find nothing to match.
									strData = strData.Replace("#" + strTemp3, strTemp2 + strValue); //Since value doesn't exist, we remove commment tag
									strData = strData.Replace(strTemp3, strTemp2 + strValue);
									// A failed write reports error code 2 against the application
									// name.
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
										secCheck.checkSetStatus = secCheck.sERROR;
										secCheck.checkSetMsg = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.appName, "2");
									}
								}
							}
						}
						else
						{
							// A vlcrc without the key reports an error in both the get and set
							// fields.
							secCheck.checkGetStatus = secCheck.sERROR;
							secCheck.checkGetMsg = resManager.GetString("GenericUpdateMsg");
							secCheck.checkSetStatus = secCheck.sERROR;
							secCheck.checkSetMsg = resManager.GetString("GenericUpdateMsg");
						}
					}
					else
					{
						// A missing or empty vlcrc fails both fields with error code 2.
						secCheck.checkGetStatus = secCheck.sERROR;
						secCheck.checkGetMsg = string.Format(resManager.GetString("GenericNotFound"), secCheck.checkName);
						secCheck.checkGetResult = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "2");
						secCheck.checkSetStatus = secCheck.sERROR;
						secCheck.checkSetMsg = string.Format(resManager.GetString("GenericNotFound"), secCheck.checkName);
						secCheck.checkSetResult = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "2");
					}
					break;

				case 3: //Update frequency
					strTemp = usrEnv.strAppData + "\\vlc\\vlcrc";
					strData = ReadFile(strTemp);
					strTemp2 = "qt-updates-days=";
					if (strData != "")
					{
						idx = 0;
						idy = 0;
						string strTemp3 = "";
						string strValue = "";
						idx = strData.IndexOf(strTemp2);
						// The value runs to the end of its line, so a day count of 10 or more is
						// read whole.
						if (idx > 0)
						{
							strTemp3 = strData.Substring(idx);
							// The fragment ends at the first carriage return or line feed, or at
							// the end of the text when there is none. For example,
							// qt-updates-days=30 followed by a newline gives the value 30.
							idy = strTemp3.IndexOfAny(new char[] { '\r', '\n' });
							if (idy > -1) strTemp3 = strTemp3.Substring(0, idy); //include the value, e.g. "1" or "30"

							if(bCheck == true)
							{
								// The value is everything after the key, so a commented line is
								// read the same way as an uncommented one.
								strValue = strTemp3.Substring(strTemp2.Length);
								if (bBackup == true)
								{
									secCheck.backupValue = secCheck.BackupRegType(strValue);
								}
								// A frequency of exactly one day is accepted; any other value is
								// a warning.
								if (Convert.ToInt32(strValue) == 1)
								{
									secCheck.checkGetStatus = secCheck.sINFO;
									secCheck.checkGetMsg = string.Format(resManager.GetString("GenericUpdateFrequencyOk"), secCheck.appName);
								}
								else
								{
									secCheck.checkGetStatus = secCheck.sWARN;
									secCheck.checkGetMsg = string.Format(resManager.GetString("GenericUpdateFrequencyNotOk"), secCheck.appName);
								}
							}
							else
							{
								ps = Process.GetProcessesByName("vlc");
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
									// This uses the same two-step replacement as the notification
									// check. On repair, qt-updates-days=7 becomes
									// qt-updates-days=1, and a commented #qt-updates-days=7 also
									// loses its hash.
									strData = strData.Replace("#" + strTemp3, strTemp2 + strValue); //Since value doesn't exist, we remove commment tag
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
											secCheck.checkSetMsg = string.Format(resManager.GetString("GenericUpdateFrequencyOk"), secCheck.appName);
										}
									}
									else
									{
										secCheck.checkSetStatus = secCheck.sERROR;
										secCheck.checkSetMsg = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.appName, "3");
									}
								}
							}
						}
						else
						{
							// When the key is not found, error code 4 is set in both the get and
							// set fields.
							secCheck.checkGetStatus = secCheck.sERROR;
							secCheck.checkGetMsg = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.appName, "4");
							secCheck.checkSetStatus = secCheck.sERROR;
							secCheck.checkSetMsg = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.appName, "4");
						}
					}
					else
					{
						// A missing or empty vlcrc uses the same code 2 as the notification check.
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

			// A missing VLC registry key means VLC is not installed.
			RegistryKey rk =  OpenSubKey("SOFTWARE\\VideoLAN\\VLC\\");
			if (rk == null)
			{
				return false;
			}
			// The key's default value is read as the path of the VLC executable. The key is closed
			// before the version is read from that file.
			strTemp = Convert.ToString(rk.GetValue(""));
			rk.Close();
			appVer = GetVersionFromPath(strTemp, 0);
			if(appVer == "")
			{
				return false;
			}

			return true;
		}
	}
}
