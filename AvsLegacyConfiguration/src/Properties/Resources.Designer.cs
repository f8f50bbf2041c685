namespace AvsLegacyConfiguration.Properties
{
    /// <summary>
    /// A strongly-typed resource class, for looking up localized strings.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("AvsLegacyConfiguration.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string ERROR_BackupFilesExists
        {
            get
            {
                return ResourceManager.GetString("ERROR_BackupFilesExists", resourceCulture);
            }
        }

        internal static string ERROR_CannotFindBasePath
        {
            get
            {
                return ResourceManager.GetString("ERROR_CannotFindBasePath", resourceCulture);
            }
        }

        internal static string ERROR_ExceptionCopying
        {
            get
            {
                return ResourceManager.GetString("ERROR_ExceptionCopying", resourceCulture);
            }
        }

        internal static string ERROR_FileNotFound
        {
            get
            {
                return ResourceManager.GetString("ERROR_FileNotFound", resourceCulture);
            }
        }

        internal static string ERROR_PreparedFileNotLargeEnough
        {
            get
            {
                return ResourceManager.GetString("ERROR_PreparedFileNotLargeEnough", resourceCulture);
            }
        }

        internal static string ERROR_REGISTRYACCESS
        {
            get
            {
                return ResourceManager.GetString("ERROR_REGISTRYACCESS", resourceCulture);
            }
        }

        internal static string ERROR_SetDebriefKeyFailed
        {
            get
            {
                return ResourceManager.GetString("ERROR_SetDebriefKeyFailed", resourceCulture);
            }
        }

        internal static string ERROR_SetSSSKeyFailed
        {
            get
            {
                return ResourceManager.GetString("ERROR_SetSSSKeyFailed", resourceCulture);
            }
        }

        internal static string ERROR_TargetPathDoesntExist
        {
            get
            {
                return ResourceManager.GetString("ERROR_TargetPathDoesntExist", resourceCulture);
            }
        }

        internal static string ERROR_WRITINGFILE
        {
            get
            {
                return ResourceManager.GetString("ERROR_WRITINGFILE", resourceCulture);
            }
        }

        internal static string ErrorWindowHeader
        {
            get
            {
                return ResourceManager.GetString("ErrorWindowHeader", resourceCulture);
            }
        }

        internal static string ErrorWindowTitle
        {
            get
            {
                return ResourceManager.GetString("ErrorWindowTitle", resourceCulture);
            }
        }

        internal static string FileIsMissingOrLocked
        {
            get
            {
                return ResourceManager.GetString("FileIsMissingOrLocked", resourceCulture);
            }
        }

        internal static string STATUS_Error
        {
            get
            {
                return ResourceManager.GetString("STATUS_Error", resourceCulture);
            }
        }

        internal static string STATUS_LegacySupport
        {
            get
            {
                return ResourceManager.GetString("STATUS_LegacySupport", resourceCulture);
            }
        }

        internal static string STATUS_MayUseLocalService
        {
            get
            {
                return ResourceManager.GetString("STATUS_MayUseLocalService", resourceCulture);
            }
        }

        internal static string STATUS_NoLegacySupport
        {
            get
            {
                return ResourceManager.GetString("STATUS_NoLegacySupport", resourceCulture);
            }
        }

        internal static string STATUS_NotInstalled
        {
            get
            {
                return ResourceManager.GetString("STATUS_NotInstalled", resourceCulture);
            }
        }

        internal static string STATUS_Unknown
        {
            get
            {
                return ResourceManager.GetString("STATUS_Unknown", resourceCulture);
            }
        }
    }
}
