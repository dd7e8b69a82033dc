/*
 * Models Google Chrome as three security checks: the installed version against a reference version
 * from resources, whether an auto-update entry appears in the user's Preferences file, and the
 * safe browsing flag in that same file. The constructor detects the install and stores its version
 * before it builds the checks, because each SecurityCheck receives the detection result when it is
 * created. StartSecurityCheck then reads the Preferences text for the chosen check ID, or edits it
 * in set mode, and reports through the status and message fields of the SecurityCheck it returns.
 * Only the safe browsing check ever writes the file back.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.ServiceProcess;
using Microsoft.Win32;

namespace GardeVik
{
	public class ChromeApp : AppClass
	{
		/// <summary>
		/// Version text of the detected chrome.exe, set by GetAppVersion; it stays empty when no
		/// install was found.
		/// </summary>
		private string appVer = "";

		/// <summary>
		/// Create an instance of ChromeApp object
		/// </summary>
		/// <param name="ahUsrEnv">Gardevik user environment</param>
		public ChromeApp(GardeVikUserEnv ahUsrEnv)
		{
			appID = 14;
			appName = "Google Chrome";
			appInfo = resManager.GetString("ChromeInformation");
			appDetected = false;
			usrEnv = ahUsrEnv;
			// Detection has to run before any check is built, since each SecurityCheck copies
			// appDetected when it is constructed.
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
			secChk.checkName = resManager.GetString("ChromeCheckFraud");
			securityChecks.Add(secChk);

			// Three checks are registered, so iSecChecks is 3; their checkID values 1 to 3 select
			// the cases in StartSecurityCheck.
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
			// The timestamp is taken on every call, including the early return when Chrome was not
			// found.
			secCheck.Timestamp();
			string strData = "";
			string strTemp = "";
			string strTemp2 = "";
			int idx = 0;
			int idy = 0;
			string strRegValue = "";
			Process[] ps;

			// Without a detected install, every check fails with error code 1. The error goes to
			// the get fields when checking and to the set fields when repairing.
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
						strRegValue = resManager.GetString("_ChromeVersion_");
						// The check passes when the installed version equals the reference or when
						// CheckBestVer accepts it against the reference.
						if (appVer == strRegValue  || CheckBestVer(appVer, strRegValue) == true)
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
						// Version updates are never applied automatically; set mode only reports
						// them as not fixed.
						secCheck.checkSetStatus = secCheck.sNOTFIXED;
						secCheck.checkSetMsg = string.Format(resManager.GetString("GenericNoAutomaticUpdate"), secCheck.appName);
					}
					break;

				case 2: //Updater
					// Checks 2 and 3 both read the Preferences file under the user profile; an
					// empty result from ReadFile is treated as a missing file.
					strTemp = usrEnv.strUserProfile + "\\Local Settings\\Application Data\\Google\\Chrome\\User Data\\Default\\Preferences";
					strData = ReadFile(strTemp);
					strTemp2 = "autoupdate";
					if (strData != "")
					{
						if(bCheck == true)
						{
							// This only tests whether the text autoupdate appears anywhere in the
							// file, not its value. Set mode never edits it and reports that a new
							// install is needed.
							if (strData.Contains(strTemp2) == true)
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
							secCheck.checkSetStatus = secCheck.sNOTFIXED;
							secCheck.checkSetMsg = resManager.GetString("ChromeNewInstall");
						}
					}
					else
					{
						// This branch writes the get fields in both modes, with error code 2.
						secCheck.checkGetStatus = secCheck.sERROR;
						secCheck.checkGetMsg = string.Format(resManager.GetString("GenericNotFound"), secCheck.checkName);
						secCheck.checkGetResult = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "2");
					}
					break;


				case 3: //Fraud prevention
					strTemp = usrEnv.strUserProfile + "\\Local Settings\\Application Data\\Google\\Chrome\\User Data\\Default\\Preferences";
					strData = ReadFile(strTemp);
					strTemp2 = "\"safebrowsing\"";
					if (strData != "")
					{
						idx = 0;
						idy = 0;
						string strTemp3 = "";
						string strTemp4 = "";
						// The fragment runs from the quoted key to the next comma, so the key must
						// be followed by a comma later in the text. For example, "safebrowsing":
						// true, gives the fragment "safebrowsing": true.
						idx = strData.IndexOf(strTemp2);
						if (idx > 0)
						{
							strTemp3 = strData.Substring(idx);
							idy = strTemp3.IndexOf(",");
							strTemp3 = strTemp3.Substring(0, idy);

							if(bCheck == true)
							{
								// Any occurrence of true in the fragment counts as enabled. In
								// backup mode the state found is saved so that a later restore can
								// write it back.
								if (strTemp3.Contains("true") == true)
								{
									if (bBackup == true)
									{
										secCheck.backupValue = secCheck.BackupRegType("true");
									}
									secCheck.checkGetStatus = secCheck.sINFO;
									secCheck.checkGetMsg = string.Format(resManager.GetString("GenericEnabled"), secCheck.checkName);
								}
								else
								{
									if (bBackup == true)
									{
										secCheck.backupValue = secCheck.BackupRegType("false");
									}
									secCheck.checkGetStatus = secCheck.sWARN;
									secCheck.checkGetMsg = string.Format(resManager.GetString("GenericDisabled"), secCheck.checkName);
								}
							}
							else
							{
								// The file is edited only while no chrome process is running;
								// otherwise the repair is reported as not fixed.
								ps = Process.GetProcessesByName("chrome");
								if (ps.Length != 0)
								{
									secCheck.checkSetStatus = secCheck.sNOTFIXED;
									secCheck.checkSetMsg = string.Format(resManager.GetString("GenericStarted"), secCheck.appName);
								}
								else
								{
									// The target is true, or the saved backup value when
									// restoring. With a backup of false, the fragment's true is
									// replaced, so "safebrowsing": true becomes "safebrowsing":
									// false. With a target of true, false is replaced instead.
									strTemp4 = "true";
									if (bBackup == true)
									{
										strTemp4 = secCheck.backupValue;
									}
									string strNewCookieValue = "";
									if (strTemp4 == "true")
									{
										strNewCookieValue = strTemp3.Replace("false", strTemp4);
									}
									else
									{
										strNewCookieValue = strTemp3.Replace("true", strTemp4);
									}
									// Every copy of the fragment in the text is replaced before
									// the whole file is written back. A failed write reports error
									// code 1 against the application name.
									strData = strData.Replace(strTemp3, strNewCookieValue);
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
										secCheck.checkSetMsg = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.appName, "1");
									}
								}
							}
						}
						else
						{
							// When the key is absent, the setting is reported as enabled in the
							// get fields and as fixed in the set fields.
							secCheck.checkGetStatus = secCheck.sINFO;
							secCheck.checkGetMsg = string.Format(resManager.GetString("GenericEnabled"), secCheck.checkName);
							secCheck.checkSetStatus = secCheck.sFIXED;
							secCheck.checkSetMsg = string.Format(resManager.GetString("GenericEnabled"), secCheck.checkName);
						}
					}
					else
					{
						secCheck.checkGetStatus = secCheck.sERROR;
						secCheck.checkGetMsg = string.Format(resManager.GetString("GenericNotFound"), secCheck.checkName);
						secCheck.checkGetResult = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "3");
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
			// The per-user install under the profile is tried first, then Program Files. An empty
			// version from both paths means Chrome is not detected.
			string strAppPath = "";
			strAppPath = usrEnv.strUserProfile + "\\Local Settings\\Application Data\\Google\\Chrome\\Application\\";
			appVer = GetVersionFromPath(strAppPath + "chrome.exe", 0);
			if(appVer == "")
			{
				strAppPath = usrEnv.strProgramFiles + "\\Google\\Chrome\\Application\\";
				appVer = GetVersionFromPath(strAppPath + "chrome.exe", 0);
			}
			if(appVer == "")
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns the name of the first subdirectory of pathName whose name starts with a digit,
		/// in the order GetDirectories lists them; for example, 12.0 is picked from among Locale
		/// and 12.0. It returns an empty string when no name matches or the directory does not
		/// exist.
		/// </summary>
		private string GetInstallPath(string pathName)
		{
			string installPath = "";

			try
			{
				DirectoryInfo dirInfo = new DirectoryInfo(pathName);
				DirectoryInfo[] dirList = dirInfo.GetDirectories();
				
				foreach(DirectoryInfo subDir in dirList)
				{
					if(char.IsDigit(subDir.Name[0]))
					{
						installPath = subDir.Name;
						break;
					}
				}
			}
			catch (DirectoryNotFoundException)
			{
				installPath = "";
			}

			return installPath;
		}

	}
}
