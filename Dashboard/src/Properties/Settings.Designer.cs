namespace Dashboard.Properties
{
    // The dashboard's settings (written by hand: no designer here). The application settings'
    // values are in App.config.
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MPDownloadedPath
        {
            get { return ((string)(this["MPDownloadedPath"])); }
            set { this["MPDownloadedPath"] = value; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string ExistingSEInstallFolder
        {
            get { return ((string)(this["ExistingSEInstallFolder"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string DiscoveryPrefsBucket
        {
            get { return ((string)(this["DiscoveryPrefsBucket"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string CloudGatewayURL
        {
            get { return ((string)(this["CloudGatewayURL"])); }
        }
    }
}
