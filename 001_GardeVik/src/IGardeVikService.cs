using System;
using System.Xml.Serialization;
using System.ServiceModel;

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="IGardeVikService")]
public interface IGardeVikService {
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGardeVikService/KeepAlive", ReplyAction="http://tempuri.org/IGardeVikService/KeepAliveResponse")]
    bool KeepAlive();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGardeVikService/GetCheckList", ReplyAction="http://tempuri.org/IGardeVikService/GetCheckListResponse")]
    GardeVik.SecurityCheck[] GetCheckList();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGardeVikService/StartCheck", ReplyAction="http://tempuri.org/IGardeVikService/StartCheckResponse")]
    GardeVik.SecurityCheck StartCheck(int appID, int checkID);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGardeVikService/StartFix", ReplyAction="http://tempuri.org/IGardeVikService/StartFixResponse")]
    GardeVik.SecurityCheck StartFix(int appID, int checkID);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGardeVikService/StartBackup", ReplyAction="http://tempuri.org/IGardeVikService/StartBackupResponse")]
    GardeVik.SecurityCheck StartBackup(int appID, int checkID);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGardeVikService/GetTotalApp", ReplyAction="http://tempuri.org/IGardeVikService/GetTotalAppResponse")]
    int GetTotalApp();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGardeVikService/GetAppDetected", ReplyAction="http://tempuri.org/IGardeVikService/GetAppDetectedResponse")]
    [System.ServiceModel.ServiceKnownType(typeof(GardeVik.SecurityCheck))]
    [System.ServiceModel.ServiceKnownType(typeof(object[]))]
    [System.ServiceModel.ServiceKnownType(typeof(GardeVik.SecurityCheck[]))]
    object[] GetAppDetected();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGardeVikService/SetStartupReg", ReplyAction="http://tempuri.org/IGardeVikService/SetStartupRegResponse")]
    bool SetStartupReg(string ahLocation, bool bSet);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGardeVikService/SetHKLMValue", ReplyAction="http://tempuri.org/IGardeVikService/SetHKLMValueResponse")]
    [System.ServiceModel.ServiceKnownType(typeof(GardeVik.SecurityCheck))]
    [System.ServiceModel.ServiceKnownType(typeof(object[]))]
    [System.ServiceModel.ServiceKnownType(typeof(GardeVik.SecurityCheck[]))]
    void SetHKLMValue(string keyName, string valueName, object value);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGardeVikService/GetSecChecksNum", ReplyAction="http://tempuri.org/IGardeVikService/GetSecChecksNumResponse")]
    int GetSecChecksNum();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGardeVikService/SetEnv", ReplyAction="http://tempuri.org/IGardeVikService/SetEnvResponse")]
    void SetEnv(string strAppData, string strUserProfile, string strWinDir, string strProgramFiles, string strCommonProgramFiles, string strSID);
}
