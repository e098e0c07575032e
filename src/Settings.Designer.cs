namespace PathUrlSharePoint_Launcher {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.1.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection listConverts {
            get {
                try {
                    return ((global::System.Collections.Specialized.StringCollection)(this["listConverts"]));
                }
                catch (global::System.IO.FileNotFoundException) {
                    return null;
                }
            }
            set {
                this["listConverts"] = value;
            }
            
        }
    }
}
