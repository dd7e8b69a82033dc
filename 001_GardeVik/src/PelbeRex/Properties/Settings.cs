/*
 * Holds the application-scoped settings. Default returns one synchronized instance created at type
 * initialization. urlPath is read from the application configuration, falling back to the value in
 * its DefaultSettingValue attribute.
 */
namespace PelbeRex.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// The Synchronized wrapper makes the shared instance safe to read from several threads.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// Base address of the update and news server; GardeVik.exe.config can point it elsewhere.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://www.vendor.example")]
        public string urlPath {
            get {
                // Application-scoped, so it has only a getter; the value cannot be changed at run
                // time through this property.
                return ((string)(this["urlPath"]));
            }
        }
    }
}
