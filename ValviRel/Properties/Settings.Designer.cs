namespace ValviRel.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("700")]
        public double Width {
            get {
                return ((double)(this["Width"]));
            }
            set {
                this["Width"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("500")]
        public double Height {
            get {
                return ((double)(this["Height"]));
            }
            set {
                this["Height"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double Top {
            get {
                return ((double)(this["Top"]));
            }
            set {
                this["Top"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double Left {
            get {
                return ((double)(this["Left"]));
            }
            set {
                this["Left"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Normal")]
        public global::System.Windows.WindowState WindowState {
            get {
                return ((global::System.Windows.WindowState)(this["WindowState"]));
            }
            set {
                this["WindowState"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("700")]
        public double TsPlayerWidth {
            get {
                return ((double)(this["TsPlayerWidth"]));
            }
            set {
                this["TsPlayerWidth"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("500")]
        public double TsPlayerHeight {
            get {
                return ((double)(this["TsPlayerHeight"]));
            }
            set {
                this["TsPlayerHeight"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:8969/nobody/")]
        public string TvRockProgramsUrl {
            get {
                return ((string)(this["TvRockProgramsUrl"]));
            }
            set {
                this["TvRockProgramsUrl"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TsFileDataGridState {
            get {
                return ((string)(this["TsFileDataGridState"]));
            }
            set {
                this["TsFileDataGridState"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EnabledViews {
            get {
                return ((string)(this["EnabledViews"]));
            }
            set {
                this["EnabledViews"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("C:\\TVTest.exe")]
        public string TVTestExecPath {
            get {
                return ((string)(this["TVTestExecPath"]));
            }
            set {
                this["TVTestExecPath"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/nd /d BonDriver_File.dll /playfile")]
        public string TVTestExecParams {
            get {
                return ((string)(this["TVTestExecParams"]));
            }
            set {
                this["TVTestExecParams"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ControllerDataGridState {
            get {
                return ((string)(this["ControllerDataGridState"]));
            }
            set {
                this["ControllerDataGridState"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RecTaskListGridState {
            get {
                return ((string)(this["RecTaskListGridState"]));
            }
            set {
                this["RecTaskListGridState"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:8969/nobody/")]
        public string ProgramsUrl {
            get {
                return ((string)(this["ProgramsUrl"]));
            }
            set {
                this["ProgramsUrl"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/nd /d BonDriver_File.dll /playfile")]
        public string TVTestExecParamsNew {
            get {
                return ((string)(this["TVTestExecParamsNew"]));
            }
            set {
                this["TVTestExecParamsNew"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoListPlay {
            get {
                return ((bool)(this["AutoListPlay"]));
            }
            set {
                this["AutoListPlay"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FFF0FFF0")]
        public global::System.Windows.Media.SolidColorBrush RecTaskListGridRowColor1 {
            get {
                return ((global::System.Windows.Media.SolidColorBrush)(this["RecTaskListGridRowColor1"]));
            }
            set {
                this["RecTaskListGridRowColor1"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FF98FB98")]
        public global::System.Windows.Media.SolidColorBrush RecTaskListGridRowColor2 {
            get {
                return ((global::System.Windows.Media.SolidColorBrush)(this["RecTaskListGridRowColor2"]));
            }
            set {
                this["RecTaskListGridRowColor2"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Pink")]
        public global::System.Drawing.Color Setting {
            get {
                return ((global::System.Drawing.Color)(this["Setting"]));
            }
            set {
                this["Setting"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FFADD8E6")]
        public global::System.Windows.Media.SolidColorBrush LibraryGridRowColor1 {
            get {
                return ((global::System.Windows.Media.SolidColorBrush)(this["LibraryGridRowColor1"]));
            }
            set {
                this["LibraryGridRowColor1"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FFF0F8FF")]
        public global::System.Windows.Media.SolidColorBrush LibraryGridRowColor2 {
            get {
                return ((global::System.Windows.Media.SolidColorBrush)(this["LibraryGridRowColor2"]));
            }
            set {
                this["LibraryGridRowColor2"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FFFFFFFF")]
        public global::System.Windows.Media.SolidColorBrush ControllerGridRowColor1 {
            get {
                return ((global::System.Windows.Media.SolidColorBrush)(this["ControllerGridRowColor1"]));
            }
            set {
                this["ControllerGridRowColor1"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FF808080")]
        public global::System.Windows.Media.SolidColorBrush ControllerGridRowColor2 {
            get {
                return ((global::System.Windows.Media.SolidColorBrush)(this["ControllerGridRowColor2"]));
            }
            set {
                this["ControllerGridRowColor2"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TargetFolders {
            get {
                return ((string)(this["TargetFolders"]));
            }
            set {
                this["TargetFolders"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double ProgramGuideHourLength {
            get {
                return ((double)(this["ProgramGuideHourLength"]));
            }
            set {
                this["ProgramGuideHourLength"] = value;
            }
        }
    }
}
