using System;

namespace GardeVik
{
	/// <summary>
	/// Safari has only the version check; there are no configuration settings to inspect or repair.
	/// </summary>
	public class SafariApp : AppClass
	{
		private string appVer = "";

		/// <summary>
		/// Create an instance of SafariApp object
		/// </summary>
		/// <param name="ahUsrEnv">Gardevik user environment</param>
		public SafariApp(GardeVikUserEnv ahUsrEnv)
		{
			appID = 15;
			appName = "Apple Safari";
			appInfo = resManager.GetString("SafariInformation");
			appDetected = false;
			usrEnv = ahUsrEnv;
			appDetected = GetAppVersion();

			SecurityCheck secChk = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
			secChk.checkID = 1;
			secChk.checkName = resManager.GetString("GenericCheckVersion");
			secChk.updateManual = true;
			securityChecks.Add(secChk);

			// iSecChecks must equal the number of checks added above, here one.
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
			string strRegValue = "";

			// Without a detected installation the check reports an error and returns before the
			// version is compared.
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
						strRegValue = resManager.GetString("_SafariVersion_");
						// Matching strings count as current; otherwise CheckBestVer decides
						// whether the installed version is at least the published one.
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
						secCheck.checkSetStatus = secCheck.sNOTFIXED;
						secCheck.checkSetMsg = string.Format(resManager.GetString("GenericNoAutomaticUpdate"), secCheck.appName);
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
			bool bInstalled = false;

			// The installed version comes from the Version value of the Safari registry key.
			Microsoft.Win32.RegistryKey rk = OpenSubKey("SOFTWARE\\Apple Computer, Inc.\\Safari\\");
			if (rk == null)
			{
				return false;
			}

			// Convert.ToString turns a missing value into "", which is then treated as not
			// installed.
			appVer = Convert.ToString(rk.GetValue("Version"));
			if (appVer != "")
			{
				bInstalled = true;
			}

			return bInstalled;
		}
	}
}
