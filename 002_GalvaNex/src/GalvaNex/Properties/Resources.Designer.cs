namespace GalvaNex.Properties
{
    [System.Diagnostics.DebuggerNonUserCodeAttribute(), System.Runtime.CompilerServices.CompilerGeneratedAttribute(), System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((object.ReferenceEquals(resourceMan, null)))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GalvaNex.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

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

        internal static string CompressingDatabase
        {
            get
            {
                return ResourceManager.GetString("CompressingDatabase", resourceCulture);
            }
        }

        internal static string CompressionCompleted
        {
            get
            {
                return ResourceManager.GetString("CompressionCompleted", resourceCulture);
            }
        }

        internal static string CompressionFailed
        {
            get
            {
                return ResourceManager.GetString("CompressionFailed", resourceCulture);
            }
        }

        internal static string CouldNotOpenDatabaseConnection
        {
            get
            {
                return ResourceManager.GetString("CouldNotOpenDatabaseConnection", resourceCulture);
            }
        }

        internal static string CreateBackupFile
        {
            get
            {
                return ResourceManager.GetString("CreateBackupFile", resourceCulture);
            }
        }

        internal static string DatabaseAccessFailed
        {
            get
            {
                return ResourceManager.GetString("DatabaseAccessFailed", resourceCulture);
            }
        }

        internal static string DatabaseNotFound
        {
            get
            {
                return ResourceManager.GetString("DatabaseNotFound", resourceCulture);
            }
        }

        internal static string DatabaseSize
        {
            get
            {
                return ResourceManager.GetString("DatabaseSize", resourceCulture);
            }
        }

        internal static string DatabaseVersionUnsupported
        {
            get
            {
                return ResourceManager.GetString("DatabaseVersionUnsupported", resourceCulture);
            }
        }

        internal static string ElapsedTime
        {
            get
            {
                return ResourceManager.GetString("ElapsedTime", resourceCulture);
            }
        }

        internal static string EstimatedMaintenanceTime
        {
            get
            {
                return ResourceManager.GetString("EstimatedMaintenanceTime", resourceCulture);
            }
        }

        internal static string FileDialogFilter
        {
            get
            {
                return ResourceManager.GetString("FileDialogFilter", resourceCulture);
            }
        }

        internal static string InvalidDatabasePath
        {
            get
            {
                return ResourceManager.GetString("InvalidDatabasePath", resourceCulture);
            }
        }

        internal static string MaintenanceAborted
        {
            get
            {
                return ResourceManager.GetString("MaintenanceAborted", resourceCulture);
            }
        }

        internal static string MaintenanceCompleted
        {
            get
            {
                return ResourceManager.GetString("MaintenanceCompleted", resourceCulture);
            }
        }

        internal static string MaintenanceProgressWarning
        {
            get
            {
                return ResourceManager.GetString("MaintenanceProgressWarning", resourceCulture);
            }
        }

        internal static string MaintenanceVersionWarning
        {
            get
            {
                return ResourceManager.GetString("MaintenanceVersionWarning", resourceCulture);
            }
        }

        internal static string MaintenanceWarningCaption
        {
            get
            {
                return ResourceManager.GetString("MaintenanceWarningCaption", resourceCulture);
            }
        }

        internal static string ODSVersion
        {
            get
            {
                return ResourceManager.GetString("ODSVersion", resourceCulture);
            }
        }

        internal static string OpenedDatabase
        {
            get
            {
                return ResourceManager.GetString("OpenedDatabase", resourceCulture);
            }
        }

        internal static string OpeningDatabase
        {
            get
            {
                return ResourceManager.GetString("OpeningDatabase", resourceCulture);
            }
        }

        internal static string RebuildCompleted
        {
            get
            {
                return ResourceManager.GetString("RebuildCompleted", resourceCulture);
            }
        }

        internal static string RebuildFailed
        {
            get
            {
                return ResourceManager.GetString("RebuildFailed", resourceCulture);
            }
        }

        internal static string RebuildingDatabase
        {
            get
            {
                return ResourceManager.GetString("RebuildingDatabase", resourceCulture);
            }
        }

        internal static string ServerIdIsRemoved
        {
            get
            {
                return ResourceManager.GetString("ServerIdIsRemoved", resourceCulture);
            }
        }

        internal static string UnknownFailure
        {
            get
            {
                return ResourceManager.GetString("UnknownFailure", resourceCulture);
            }
        }

        internal static string ValidatingDatabase
        {
            get
            {
                return ResourceManager.GetString("ValidatingDatabase", resourceCulture);
            }
        }

        internal static string ValidationCompleted
        {
            get
            {
                return ResourceManager.GetString("ValidationCompleted", resourceCulture);
            }
        }

        internal static string ValidationFailed
        {
            get
            {
                return ResourceManager.GetString("ValidationFailed", resourceCulture);
            }
        }
    }
}
