/*
 * Reads which Adobe Acrobat Reader versions are installed and offers three checks on them:
 * version, the per-user JavaScript preference and the updater setting. A caller runs each check
 * through StartSecurityCheck in check mode (bCheck true) or fix mode. GetAppVersion runs once in
 * the constructor and fills arVer, which the version check and its fix message read later.
 * CheckJavaScript refills enabledJS each time, and case 2 walks that list right after the call.
 * Results go into the status, message and result fields of the SecurityCheck passed in, and fix
 * mode restores a saved backupValue when bBackup is set.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Collections;

namespace GardeVik
{
	public class AcrobatReaderApp : AppClass
	{
		/// <summary>
		/// One version string per Reader subkey whose executable gave a version, filled at
		/// construction; a Count above 1 adds the multiple-versions note to the version messages.
		/// </summary>
		private ArrayList arVer;
		/// <summary>
		/// One bEnableJS value per Reader subkey in the user's hive, held as a string;
		/// CheckJavaScript rebuilds it on every call.
		/// </summary>
		private ArrayList enabledJS;

		public AcrobatReaderApp(GardeVikUserEnv ahUsrEnv)
		{
			appID = 3;
			appName = "Adobe Acrobat Reader";
			appInfo = resManager.GetString("AcrobatReaderInformation");
			appDetected = false;
			usrEnv = ahUsrEnv;
			// Detection must run before the checks are built, because each SecurityCheck copies
			// appDetected and check 1 later reads arVer.
			appDetected = GetAppVersion();

			// The checkIDs 1 to 3 given here are the cases StartSecurityCheck dispatches on. Only
			// the version check is marked updateManual, since its fix mode just reports that no
			// automatic update exists.
			SecurityCheck item = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
			item.checkID = 1;
			item.checkName = resManager.GetString("GenericCheckVersion");
			item.updateManual = true;
			securityChecks.Add(item);

			item = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
			item.checkID=2;
			item.checkName=resManager.GetString("AcrobatReaderCheckJavaScript");
			securityChecks.Add(item);

			item = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
			item.checkID=3;
			item.checkName=resManager.GetString("GenericCheckUpdater");
			securityChecks.Add(item);

			iSecChecks = securityChecks.Count;
		}

		public override SecurityCheck StartSecurityCheck(SecurityCheck secCheck, bool bCheck, bool bBackup)
		{
			secCheck.Timestamp();
			// When Reader was not detected, every check reports error code "1" on the side that
			// was asked for (get fields when checking, set fields when fixing) and never touches
			// the registry.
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

			int checkID = secCheck.checkID;
			switch (checkID)
			{
				case 1:	// Version check
					{
						if (bCheck)
						{
							CheckAppVersion(secCheck);
						}
						else
						{
							secCheck.checkSetStatus = secCheck.sNOTFIXED;
							secCheck.checkSetMsg = string.Format(resManager.GetString("GenericNoAutomaticUpdate"), secCheck.appName);
							// With several installed versions, the fix message also points the
							// user at each of them.
							if (arVer.Count > 1)
							{
								secCheck.checkSetMsg = secCheck.checkSetMsg + " - " + string.Format(resManager.GetString("GenericVersionFixMulti"), secCheck.appName);
							}
						}
					break;
					}
				case 2: // BEnableJS
					{
						if (bCheck)
						{
							if (CheckJavaScript())
							{
								// disabledJS turns true if any subkey holds "0". With bBackup each
								// value in turn goes through BackupRegType, so backupValue keeps
								// the last one. Example: enabledJS ["1","0"] gives INFO
								// "disabled", then Count 2 > 1 overrides the status to WARN and
								// appends the multi-version note.
								bool disabledJS = false;
								foreach (string vEnabledJS in enabledJS)
								{
									if (bBackup)
									{
										secCheck.backupValue = secCheck.BackupRegType(vEnabledJS);
									}

									if (vEnabledJS == "0")
									{
										disabledJS = true;
									}
								}

								if (disabledJS)
								{
									secCheck.checkGetStatus = secCheck.sINFO;
									secCheck.checkGetMsg = string.Format(resManager.GetString("GenericDisabled"), secCheck.checkName);
								}
								else
								{
									secCheck.checkGetStatus = secCheck.sWARN;
									secCheck.checkGetMsg = string.Format(resManager.GetString("GenericEnabled"), secCheck.checkName);
								}
								if (enabledJS.Count > 1)
								{
									secCheck.checkGetStatus = secCheck.sWARN;
									secCheck.checkGetMsg = secCheck.checkGetMsg + " - " + string.Format(resManager.GetString("GenericVersionMulti"), secCheck.appName);
								}
							}
							else
							{
								secCheck.checkGetStatus = secCheck.sERROR;
								secCheck.checkGetMsg = string.Format(resManager.GetString("GenericNotFound"), secCheck.checkName);
								secCheck.checkGetResult = string.Format(resManager.GetString("GenericErrorMsg"), secCheck.checkName, "2");
							}
						}
						else
						{
							FixJavaScript(secCheck, bBackup);
						}
						break;
					}
				case 3:	// Updater
					{
						if (bCheck)
						{
							CheckUpdater(secCheck, bBackup);
						}
						else
						{
							FixUpdater(secCheck, bBackup);
						}
						break;
					}
			}
			return secCheck;
		}

		/// <summary>
		/// For each subkey of the Reader key, reads Installer\Path and takes the version of
		/// Reader\AcroRd32.exe under it. If that gives "", falls back to the default value of
		/// InstallPath plus \AcroRd32.exe, and skips the subkey when InstallPath is missing.
		/// </summary>
		private bool GetAppVersion()
		{
			bool bFound = false;
			string regValue = "";
			arVer = new ArrayList();

			RegistryKey appKey = OpenSubKey(@"SOFTWARE\Adobe\Acrobat Reader\");
			if (appKey == null)
			{
				return false;
			}

			foreach (string embeddedkey in appKey.GetSubKeyNames() )
			{
				RegistryKey embeddedKey = appKey.OpenSubKey(embeddedkey + @"\Installer\");
				
				if (embeddedKey != null)
				{
					regValue = System.Convert.ToString(embeddedKey.GetValue("Path"));
					embeddedKey.Close();
					string exVer = GetVersionFromPath(regValue+@"Reader\AcroRd32.exe",0);
					
					if (exVer == "")
					{
						embeddedKey = appKey.OpenSubKey(embeddedkey + @"\InstallPath\");
						if (embeddedKey == null)
						{
							continue;
						}
						regValue = System.Convert.ToString(embeddedKey.GetValue(""));
						embeddedKey.Close();
						exVer = GetVersionFromPath(regValue+@"\AcroRd32.exe",0);
					}

					if ( exVer != "")
					{
						arVer.Add(exVer);
					}
					// Set even when neither path gave a version, so detection succeeds once any
					// subkey has an Installer key, and arVer may then be empty.
					bFound = true;
				}
			}
			appKey.Close();
			return bFound;
		}

		private bool CheckAppVersion(SecurityCheck item)
		{
			bool bFound = false;

			string sRegValue = "";
			// checkGetResult ends up as the last entry of arVer, and only that one is compared
			// below, while sRegValue collects all of them for the message. Example: arVer
			// ["9.0","10.1"] gives result "10.1" and sRegValue "9.0 10.1 ".
			foreach (string sArVer in arVer)
			{
				item.checkGetResult = sArVer;
				sRegValue += sArVer + " ";
			}
			string maxVer = resManager.GetString("_AcrobatReaderVersion_");
			// The maximum comes from the resource _AcrobatReaderVersion_; an exact string match
			// counts as up to date without calling CheckBestVer.
			if ((maxVer == item.checkGetResult)||(CheckBestVer(item.checkGetResult, maxVer)))
			{

				item.checkGetStatus = item.sINFO;
				item.checkGetMsg = string.Format(resManager.GetString("GenericUpToDate"), item.appName);
				bFound = true;
			}
			else
			{
				item.checkGetStatus = item.sWARN;
				item.checkGetMsg = string.Format(resManager.GetString("GenericNotUpToDate"), item.appName, maxVer);
				bFound = false;
			}

			if (arVer.Count > 1)
			{
				item.checkGetStatus = item.sWARN;
				item.checkGetMsg = item.checkGetMsg + " - " + string.Format(resManager.GetString("GenericVersionMulti"), item.appName) + " [" + sRegValue + "]";
			}
			return bFound;
		}

		private bool CheckJavaScript()
		{
			bool bFound = false;

			enabledJS = new ArrayList();
			// Opens HKEY_USERS under the target user's SID, so it reads that user's preferences
			// rather than those of the running process.
			RegistryKey hiveBase = Registry.Users.OpenSubKey(usrEnv.strSID);
			
			RegistryKey appKey = hiveBase.OpenSubKey(@"SOFTWARE\Adobe\Acrobat Reader\");
			if (appKey == null)
			{
				return false;
			}

			foreach (string embeddedkey in appKey.GetSubKeyNames() )
			{
				RegistryKey embeddedKey = appKey.OpenSubKey(embeddedkey + @"\JSPrefs\");
				if (embeddedKey == null)
				{
					// A subkey without JSPrefs is recorded as "1", which counts as enabled.
					enabledJS.Add("1");
				}
				else
				{
					enabledJS.Add(System.Convert.ToString(embeddedKey.GetValue("bEnableJS")));
				}
				bFound = true;
			}
			return bFound;
		}

		/// <summary>
		/// Writes bEnableJS into every Reader subkey of the user's hive, creating JSPrefs where it
		/// is absent. Without bBackup the value is 0; with bBackup it is backupValue converted to
		/// int. Status is set inside the loop, so if there are no subkeys the set fields keep their
		/// earlier values.
		/// </summary>
		private void FixJavaScript(SecurityCheck item, bool bBackup)
		{
			int regValue = 0;
			if (bBackup)
			{
				regValue = System.Convert.ToInt32(item.backupValue);
			}

			enabledJS = new ArrayList();
			RegistryKey hiveBase = Registry.Users.OpenSubKey(usrEnv.strSID, true);
			
			RegistryKey appKey = hiveBase.OpenSubKey(@"SOFTWARE\Adobe\Acrobat Reader\", true);
			if (appKey == null)
			{
				item.checkSetStatus = item.sERROR;
				item.checkSetMsg = string.Format(resManager.GetString("GenericNotFound"), item.checkName);
				item.checkSetResult = string.Format(resManager.GetString("GenericErrorMsg"), item.checkName, "3");
				return;
			}

			foreach (string embeddedkey in appKey.GetSubKeyNames() )
			{
				RegistryKey embeddedKey = appKey.OpenSubKey(embeddedkey + @"\JSPrefs\", true);
				if (embeddedKey == null)
				{
					embeddedKey = appKey.CreateSubKey(embeddedkey + @"\JSPrefs\");
				}
				embeddedKey.SetValue("bEnableJS", regValue);
				if (bBackup)
				{
					item.checkSetStatus = item.sRESTORED;
					item.checkSetMsg = "";
				}
				else
				{
					item.checkSetStatus = item.sFIXED;
					item.checkSetMsg = string.Format(resManager.GetString("GenericDisabled"), item.checkName);
				}
			}
		}

		private void CheckUpdater(SecurityCheck item, bool bBackup)
		{
			string regValue = "";

			// A missing ARM key is reported as code 9. Below, iCheckReader is preferred and iCheck
			// is the fallback. Convert.ToString of an absent value gives "", so "" after both
			// reads means neither exists, reported as code 10.
			RegistryKey appKey = OpenSubKey(@"SOFTWARE\Adobe\Adobe ARM\1.0\ARM\");
			if (appKey == null)
			{
				item.checkGetStatus = item.sERROR;
				item.checkGetMsg = string.Format(resManager.GetString("GenericNotFound"), item.checkName);
				item.checkGetResult = string.Format(resManager.GetString("GenericErrorMsg"), item.checkName, "9");
				return;
			}

			regValue = System.Convert.ToString(appKey.GetValue("iCheckReader"));
			if (regValue == "")
			{
				regValue = System.Convert.ToString(appKey.GetValue("iCheck"));
			}
			appKey.Close();
			if (regValue == "")
			{
				item.checkGetStatus = item.sERROR;
				item.checkGetMsg = string.Format(resManager.GetString("GenericNotFound"), item.checkName);
				item.checkGetResult = string.Format(resManager.GetString("GenericErrorMsg"), item.checkName, "10");
				return;
			}


			// The backup is taken before the comparison, so the original value is saved whether or
			// not it already equals "3".
			if (bBackup)
			{
				item.backupValue = item.BackupRegType(regValue);
			}

			// Only the string "3" counts as enabled (INFO); any other value gives WARN.
			if (regValue == "3")
			{
				item.checkGetStatus = item.sINFO;
				item.checkGetMsg = string.Format(resManager.GetString("GenericEnabled"), item.checkName);
				return;
			}
			else
			{
				item.checkGetStatus = item.sWARN;
				item.checkGetMsg = string.Format(resManager.GetString("GenericDisabled"), item.checkName);
			}
		}

		private void FixUpdater(SecurityCheck item, bool bBackup)
		{
			// Writes 3, or the restored backupValue, to both iCheck and iCheckReader, so whichever
			// one CheckUpdater reads first matches afterwards.
			int regValue = 3;
			if (bBackup)
			{
				regValue = System.Convert.ToInt32(item.backupValue);
			}

			RegistryKey appKey = OpenSubKey(@"SOFTWARE\Adobe\Adobe ARM\1.0\ARM\");
			if (appKey == null)
			{
				item.checkSetStatus = item.sERROR;
				item.checkSetMsg = string.Format(resManager.GetString("GenericNotFound"), item.checkName);
				item.checkSetResult = string.Format(resManager.GetString("GenericErrorMsg"), item.checkName, "9");
				return;
			}

			appKey.SetValue("iCheck", regValue);
			appKey.SetValue("iCheckReader", regValue);
			appKey.Close();

			if (bBackup)
			{
				item.checkSetStatus = item.sRESTORED;
				item.checkSetMsg = "";
			}
			else
			{
				item.checkSetStatus = item.sFIXED;
				item.checkSetMsg = string.Format(resManager.GetString("GenericEnabled"), item.checkName);
			}
		}
	}
}
