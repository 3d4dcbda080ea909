namespace LumitesterSC.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IS_UPGRADE_REQUIRED {
            get {
                return ((bool)(this["IS_UPGRADE_REQUIRED"]));
            }
            set {
                this["IS_UPGRADE_REQUIRED"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LOGIN_USER_SEQ {
            get {
                return ((int)(this["LOGIN_USER_SEQ"]));
            }
            set {
                this["LOGIN_USER_SEQ"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SHOW_LANDING {
            get {
                return ((bool)(this["SHOW_LANDING"]));
            }
            set {
                this["SHOW_LANDING"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SHOW_MEASUREMENT_TOP_LIST {
            get {
                return ((bool)(this["SHOW_MEASUREMENT_TOP_LIST"]));
            }
            set {
                this["SHOW_MEASUREMENT_TOP_LIST"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SHOW_MEASURE_STEP {
            get {
                return ((string)(this["SHOW_MEASURE_STEP"]));
            }
            set {
                this["SHOW_MEASURE_STEP"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SHOW_SYNC_BULK_SETTING_GUIDE {
            get {
                return ((string)(this["SHOW_SYNC_BULK_SETTING_GUIDE"]));
            }
            set {
                this["SHOW_SYNC_BULK_SETTING_GUIDE"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SHOW_ANALYSIS_ALLDATA {
            get {
                return ((string)(this["SHOW_ANALYSIS_ALLDATA"]));
            }
            set {
                this["SHOW_ANALYSIS_ALLDATA"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MIGRATION_VER1_TO_VER2 {
            get {
                return ((bool)(this["MIGRATION_VER1_TO_VER2"]));
            }
            set {
                this["MIGRATION_VER1_TO_VER2"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MIGRATION_VER2_TO_VER3 {
            get {
                return ((bool)(this["MIGRATION_VER2_TO_VER3"]));
            }
            set {
                this["MIGRATION_VER2_TO_VER3"] = value;
            }
        }
    }
}
