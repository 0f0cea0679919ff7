namespace GuardianWebCore.Properties {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GuardianWebCore.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AbsenceFollowUpLog {
            get {
                return ResourceManager.GetString("AbsenceFollowUpLog", resourceCulture);
            }
        }
        
        internal static string ConnectStudentToPAPUser {
            get {
                return ResourceManager.GetString("ConnectStudentToPAPUser", resourceCulture);
            }
        }
        
        internal static string CreateUser {
            get {
                return ResourceManager.GetString("CreateUser", resourceCulture);
            }
        }
        
        internal static string FindStudentByPhone {
            get {
                return ResourceManager.GetString("FindStudentByPhone", resourceCulture);
            }
        }
        
        internal static string FindUserByPhone {
            get {
                return ResourceManager.GetString("FindUserByPhone", resourceCulture);
            }
        }
        
        internal static string GenerateNewPassword {
            get {
                return ResourceManager.GetString("GenerateNewPassword", resourceCulture);
            }
        }
        
        internal static string GetConnectedStudents {
            get {
                return ResourceManager.GetString("GetConnectedStudents", resourceCulture);
            }
        }
        
        internal static string GetGuardianComments {
            get {
                return ResourceManager.GetString("GetGuardianComments", resourceCulture);
            }
        }
        
        internal static string GetModuleTests {
            get {
                return ResourceManager.GetString("GetModuleTests", resourceCulture);
            }
        }
        
        internal static string GetPapUsers {
            get {
                return ResourceManager.GetString("GetPapUsers", resourceCulture);
            }
        }
        
        internal static string GetStudentById {
            get {
                return ResourceManager.GetString("GetStudentById", resourceCulture);
            }
        }
        
        internal static string GetStudentInfo {
            get {
                return ResourceManager.GetString("GetStudentInfo", resourceCulture);
            }
        }
        
        internal static string GetStudents {
            get {
                return ResourceManager.GetString("GetStudents", resourceCulture);
            }
        }
        
        internal static string GetStudentsFrom_SLI {
            get {
                return ResourceManager.GetString("GetStudentsFrom_SLI", resourceCulture);
            }
        }
        
        internal static string GetUser {
            get {
                return ResourceManager.GetString("GetUser", resourceCulture);
            }
        }
        
        internal static string PopulateGrades {
            get {
                return ResourceManager.GetString("PopulateGrades", resourceCulture);
            }
        }
        
        internal static string ResetGivenName {
            get {
                return ResourceManager.GetString("ResetGivenName", resourceCulture);
            }
        }
        
        internal static string ResetPassword {
            get {
                return ResourceManager.GetString("ResetPassword", resourceCulture);
            }
        }
    }
}
