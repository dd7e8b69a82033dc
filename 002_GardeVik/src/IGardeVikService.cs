/*
 * Declares the WCF contract that the service host exposes: a liveness call, listing security
 * checks and running a check, fix or backup for an application ID and check ID, counts of
 * applications and checks, setters for a startup entry and an HKLM value, and SetEnv, which passes
 * the caller's folder paths and SID to the service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;

namespace GardeVik
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [ServiceContract]
    public interface IGardeVikService
    {
        [OperationContract]
        bool KeepAlive();

        [OperationContract]
        List<SecurityCheck> GetCheckList();

        [OperationContract]
        SecurityCheck StartCheck(Int32 appID, Int32 checkID);

        [OperationContract]
        SecurityCheck StartFix(Int32 appID, Int32 checkID);

        [OperationContract]
        SecurityCheck StartBackup(Int32 appID, Int32 checkID);

        [OperationContract]
        Int32 GetTotalApp();

        [OperationContract]
        ArrayList GetAppDetected();

        [OperationContract]
        Boolean SetStartupReg(string ahLocation, Boolean bSet);

        [OperationContract]
        void SetHKLMValue(string keyName, string valueName, object value);

        [OperationContract]
        Int32 GetSecChecksNum();

        [OperationContract]
        void SetEnv(String strAppData, String strUserProfile, string strWinDir, string strProgramFiles, string strCommonProgramFiles, string strSID);
    }
}
