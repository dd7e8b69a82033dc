namespace GardeVik {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GardeVik.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AH_DASHBOARD {
            get {
                return ResourceManager.GetString("AH_DASHBOARD", resourceCulture);
            }
        }
        
        internal static string AH_MAIN {
            get {
                return ResourceManager.GetString("AH_MAIN", resourceCulture);
            }
        }
        
        internal static string AH_MAIN_INFO {
            get {
                return ResourceManager.GetString("AH_MAIN_INFO", resourceCulture);
            }
        }
        
        internal static string AH_MAIN_INFO_IMG {
            get {
                return ResourceManager.GetString("AH_MAIN_INFO_IMG", resourceCulture);
            }
        }
        
        internal static string AH_MAINTENANCE {
            get {
                return ResourceManager.GetString("AH_MAINTENANCE", resourceCulture);
            }
        }
        
        internal static string AH_MAINTENANCE_EXP {
            get {
                return ResourceManager.GetString("AH_MAINTENANCE_EXP", resourceCulture);
            }
        }
        
        internal static string AH_MAINTENANCE_EXP_2 {
            get {
                return ResourceManager.GetString("AH_MAINTENANCE_EXP_2", resourceCulture);
            }
        }
        
        internal static string AH_MENU {
            get {
                return ResourceManager.GetString("AH_MENU", resourceCulture);
            }
        }
        
        internal static string AH_REGISTER {
            get {
                return ResourceManager.GetString("AH_REGISTER", resourceCulture);
            }
        }
        
        internal static string AH_SCAN {
            get {
                return ResourceManager.GetString("AH_SCAN", resourceCulture);
            }
        }
        
        internal static string AH_SCAN_INSTALL {
            get {
                return ResourceManager.GetString("AH_SCAN_INSTALL", resourceCulture);
            }
        }
        
        internal static string AH_SETTINGS {
            get {
                return ResourceManager.GetString("AH_SETTINGS", resourceCulture);
            }
        }
        
        internal static string AH_STATUS_GREEN {
            get {
                return ResourceManager.GetString("AH_STATUS_GREEN", resourceCulture);
            }
        }
        
        internal static string AH_STATUS_ORANGE {
            get {
                return ResourceManager.GetString("AH_STATUS_ORANGE", resourceCulture);
            }
        }
        
        internal static string AH_STATUS_RED {
            get {
                return ResourceManager.GetString("AH_STATUS_RED", resourceCulture);
            }
        }
        
        internal static string GARDEVIK_STARTED {
            get {
                return ResourceManager.GetString("GARDEVIK_STARTED", resourceCulture);
            }
        }
        
        internal static string AUTO_SCAN_UPDATE {
            get {
                return ResourceManager.GetString("AUTO_SCAN_UPDATE", resourceCulture);
            }
        }
        
        internal static string AUTO_UPDATE_DATE {
            get {
                return ResourceManager.GetString("AUTO_UPDATE_DATE", resourceCulture);
            }
        }
        
        internal static string EXPIR_ALERT {
            get {
                return ResourceManager.GetString("EXPIR_ALERT", resourceCulture);
            }
        }
        
        internal static string EXPIRED_ALERT {
            get {
                return ResourceManager.GetString("EXPIRED_ALERT", resourceCulture);
            }
        }
        
        internal static string FIX_PROGRESS {
            get {
                return ResourceManager.GetString("FIX_PROGRESS", resourceCulture);
            }
        }
        
        internal static string INFO_CLICKHERE {
            get {
                return ResourceManager.GetString("INFO_CLICKHERE", resourceCulture);
            }
        }
        
        internal static string INFO_ERROR {
            get {
                return ResourceManager.GetString("INFO_ERROR", resourceCulture);
            }
        }
        
        internal static string INFO_URL {
            get {
                return ResourceManager.GetString("INFO_URL", resourceCulture);
            }
        }
        
        internal static string MENU_BUYONLINE {
            get {
                return ResourceManager.GetString("MENU_BUYONLINE", resourceCulture);
            }
        }
        
        internal static string MENU_EXIT {
            get {
                return ResourceManager.GetString("MENU_EXIT", resourceCulture);
            }
        }
        
        internal static string MENU_ONLINEHELP {
            get {
                return ResourceManager.GetString("MENU_ONLINEHELP", resourceCulture);
            }
        }
        
        internal static string MENU_OPEN {
            get {
                return ResourceManager.GetString("MENU_OPEN", resourceCulture);
            }
        }
        
        internal static string MENU_UPDATE {
            get {
                return ResourceManager.GetString("MENU_UPDATE", resourceCulture);
            }
        }
        
        internal static string MENU_URL_BUYONLINE {
            get {
                return ResourceManager.GetString("MENU_URL_BUYONLINE", resourceCulture);
            }
        }
        
        internal static string MENU_URL_ONLINEHELP {
            get {
                return ResourceManager.GetString("MENU_URL_ONLINEHELP", resourceCulture);
            }
        }
        
        internal static string MENU_URL_WEBSITE {
            get {
                return ResourceManager.GetString("MENU_URL_WEBSITE", resourceCulture);
            }
        }
        
        internal static string MENU_WEBSITE {
            get {
                return ResourceManager.GetString("MENU_WEBSITE", resourceCulture);
            }
        }
        
        internal static string NOBACKUP_INFO {
            get {
                return ResourceManager.GetString("NOBACKUP_INFO", resourceCulture);
            }
        }
        
        internal static string NOTIFY_NAME {
            get {
                return ResourceManager.GetString("NOTIFY_NAME", resourceCulture);
            }
        }
        
        internal static string REGISTER_ERROR_1 {
            get {
                return ResourceManager.GetString("REGISTER_ERROR_1", resourceCulture);
            }
        }
        
        internal static string REGISTER_ERROR_2 {
            get {
                return ResourceManager.GetString("REGISTER_ERROR_2", resourceCulture);
            }
        }
        
        internal static string REGISTER_OK {
            get {
                return ResourceManager.GetString("REGISTER_OK", resourceCulture);
            }
        }
        
        internal static string RESTORE_PROGRESS {
            get {
                return ResourceManager.GetString("RESTORE_PROGRESS", resourceCulture);
            }
        }
        
        internal static string SCAN_CANCEL {
            get {
                return ResourceManager.GetString("SCAN_CANCEL", resourceCulture);
            }
        }
        
        internal static string SCAN_END {
            get {
                return ResourceManager.GetString("SCAN_END", resourceCulture);
            }
        }
        
        internal static string SCAN_END_2 {
            get {
                return ResourceManager.GetString("SCAN_END_2", resourceCulture);
            }
        }
        
        internal static string SCAN_ERROR {
            get {
                return ResourceManager.GetString("SCAN_ERROR", resourceCulture);
            }
        }
        
        internal static string SCAN_OUTDATED {
            get {
                return ResourceManager.GetString("SCAN_OUTDATED", resourceCulture);
            }
        }
        
        internal static string SCAN_PROGRESS {
            get {
                return ResourceManager.GetString("SCAN_PROGRESS", resourceCulture);
            }
        }
        
        internal static string SERVICE_ERROR {
            get {
                return ResourceManager.GetString("SERVICE_ERROR", resourceCulture);
            }
        }
        
        internal static string SETTINGS_LANG_ERROR {
            get {
                return ResourceManager.GetString("SETTINGS_LANG_ERROR", resourceCulture);
            }
        }
        
        internal static string SETTINGS_LANG_OK {
            get {
                return ResourceManager.GetString("SETTINGS_LANG_OK", resourceCulture);
            }
        }
        
        internal static string SETTINGS_PROXY_ERROR_1 {
            get {
                return ResourceManager.GetString("SETTINGS_PROXY_ERROR_1", resourceCulture);
            }
        }
        
        internal static string SETTINGS_PROXY_ERROR_2 {
            get {
                return ResourceManager.GetString("SETTINGS_PROXY_ERROR_2", resourceCulture);
            }
        }
        
        internal static string SETTINGS_PROXY_OK {
            get {
                return ResourceManager.GetString("SETTINGS_PROXY_OK", resourceCulture);
            }
        }
        
        internal static string SETTINGS_SCAN_ERROR {
            get {
                return ResourceManager.GetString("SETTINGS_SCAN_ERROR", resourceCulture);
            }
        }
        
        internal static string SETTINGS_SCAN_OK {
            get {
                return ResourceManager.GetString("SETTINGS_SCAN_OK", resourceCulture);
            }
        }
        
        internal static string SETTINGS_UPDATE_ERROR {
            get {
                return ResourceManager.GetString("SETTINGS_UPDATE_ERROR", resourceCulture);
            }
        }
        
        internal static string SETTINGS_UPDATE_OK {
            get {
                return ResourceManager.GetString("SETTINGS_UPDATE_OK", resourceCulture);
            }
        }
        
        internal static string UPDATE_AVAILABLE {
            get {
                return ResourceManager.GetString("UPDATE_AVAILABLE", resourceCulture);
            }
        }
        
        internal static string UPDATE_AVAILABLE_FREE {
            get {
                return ResourceManager.GetString("UPDATE_AVAILABLE_FREE", resourceCulture);
            }
        }
        
        internal static string UPDATE_DOWNLOAD {
            get {
                return ResourceManager.GetString("UPDATE_DOWNLOAD", resourceCulture);
            }
        }
        
        internal static string UPDATE_ERROR {
            get {
                return ResourceManager.GetString("UPDATE_ERROR", resourceCulture);
            }
        }
        
        internal static string UPDATE_INSTALL {
            get {
                return ResourceManager.GetString("UPDATE_INSTALL", resourceCulture);
            }
        }
        
        internal static string UPDATE_INSTALL_ERROR {
            get {
                return ResourceManager.GetString("UPDATE_INSTALL_ERROR", resourceCulture);
            }
        }
        
        internal static string UPDATE_OK {
            get {
                return ResourceManager.GetString("UPDATE_OK", resourceCulture);
            }
        }
        
        internal static string UPDATE_START {
            get {
                return ResourceManager.GetString("UPDATE_START", resourceCulture);
            }
        }
        
        internal static string VERSION_UPGRADE {
            get {
                return ResourceManager.GetString("VERSION_UPGRADE", resourceCulture);
            }
        }
        
        internal static string VERSION_UPGRADE_2 {
            get {
                return ResourceManager.GetString("VERSION_UPGRADE_2", resourceCulture);
            }
        }
    }
}
