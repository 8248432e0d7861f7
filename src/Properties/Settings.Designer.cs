//------------------------------------------------------------------------------
// The application's settings, in the form Visual Studio's settings designer generates. The values
// live in Web.config (applicationSettings/CommunityBackend.Properties.Settings); the defaults here
// are used where that section has no entry, as in the tests.
//------------------------------------------------------------------------------

namespace CommunityBackend.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Content/Temp")]
        public string TempFolder {
            get {
                return ((string)(this["TempFolder"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Content/RepairAudio")]
        public string AudioFolder {
            get {
                return ((string)(this["AudioFolder"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Content/Service")]
        public string ServiceImageFolder {
            get {
                return ((string)(this["ServiceImageFolder"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
<ArrayOfString xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <string>.jpg</string>
  <string>.jpeg</string>
  <string>.png</string>
  <string>.gif</string>
</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection HeadImgFormats {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["HeadImgFormats"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int RepairCommissionPercent {
            get {
                return ((int)(this["RepairCommissionPercent"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public int StoreRadius {
            get {
                return ((int)(this["StoreRadius"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000")]
        public int StoreSearchRadius {
            get {
                return ((int)(this["StoreSearchRadius"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public int RepairRadius {
            get {
                return ((int)(this["RepairRadius"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("22")]
        public int RepairFairCloseHour {
            get {
                return ((int)(this["RepairFairCloseHour"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int DayCntOfToRemoveRepairOrder {
            get {
                return ((int)(this["DayCntOfToRemoveRepairOrder"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int IdenCodeAlive {
            get {
                return ((int)(this["IdenCodeAlive"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8090/msg/HttpBatchSendSM")]
        public string SMSURL {
            get {
                return ((string)(this["SMSURL"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("community")]
        public string SMSAccount {
            get {
                return ((string)(this["SMSAccount"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("community-sms")]
        public string SMSPassword {
            get {
                return ((string)(this["SMSPassword"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("您的验证码是：{0}。请不要把验证码泄露给其他人。")]
        public string SMSTemplate {
            get {
                return ((string)(this["SMSTemplate"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1/router/rest")]
        public string TopAPI_URL {
            get {
                return ((string)(this["TopAPI_URL"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("community")]
        public string TopAPI_AppKey {
            get {
                return ((string)(this["TopAPI_AppKey"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("community-im")]
        public string TopAPI_AppSecret {
            get {
                return ((string)(this["TopAPI_AppSecret"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IosChecking {
            get {
                return ((bool)(this["IosChecking"]));
            }
        }
    }
}
