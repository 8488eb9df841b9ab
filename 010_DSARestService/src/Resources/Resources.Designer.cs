namespace DSARestService.Resources {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("DSARestService.Resources.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        public static string NotificationFrequency_Never {
            get {
                return ResourceManager.GetString("NotificationFrequency_Never");
            }
        }
        
        public static string NotificationFrequency_Immediate {
            get {
                return ResourceManager.GetString("NotificationFrequency_Immediate");
            }
        }
        
        public static string NotificationFrequency_Daily {
            get {
                return ResourceManager.GetString("NotificationFrequency_Daily");
            }
        }
        
        public static string NotificationFrequency_Weekly {
            get {
                return ResourceManager.GetString("NotificationFrequency_Weekly");
            }
        }
        
        public static string Settings_DefaultLanguageText {
            get {
                return ResourceManager.GetString("Settings_DefaultLanguageText");
            }
        }
    }
}
