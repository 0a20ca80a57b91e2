namespace WpfApplication2.Properties {
    
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    resourceMan = new global::System.Resources.ResourceManager("WpfApplication2.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string AppTitle {
            get {
                return ResourceManager.GetString("AppTitle");
            }
        }

        internal static string NotDefine {
            get {
                return ResourceManager.GetString("NotDefine");
            }
        }

        internal static string String1 {
            get {
                return ResourceManager.GetString("String1");
            }
        }

        internal static string String2 {
            get {
                return ResourceManager.GetString("String2");
            }
        }

        internal static string String3 {
            get {
                return ResourceManager.GetString("String3");
            }
        }

        internal static string String4 {
            get {
                return ResourceManager.GetString("String4");
            }
        }

        internal static string String5 {
            get {
                return ResourceManager.GetString("String5");
            }
        }

        internal static string String6 {
            get {
                return ResourceManager.GetString("String6");
            }
        }

        internal static string String7 {
            get {
                return ResourceManager.GetString("String7");
            }
        }

        internal static string String8 {
            get {
                return ResourceManager.GetString("String8");
            }
        }

        internal static string String9 {
            get {
                return ResourceManager.GetString("String9");
            }
        }

        internal static string String10 {
            get {
                return ResourceManager.GetString("String10");
            }
        }

        internal static string String11 {
            get {
                return ResourceManager.GetString("String11");
            }
        }

        internal static string ImageExclamation {
            get {
                return ResourceManager.GetString("ImageExclamation");
            }
        }

        internal static string ImageError {
            get {
                return ResourceManager.GetString("ImageError");
            }
        }
    }
}
