/*
 * Models Windows Presentation Foundation as a single version check. The constructor reads the
 * version of a WPF library in the .NET Framework v3.5 folder of the Windows directory.
 * StartSecurityCheck compares that version with a reference version from resources and warns when
 * neither equality nor CheckBestVer accepts it. Set mode never updates anything.
 */
using System;
using System.Management;

namespace GardeVik
{
	public class MSPresFoundApp : AppClass
	{
		/// <summary>
		/// Installed version cut down to its first word by GetAppVersion; it stays empty until a
		/// version is found.
		/// </summary>
		private string appVer = "";

		/// <summary>
		/// Create an instance of MSPresFoundApp object
		/// </summary>
		/// <param name="ahUsrEnv">Gardevik user environment</param>
		public MSPresFoundApp(GardeVikUserEnv ahUsrEnv)
		{
			appID = 16;
			appName = "Microsoft Windows Presentation Foundation";
			appInfo = resManager.GetString("WindowsInformation");
			appDetected = false;
			usrEnv = ahUsrEnv;
			appDetected = GetAppVersion();

			SecurityCheck secChk = new SecurityCheck(appID, appName, appInfo, appDetected, usrEnv);
			secChk.checkID = 1;
			secChk.checkName = resManager.GetString("GenericCheckVersion");
			secChk.updateManual = true;
			securityChecks.Add(secChk);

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

			// An undetected install fails with error code 1. The error goes to the get fields when
			// checking and to the set fields when repairing.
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
						strRegValue = resManager.GetString("_MSPresFoundVersion_");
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
						// Set mode cannot update the framework, so it always reports not fixed.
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
			int idx = 0;
			string strFile = usrEnv.strWinDir + "\\Microsoft.NET\\Framework\\v3.5\\Windows Presentation Foundation\\NPWPF.dll";
			string strLocalValue = GetVersionFromPath(strFile, 0);

			// An empty version means the file was not found or had no version, so WPF counts as
			// not installed.
			if (strLocalValue == "")
			{
				return false;
			}

			// Only the text before the first space is kept, so 3.0.1 extra becomes 3.0.1. A value
			// with no space is kept whole, because idx then falls back to the full length.
			idx = strLocalValue.IndexOf(" ");
			if(idx < 0)
			{
				idx = strLocalValue.Length;
			}
			strLocalValue = strLocalValue.Substring(0, idx);
			appVer = strLocalValue;

			return true;
		}
	}
}
