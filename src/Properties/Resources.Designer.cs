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

        internal static string TitleNetPage {
            get {
                return ResourceManager.GetString("TitleNetPage");
            }
        }

        internal static string DescriptionNetPage {
            get {
                return ResourceManager.GetString("DescriptionNetPage");
            }
        }

        internal static string TitleWorkerPage {
            get {
                return ResourceManager.GetString("TitleWorkerPage");
            }
        }

        internal static string DescriptionWorkerPage {
            get {
                return ResourceManager.GetString("DescriptionWorkerPage");
            }
        }

        internal static string TitleVariablePage {
            get {
                return ResourceManager.GetString("TitleVariablePage");
            }
        }

        internal static string DescriptionVariablePage {
            get {
                return ResourceManager.GetString("DescriptionVariablePage");
            }
        }

        internal static string ErrorNoAnswer {
            get {
                return ResourceManager.GetString("ErrorNoAnswer");
            }
        }

        internal static string ErrorAddressOutOfRange {
            get {
                return ResourceManager.GetString("ErrorAddressOutOfRange");
            }
        }

        internal static string QuestionSaveChanges {
            get {
                return ResourceManager.GetString("QuestionSaveChanges");
            }
        }

        internal static string FilterConfigurationFiles {
            get {
                return ResourceManager.GetString("FilterConfigurationFiles");
            }
        }

        internal static string TitleSaveConfigurationAs {
            get {
                return ResourceManager.GetString("TitleSaveConfigurationAs");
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
