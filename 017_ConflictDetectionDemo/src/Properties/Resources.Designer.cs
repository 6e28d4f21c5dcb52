namespace ConflictDetectionDemo.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("ConflictDetectionDemo.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   The default simulated networks file, one "name:media[:option...]" line a network.
        /// </summary>
        internal static string Networks {
            get {
                return ResourceManager.GetString("Networks");
            }
        }
        
        internal static global::System.Drawing.Icon sydeTixUI {
            get {
                return (global::System.Drawing.Icon)ResourceManager.GetObject("sydeTixUI");
            }
        }
    }
}
