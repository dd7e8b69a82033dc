[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
public class GardeVikServiceClient : System.ServiceModel.ClientBase<IGardeVikService>, IGardeVikService {

    public GardeVikServiceClient() {
    }

    public GardeVikServiceClient(string endpointConfigurationName) : 
            base(endpointConfigurationName) {
    }

    public GardeVikServiceClient(string endpointConfigurationName, string remoteAddress) : 
            base(endpointConfigurationName, remoteAddress) {
    }

    public GardeVikServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(endpointConfigurationName, remoteAddress) {
    }

    public GardeVikServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(binding, remoteAddress) {
    }

    public bool KeepAlive() {
        return base.Channel.KeepAlive();
    }

    public GardeVik.SecurityCheck[] GetCheckList() {
        return base.Channel.GetCheckList();
    }
    
    public GardeVik.SecurityCheck StartCheck(int appID, int checkID) {
        return base.Channel.StartCheck(appID, checkID);
    }
    
    public GardeVik.SecurityCheck StartFix(int appID, int checkID) {
        return base.Channel.StartFix(appID, checkID);
    }
    
    public GardeVik.SecurityCheck StartBackup(int appID, int checkID) {
        return base.Channel.StartBackup(appID, checkID);
    }
    
    public int GetTotalApp() {
        return base.Channel.GetTotalApp();
    }
    
    public object[] GetAppDetected() {
        return base.Channel.GetAppDetected();
    }
    
    public bool SetStartupReg(string ahLocation, bool bSet) {
        return base.Channel.SetStartupReg(ahLocation, bSet);
    }
    
    public void SetHKLMValue(string keyName, string valueName, object value) {
        base.Channel.SetHKLMValue(keyName, valueName, value);
    }
    
    public int GetSecChecksNum() {
        return base.Channel.GetSecChecksNum();
    }

    public void SetEnv(string strAppData, string strUserProfile, 
        string strWinDir, string strProgramFiles, 
        string strCommonProgramFiles, string strSID) {
        base.Channel.SetEnv(strAppData, strUserProfile, strWinDir, strProgramFiles, 
            strCommonProgramFiles, strSID);
    }
}
