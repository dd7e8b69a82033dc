/*
 * Checks Internet Explorer: one version check plus one check per row of ieSettings, a table of
 * zone 3 values in the user's Internet Settings. The constructor builds the table, then creates
 * one SecurityCheck per row with checkID 2 + row index; StartSecurityCheck sends every ID other
 * than 1 to the settings methods, which map the ID back to its row via checkID - 2. Check mode
 * reads the value from the user's hive under their SID and compares it to the expected value. Fix
 * mode writes the expected value, or the backed-up one when restoring. appDetected is fixed to
 * true, so no check is skipped as not found.
 */
using Microsoft.Win32;
using System.Collections;

namespace GardeVik
{
	public class InternetExplorerApp : AppClass
	{
		/// <summary>
		/// Each row is an ArrayList of [int expected value, string registry value name, label
		/// text]. Row order fixes the checkIDs, so inserting a row shifts the IDs of every row
		/// after it.
		/// </summary>
		public ArrayList ieSettings;

		public InternetExplorerApp(GardeVikUserEnv ahUsrEnv)
		{
			appID = 2;
			appName = "Microsoft Internet Explorer";
			appInfo = resManager.GetString("WindowsInformation");
			appDetected = true;
			usrEnv = ahUsrEnv;

			SecurityCheck item = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
			item.checkID = 1;
			item.checkName = resManager.GetString("GenericCheckVersion");
			item.updateManual = true;
			securityChecks.Add(item);

			ieSettings = new ArrayList();
			ArrayList ie = new ArrayList();
			ie.Add(3);
			ie.Add("1208");
			ie.Add(resManager.GetString("InternetExplorerSetting1208"));
			ieSettings.Add(ie);

			ie = new ArrayList();
			ie.Add(3);
			ie.Add("1209");
			ie.Add(resManager.GetString("InternetExplorerSetting1209"));
			ieSettings.Add(ie);

			ie = new ArrayList();
			ie.Add(3);
			ie.Add("1201");
			ie.Add(resManager.GetString("InternetExplorerSetting1201"));
			ieSettings.Add(ie);

			ie = new ArrayList();
			ie.Add(3);
			ie.Add("1004");
			ie.Add(resManager.GetString("InternetExplorerSetting1004"));
			ieSettings.Add(ie);

			ie = new ArrayList();
			ie.Add(3);
			ie.Add("1001");
			ie.Add(resManager.GetString("InternetExplorerSetting1001"));
			ieSettings.Add(ie);

			ie = new ArrayList();
			ie.Add(0);
			ie.Add("2201");
			ie.Add(resManager.GetString("InternetExplorerSetting2201"));
			ieSettings.Add(ie);

			ie = new ArrayList();
			ie.Add(3);
			ie.Add("1804");
			ie.Add(resManager.GetString("InternetExplorerSetting1804"));
			ieSettings.Add(ie);

			ie = new ArrayList();
			ie.Add(3);
			ie.Add("1607");
			ie.Add(resManager.GetString("InternetExplorerSetting1607"));
			ieSettings.Add(ie);

			ie = new ArrayList();
			ie.Add(0);
			ie.Add("2100");
			ie.Add(resManager.GetString("InternetExplorerSetting2100"));
			ieSettings.Add(ie);

			ie = new ArrayList();
			ie.Add(0);
			ie.Add("2301");
			ie.Add(resManager.GetString("InternetExplorerSetting2301"));
			ieSettings.Add(ie);

                        ie = new ArrayList();
                        ie.Add(3);
                        ie.Add("1407");
			ie.Add(resManager.GetString("InternetExplorerSetting1407"));
                        ieSettings.Add(ie);

                        ie = new ArrayList();
                        ie.Add(0);
                        ie.Add("2200");
			ie.Add(resManager.GetString("InternetExplorerSetting2200"));
                        ieSettings.Add(ie);

			// Row i becomes checkID 2 + i. Example: "1208" at index 0 is checkID 2, and "2200" at
			// index 11 is checkID 13.
			for (int i = 0; i < ieSettings.Count; i++)
			{
				item = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
				item.checkID = 2 + i;
				ie = (ArrayList)ieSettings[i];
				item.checkName = resManager.GetString("GenericCheckSecuritySettings") + " [" + ie[2] + "]";
				securityChecks.Add(item);
			}

			iSecChecks = securityChecks.Count;
		}

		public override SecurityCheck StartSecurityCheck(SecurityCheck secCheck, bool bCheck, bool bBackup)
		{
			secCheck.Timestamp();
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
						}
					break;
					}
				default:	// Security settings
					{
						if (bCheck)
						{
							CheckSettings(secCheck, bBackup);
						}
						else
						{
							FixSettings(secCheck, bBackup);
						}
					break;
					}
			}
			return secCheck;
		}

		/// <summary>
		/// Reads Version from the machine-wide Internet Explorer key and compares only its first
		/// character to a threshold from the resources. OS major version 6 uses
		/// _InternetExplorerVersion2_ and any other major version uses _InternetExplorerVersion_.
		/// Example: "8.0.6001" is compared as "8".
		/// </summary>
		private void CheckAppVersion(SecurityCheck item)
		{
			string sieVer = "";
			string maxVer = "";
			string maxVer2 = "";

			System.OperatingSystem osInfo = System.Environment.OSVersion;

			RegistryKey appKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer\");
			if (appKey == null)
			{
				item.checkGetStatus = item.sERROR;
				item.checkGetMsg = string.Format(resManager.GetString("GenericNotFound"), item.checkName);
				item.checkGetResult = string.Format(resManager.GetString("GenericErrorMsg"), item.checkName, "1");
				return;
			}

			sieVer = System.Convert.ToString(appKey.GetValue("Version"));
			appKey.Close();
			maxVer = resManager.GetString("_InternetExplorerVersion_");
			maxVer2 = resManager.GetString("_InternetExplorerVersion2_");

			string tmpS = "";
			bool describeS = false;
			if (osInfo.Version.Major == 6)
			{
				if (!CheckBestVer(sieVer.Substring(0,1), maxVer2))
				{
					describeS = true;
					tmpS = maxVer2;
				}
			}
			else if (!CheckBestVer(sieVer.Substring(0,1), maxVer))
			{
				describeS = true;
				tmpS = maxVer;
			}

			// The raw version string becomes checkGetResult on both branches; tmpS only feeds the
			// not-up-to-date message.
			if (!describeS)
			{
				item.checkGetStatus = item.sINFO;
				item.checkGetResult = sieVer;
				item.checkGetMsg = string.Format(resManager.GetString("GenericUpToDate"), item.appName);
			}
			else
			{
				item.checkGetStatus = item.sWARN;
				item.checkGetResult = sieVer;
				item.checkGetMsg = string.Format(resManager.GetString("GenericNotUpToDate"), item.appName, tmpS);
			}
			
			item.checkGetResult = sieVer;
		}

		private void CheckSettings(SecurityCheck item, bool bBackup)
		{
			// The zone key is read from the target user's hive under HKEY_USERS, not from the
			// running process's own hive.
			RegistryKey zoneKeyBase = Registry.Users.OpenSubKey(usrEnv.strSID);
			RegistryKey zoneKey = zoneKeyBase.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\3\");
			zoneKeyBase.Close();

			if (zoneKey == null)
			{
				item.checkGetStatus = item.sERROR;
				item.checkGetMsg = string.Format(resManager.GetString("GenericNotFound"), item.checkName);
				item.checkGetResult = string.Format(resManager.GetString("GenericErrorMsg"), item.checkName, "1");
				return;
			}

			if (item.checkID-1 > ieSettings.Count)
			{
				item.checkGetStatus = item.sERROR;
				item.checkGetMsg = string.Format(resManager.GetString("GenericNotFound"), item.checkName);
				item.checkGetResult = string.Format(resManager.GetString("GenericErrorMsg"), item.checkName, "2");
				return;
			}

			// The row index follows from the constructor's numbering, checkID - 2.
			ArrayList ie = (ArrayList)ieSettings[item.checkID-2];
			string regValue = System.Convert.ToString(zoneKey.GetValue(System.Convert.ToString(ie[1])));
			zoneKey.Close();

			// Convert.ToString of an absent value gives "", so "" means the value name does not
			// exist in the zone key, reported as code 3.
			if (regValue == "")
			{
				item.checkGetStatus = item.sERROR;
				item.checkGetMsg = string.Format(resManager.GetString("GenericNotFound"), item.checkName);
				item.checkGetResult = string.Format(resManager.GetString("GenericErrorMsg"), item.checkName, "3");
				return;
			}

			if (bBackup)
			{
				item.backupValue = item.BackupRegType(regValue.ToString());
			}

			// Compares string forms. Example: a stored DWORD 0 becomes "0", the expected 3 becomes
			// "3", so the status is WARN.
			if (regValue != System.Convert.ToString(ie[0]))
			{
				item.checkGetStatus = item.sWARN;
			}
			else
			{
				item.checkGetStatus = item.sINFO;
			}

			// The message is chosen by the value actually found: 0, 1 and 3 each have their own
			// text, and any other number uses Msg4.
			switch (System.Convert.ToInt32(regValue))
			{
				case 0:
					item.checkGetMsg = string.Format(resManager.GetString("InternetExplorerSettingsMsg1"), System.Convert.ToString(ie[2]));
					break;
				case 1:
					item.checkGetMsg = string.Format(resManager.GetString("InternetExplorerSettingsMsg2"), System.Convert.ToString(ie[2]));
					break;
				case 3:
					item.checkGetMsg = string.Format(resManager.GetString("InternetExplorerSettingsMsg3"), System.Convert.ToString(ie[2]));
					break;
				default:
					item.checkGetMsg = string.Format(resManager.GetString("InternetExplorerSettingsMsg4"), System.Convert.ToString(ie[2]));
					break;
			}
		}

		private void FixSettings(SecurityCheck item, bool bBackup)
		{
			int regValue = 0;
			// Failures in fix mode are reported through the checkGet fields, as in CheckSettings.
			RegistryKey zoneKeyBase = Registry.Users.OpenSubKey(usrEnv.strSID);
			RegistryKey zoneKey = zoneKeyBase.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\3\", true);
			zoneKeyBase.Close();

			if (zoneKey == null)
			{
				item.checkGetStatus = item.sERROR;
				item.checkGetMsg = string.Format(resManager.GetString("GenericNotFound"), item.checkName);
				item.checkGetResult = string.Format(resManager.GetString("GenericErrorMsg"), item.checkName, "1");
				return;
			}

            		if (item.checkID-1 > ieSettings.Count)
			{
				item.checkGetStatus = item.sERROR;
				item.checkGetMsg = string.Format(resManager.GetString("GenericNotFound"), item.checkName);
				item.checkGetResult = string.Format(resManager.GetString("GenericErrorMsg"), item.checkName, "2");
				return;
			}

			ArrayList ie = (ArrayList)ieSettings[item.checkID-2];
			// The expected value from the row is written unless bBackup replaces it with the saved
			// backupValue.
			regValue = System.Convert.ToInt32(ie[0]);

			if (bBackup)
			{
				regValue = System.Convert.ToInt32(item.backupValue);
			}

			zoneKey.SetValue(System.Convert.ToString(ie[1]), regValue);
			zoneKey.Close();

			// The message is built from the expected value ie[0], not from the value written; on
			// restore it is then cleared below.
			switch (System.Convert.ToInt32(ie[0]))
			{
				case 0:
					item.checkSetMsg = string.Format(resManager.GetString("InternetExplorerSettingsMsg1"), System.Convert.ToString(ie[2]));
					break;
				case 1:
					item.checkSetMsg = string.Format(resManager.GetString("InternetExplorerSettingsMsg2"), System.Convert.ToString(ie[2]));
					break;
				case 3:
					item.checkSetMsg = string.Format(resManager.GetString("InternetExplorerSettingsMsg3"), System.Convert.ToString(ie[2]));
					break;
				default:
					item.checkSetMsg = string.Format(resManager.GetString("InternetExplorerSettingsMsg4"), System.Convert.ToString(ie[2]));
					break;
			}

			item.checkSetStatus = item.sFIXED;
			if (bBackup)
			{
				item.checkSetStatus = item.sRESTORED;
				item.checkSetMsg = "";
			}
		}
	}

}
