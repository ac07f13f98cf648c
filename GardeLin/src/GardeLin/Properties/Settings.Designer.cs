namespace GardeLin.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.8.1.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        ///   The maker's licence database (SQL Server), read and written by the DS_SOLMEREN table
        ///   adapters. It points at this machine, where no licence server answers.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Data Source=127.0.0.1,1433;Initial Catalog=SOLMEREN;User ID=SOLMEREN_USER_PLACEHOLDER;Password=SOLMEREN_PASSWORD_PLACEHOLDER;Connect Timeout=2")]
        public string SOLMERENConnectionString {
            get {
                return ((string)(this["SOLMERENConnectionString"]));
            }
        }
    }
}
