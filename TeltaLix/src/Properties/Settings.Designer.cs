namespace TeltaLix.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.14.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        // Settings read where the code had fixed values; the defaults are the code's own values.
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"c:\abacuslog\ExchangeSynch\logs")]
        public string BaseLogPath { get { return ((string)(this["BaseLogPath"])); } }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<PASSWORD_KEY>")]
        public string PasswordKey { get { return ((string)(this["PasswordKey"])); } }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<config-decryption-key>")]
        public string ConfigDecryptionKey { get { return ((string)(this["ConfigDecryptionKey"])); } }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsGCC { get { return ((bool)(this["IsGCC"])); } }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EwsUrl { get { return ((string)(this["EwsUrl"])); } }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://graph.microsoft.com/v1.0")]
        public string GraphBaseUrl { get { return ((string)(this["GraphBaseUrl"])); } }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://login.microsoftonline.com/common/oauth2/v2.0/token")]
        public string LoginUrl { get { return ((string)(this["LoginUrl"])); } }
    }
}
