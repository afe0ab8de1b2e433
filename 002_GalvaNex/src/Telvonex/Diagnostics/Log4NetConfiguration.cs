using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml;

using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Repository;

namespace Telvonex.Diagnostics
{
    /// <summary>
    /// This class represents a log4net configuration.
    /// </summary>
    public class Log4NetConfiguration
    {
        #region Instance data
        /// <summary>
        /// The log4net XML configuration text .
        /// </summary>
        private readonly string xmlConfigurationText;

        /// <summary>
        /// A description of the source of the configuration data.
        /// </summary>
        /// <remarks>
        /// This is typically something similar to "File
        /// "c:\WINDOWS\Notepad.exe.log4net"" or
        /// Embedded resource "GalvaNex.Log4net.xml"".
        /// </remarks>
        private readonly string sourceDescription;

        #endregion Instance data
        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="Log4NetConfiguration"/>
        /// class.
        /// </summary>
        /// <param name="xmlConfigurationText">
        /// The log4net XML configuration text.
        /// </param>
        public Log4NetConfiguration(string xmlConfigurationText)
        {
            // The XML is parsed here only to reject bad input early; a text that is not
            // well-formed XML or has no log4net element throws ArgumentException before any field
            // is set, so an instance always holds parseable text.
            ThrowIfNull(xmlConfigurationText, "xmlConfigurationText");

            // Validate the composed XML
            GetLog4NetXmlElement(xmlConfigurationText);

            // Without the second constructor argument the source description stays null, and
            // Activate then logs it as "Unknown".
            this.xmlConfigurationText = xmlConfigurationText;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Log4NetConfiguration"/>
        /// class.
        /// </summary>
        /// <param name="xmlConfigurationText">
        /// The log4net XML configuration text.
        /// </param>
        /// <param name="sourceDescription">
        /// A description of the source of the configuration data.
        /// </param>
        public Log4NetConfiguration(
            string xmlConfigurationText,
            string sourceDescription)
        {
            // Both arguments are required here; pass an empty string rather than null when there
            // is no meaningful source.
            ThrowIfNull(xmlConfigurationText, "xmlConfigurationText");
            ThrowIfNull(sourceDescription, "sourceDescription");

            // Validate the composed XML
            GetLog4NetXmlElement(xmlConfigurationText);

            this.xmlConfigurationText = xmlConfigurationText;
            this.sourceDescription = sourceDescription;
        }

        #endregion Construction
        #region Public methods
        /// <summary>
        /// Gets the specified template Log4Net configuration.
        /// </summary>
        /// <param name="templateName">
        /// The file name (including the file extension) of the configuration
        /// template.
        /// </param>
        /// <returns>
        /// The specified template.
        /// </returns>
        /// <remarks>
        /// This method will try to find the configuration template using the
        /// following order:
        /// 1. Look for a file with the specified name in the same directory as
        ///    the executable.
        /// 2. Look for a file with the specified name in the application
        ///    settings directory.
        /// 3. Look for an embedded resource with the specified name.
        /// </remarks>
        public static Log4NetConfiguration GetConfigurationTemplate(
            string templateName)
        {
            // A null settings directory is passed on, so the search skips the settings directory
            // and goes from the executable directory straight to the embedded resources.
            ThrowIfNull(templateName, "templateName");

            return GetConfigurationTemplateInternal(templateName, null);
        }

        /// <summary>
        /// Gets the specified template Log4Net configuration.
        /// </summary>
        /// <param name="templateName">
        /// The file name (including the file extension) of the configuration
        /// template.
        /// </param>
        /// <param name="settingsDirectoryPath">
        /// The absolute path of an application settings directory to be used
        /// to look up the configuration file.
        /// </param>
        /// <returns>
        /// The specified template.
        /// </returns>
        /// <remarks>
        /// This method will try to find the configuration template using the
        /// following order:
        /// 1. Look for a file with the specified name in the same directory as
        ///    the executable.
        /// 2. Look for a file with the specified name in the application
        ///    settings directory.
        /// 3. Look for an embedded resource with the specified name.
        /// </remarks>
        public static Log4NetConfiguration GetConfigurationTemplate(
            string templateName,
            string settingsDirectoryPath)
        {
            // Checked here because the internal lookup treats null and empty the same way, as
            // "skip this step", and that should not happen silently when the caller asked for a
            // directory.
            ThrowIfNull(templateName, "templateName");
            ThrowIfNull(settingsDirectoryPath, "settingsDirectoryPath");

            return GetConfigurationTemplateInternal(
                templateName,
                settingsDirectoryPath);
        }

        /// <summary>
        /// Specializes a configuration template into a destination
        /// configuration.
        /// </summary>
        /// <param name="processName">
        /// The name of the current process.
        /// </param>
        /// <param name="fileDestinationDirectory">
        /// The directory to where the filename file appenders should log.
        /// </param>
        /// <returns>
        /// The specialized configuration.
        /// </returns>
        /// <remarks>
        /// See the ResolveTemplate(string processName, string
        /// fileDestinationDirectory, string maximumFileSizeOverride) overload
        /// for a description of what happens during the specialization
        /// process.
        /// </remarks>
        public Log4NetConfiguration ResolveTemplate(
            string processName,
            string fileDestinationDirectory)
        {
            // The null override leaves the "10MB" placeholder untouched, so the template's own
            // maximum file size stays in force.
            ThrowIfNull(processName, "processName");
            ThrowIfNull(fileDestinationDirectory, "fileDestinationDirectory");

            return InternalResolveTemplate(
                processName,
                fileDestinationDirectory,
                null);
        }

        /// <summary>
        /// Specializes a configuration template into a destination
        /// configuration.
        /// </summary>
        /// <param name="processName">
        /// The name of the current process.
        /// </param>
        /// <param name="fileDestinationDirectory">
        /// The directory to where the filename file appenders should log.
        /// </param>
        /// <param name="maximumFileSizeOverride">
        /// The value to set as the maximum file size for log files.
        /// </param>
        /// <returns>
        /// The specialized configuration.
        /// </returns>
        /// <remarks>
        /// <para>
        /// Currently, three file appenders of type
        /// log4net.Appender.FileAppender with names "FileAppender",
        /// "Warnings.FileAppender" and "Fatal.FileAppender" will be
        /// specialized if they are present. The logged file names will be
        /// based on the parameters to this method and the log4net
        /// configuration:
        /// <list type="bullet">
        ///  <item>
        ///   <description>
        ///   For the "FileAppender" appender, the log file name will be
        ///   [process name].log.
        ///   </description>
        ///  </item>
        ///  <item>
        ///   <description>
        ///   For the "Warnings.FileAppender" appender, the log file name
        ///   will be [process name].warnings.log.
        ///   </description>
        ///  </item>
        ///  <item>
        ///   <description>
        ///   For the "Fatal.FileAppender" appender, the log file name will be
        ///   _[process name].FATAL.log.
        ///   </description>
        ///  </item>
        /// </list>
        /// </para>
        /// <para>
        /// If the "OutputDebugStringAppender" appender is present, the
        /// application name specified in the remarks section will be
        /// changed to the value of the processName parameter.
        /// </para>
        /// <para>
        /// Unless in the case of an exception, no checks are made of the
        /// validity (for example, spelling) of any template values as found
        /// in the log4net configuration.
        /// </para>
        /// </remarks>
        public Log4NetConfiguration ResolveTemplate(
            string processName,
            string fileDestinationDirectory,
            string maximumFileSizeOverride)
        {
            // Any string is accepted; it replaces every occurrence of "10MB" in the text, not just
            // the maximum file size element.
            ThrowIfNull(processName, "processName");
            ThrowIfNull(fileDestinationDirectory, "fileDestinationDirectory");
            ThrowIfNull(maximumFileSizeOverride, "maximumFileSizeOverride");

            return InternalResolveTemplate(
                processName,
                fileDestinationDirectory,
                maximumFileSizeOverride);
        }

        /// <summary>
        /// Uses this configuration to configure log4Net.
        /// </summary>
        public void Activate()
        {
            // The stored text is parsed again rather than cached, so each call configures log4net
            // from a fresh element.
            XmlElement log4NetConfigurationElement =
                GetLog4NetXmlElement(xmlConfigurationText);

            // Configure must run before the Info calls below, or those messages go to whatever
            // configuration was active before.
            XmlConfigurator.Configure(log4NetConfigurationElement);

            // Output some information useful when administrating logs
            Log.Info("Logging initialized");
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly != null)
            {
                Log.InfoFormat("Entry assembly: {0}", entryAssembly.GetName());
            }

            // Runs after Configure because the file appenders only create their files when log4net
            // is configured; before that there is nothing whose access rights could be set.
            SetLogFileSecurityLevels();

            Log.DebugFormat(
                "Configuration source: {0}",
                sourceDescription ?? "Unknown");

            WriteAppenders();
        }
        #endregion Public methods
        #region Private methods
        /// <summary>
        /// External entities are disabled below by clearing XmlResolver, which is why LoadXml is
        /// not used.
        /// </summary>
        [SuppressMessage("Microsoft.Security.Xml", "CA3057:DoNotUseLoadXml", Justification="The configuration is not read from the standard configuration file.")]
        [Pure]
        private static XmlElement GetLog4NetXmlElement(
            string xmlConfigurationText)
        {
            var configDocument = new XmlDocument();
            configDocument.XmlResolver = null;
            using (var stringReader = new StringReader(xmlConfigurationText))
            {
                try
                {
                    configDocument.Load(stringReader);
                }
                catch (XmlException ex)
                {
                    throw new ArgumentException(
                        "The log4net configuration is invalid.",
                        "xmlConfigurationText",
                        ex);
                }
            }

            // GetElementsByTagName searches the whole document, so the log4net element may be
            // nested inside another root such as an application configuration file; only the first
            // match is used.
            XmlNodeList log4NetNodes =
                configDocument.GetElementsByTagName("log4net");
            if (0 == log4NetNodes.Count)
            {
                throw new ArgumentException(
                    "The log4net root element is missing.",
                    "xmlConfigurationText");
            }

            return (XmlElement)log4NetNodes[0];
        }

        /// <summary>
        /// Gets the specified log4Net configuration template.
        /// </summary>
        /// <param name="templateName">
        /// The file name (including the file extension) of the configuration
        /// template.
        /// </param>
        /// <param name="settingsDirectoryPath">
        /// The absolute path of an application settings directory to be used
        /// to look up the configuration file. May be null.
        /// </param>
        /// <returns>
        /// The specified template.
        /// </returns>
        private static Log4NetConfiguration GetConfigurationTemplateInternal(
            string templateName,
            string settingsDirectoryPath)
        {
            // GetEntryAssembly returns null when called from unmanaged code, and Location is then
            // read from a null reference; this lookup expects to run in a normal executable.
            Assembly entryAssembly = Assembly.GetEntryAssembly();

            // Use the directory of the entry assembly as the first search
            // directory
            string executableDirectory = Path.GetDirectoryName(
                entryAssembly.Location);
            // An empty directory name turns into a null path, which TryLoadFromFile treats as "no
            // file here" instead of resolving a bare file name against the working directory.
            string configurationFilePath =
                string.IsNullOrEmpty(executableDirectory) ?
                null :
                Path.Combine(executableDirectory, templateName);
            // A file found here wins even if it is invalid: the constructor then throws instead of
            // falling back to the next location.
            Log4NetConfiguration ret = TryLoadFromFile(configurationFilePath);
            if (ret != null)
            {
                return ret;
            }

            // Next search option is a directory where application settings are
            // kept
            configurationFilePath =
                string.IsNullOrEmpty(settingsDirectoryPath) ?
                null :
                Path.Combine(settingsDirectoryPath, templateName);
            ret = TryLoadFromFile(configurationFilePath);
            if (ret != null)
            {
                return ret;
            }

            // Ultimately, a file with the same name as the requested
            // template must be embedded with the entry assembly
            return GetTemplateFromResource(entryAssembly, templateName);
        }

        private static void ThrowIfNull(object argument, string argumentName)
        {
            if (null == argument)
            {
                throw new ArgumentNullException(argumentName);
            }
        }

        /// <summary>
        /// Tries to load a Log4Net configuration from a file.
        /// </summary>
        /// <param name="filePath">
        /// The absolute path of the configuration file. May be null.
        /// </param>
        /// <returns>
        /// The configuration contained in the file or null if the file did not
        /// exist.
        /// </returns>
        private static Log4NetConfiguration TryLoadFromFile(string filePath)
        {
            // null indicates that no configuration file could be found for
            // the type of loading operation that is currently being attempted
            if (null != filePath && File.Exists(filePath))
            {
                string sourceDescription = string.Format(
                    CultureInfo.InvariantCulture,
                    "File \"{0}\"",
                    filePath);
                return new Log4NetConfiguration(
                    File.ReadAllText(filePath),
                    sourceDescription);
            }

            // No file
            return null;
        }

        /// <summary>
        /// Loads a Log4Net configuration from an embedded resource.
        /// </summary>
        /// <param name="entryAssembly">
        /// The assembly that is searched for the template.
        /// </param>
        /// <param name="templateName">
        /// The file name (including the file extension) of the configuration
        /// template.
        /// </param>
        /// <returns>
        /// The configuration that was read from the embedded resource.
        /// </returns>
        private static Log4NetConfiguration GetTemplateFromResource(
            Assembly entryAssembly,
            string templateName)
        {
            // Resource names carry the default namespace as a prefix, so matching is by suffix and
            // case-insensitive; "Log4net.xml" matches "GalvaNex.Log4net.xml".
            string[] embeddedResourceNames =
                entryAssembly.GetManifestResourceNames();

            var matchingResources =
                from name in embeddedResourceNames
                where
                    name.EndsWith(
                        templateName,
                        StringComparison.OrdinalIgnoreCase)
                select
                    name;

            // With several matching suffixes the first one in manifest order is used, which is not
            // guaranteed to be alphabetical.
            if (matchingResources.Any())
            {
                // Get the first matching resource only
                string matchingResourceName = matchingResources.First();

                using (Stream resourceStream =
                    entryAssembly.GetManifestResourceStream(
                        matchingResourceName))
                {
                    // A name taken from GetManifestResourceNames should always give a stream, so
                    // null here means an unexpected state.
                    if (null == resourceStream)
                    {
                        throw new AssertException();
                    }

                    using (var templateResource = new StreamReader(
                      resourceStream))
                    {
                        string sourceDescription = string.Format(
                            CultureInfo.InvariantCulture,
                            "Embedded resource {0}",
                            matchingResourceName);
                        return new Log4NetConfiguration(
                            templateResource.ReadToEnd(),
                            sourceDescription);
                    }
                }
            }

            string exceptionText = string.Format(
                CultureInfo.InvariantCulture,
                "Could not find any template using the name {0}",
                templateName);
            throw new ArgumentException(exceptionText, "templateName");
        }

        /// <summary>
        /// Grants full control of the log files of all file appenders to the
        /// built-in users and power users groups.
        /// </summary>
        private static void SetLogFileSecurityLevels()
        {
            // All repositories are scanned, so file appenders configured by other code are also
            // given the added access rights.
            foreach (ILoggerRepository repository in LogManager.GetAllRepositories())
            {
                foreach (IAppender appender in repository.GetAppenders())
                {
                    var fileAppender = appender as FileAppender;
                    if (null != fileAppender)
                    {
                        // Logging was initialized from this configuration
                        // instance, so we know that the file exists
                        SetSecurityLevelMinimum(fileAppender.File);
                    }
                }
            }
        }

        /// <summary>
        /// Specializes a configuration template's OutputDebugStringAppender
        /// element.
        /// </summary>
        /// <param name="configurationText">
        /// The configuration text to be modified.
        /// </param>
        /// <param name="processName">
        /// The name of the current process.
        /// </param>
        /// <returns>
        /// The new configuration text.
        /// </returns>
        private static string ResolveOutputDebugStringAppenderTemplate(
            string configurationText,
            string processName)
        {
            // The process name is wrapped in brackets, so "[ProcessName]" becomes for example
            // "[GalvaNex]" and the bracketed form stays in the text.
            string newContent = string.Format(
                CultureInfo.InvariantCulture,
                "[{0}]",
                processName);

            // Plain text replacement: every occurrence in the configuration is changed, not just
            // inside the OutputDebugStringAppender element.
            return configurationText.Replace(
                ProcessNameTemplate,
                newContent);
        }

        /// <summary>
        /// Specializes the templated file appender elements.
        /// </summary>
        /// <param name="configurationText">
        /// The configuration text to be modified.
        /// </param>
        /// <param name="fileDestinationDirectory">
        /// The directory to where the file appenders should log.
        /// </param>
        /// <param name="processName">
        /// The name of the current process.
        /// </param>
        /// <param name="maximumFileSizeOverride">
        /// The value to set as the maximum file size for log files.
        /// </param>
        /// <returns>
        /// The new configuration text.
        /// </returns>
        private static string ResolveFileAppenderTemplates(
            string configurationText,
            string fileDestinationDirectory,
            string processName,
            string maximumFileSizeOverride)
        {
            // Create a directory at the destination path if it does not exist
            // yet.
            if (!Directory.Exists(fileDestinationDirectory))
            {
                // The directory must exist before log4net is configured; otherwise the file
                // appenders could not open their files.
                Directory.CreateDirectory(fileDestinationDirectory);
            }

            // Replace template elements with actual file names
            string normalFilePath = Path.Combine(
                fileDestinationDirectory,
                processName + ".log");
            // For process "Tool" in "C:\Logs" this gives "C:\Logs\Tool.log"; the warnings and
            // fatal files follow as "Tool.warnings.log" and "_Tool.FATAL.log".
            configurationText = configurationText.Replace(
                DetailedFileAppenderTemplate,
                normalFilePath);

            string warningsFilePath = Path.Combine(
                fileDestinationDirectory,
                processName + ".warnings.log");
            configurationText = configurationText.Replace(
                WarningsFileAppenderTemplate,
                warningsFilePath);

            string fatalsFilePath = Path.Combine(
                fileDestinationDirectory,
                "_" + processName + ".FATAL.log");
            configurationText = configurationText.Replace(
                FatalFileAppenderTemplate,
                fatalsFilePath);

            // Override the maximum file size if necessary
            if (null != maximumFileSizeOverride)
            {
                // This matches the literal text "10MB" anywhere in the configuration, so the
                // template must not use that value for any other setting.
                configurationText = configurationText.Replace(
                    DefaultMaximumFileSize,
                    maximumFileSizeOverride);
            }

            return configurationText;
        }

        /// <summary>
        /// Writes information about the active repositories and their
        /// appenders.
        /// </summary>
        private static void WriteAppenders()
        {
            Log.Debug("Current log4net appenders:");

            ILoggerRepository[] repositories = LogManager.GetAllRepositories();
            foreach (ILoggerRepository repository in repositories)
            {
                Log.DebugFormat("  Repository: {0}", repository.Name);

                foreach (IAppender appender in repository.GetAppenders())
                {
                    Log.DebugFormat("    Appender: {0}", appender.Name);

                    var fileAppender = appender as FileAppender;
                    if (null != fileAppender)
                    {
                        Log.DebugFormat("      File \"{0}\"", fileAppender.File);
                    }
                }
            }
        }

        /// <summary>
        /// Open the file; security level of the file will be read and set to
        /// minimum.
        /// </summary>
        /// <param name="filePath">File that will have the security modified.</param>
        private static void SetSecurityLevelMinimum(string filePath)
        {
            // Both rules add FullControl to the existing ACL rather than replacing it, so repeated
            // activation only adds duplicate rules.
            var users = new SecurityIdentifier(
                WellKnownSidType.BuiltinUsersSid,
                null);
            var powerUsers = new SecurityIdentifier(
                WellKnownSidType.BuiltinPowerUsersSid,
                null);

            // Failures are logged and not rethrown, so logging keeps working even when access
            // rights cannot be changed.
            try
            {
                FileSecurity fileSecurity = File.GetAccessControl(filePath);

                fileSecurity.AddAccessRule(
                    new FileSystemAccessRule(
                        users,
                        FileSystemRights.FullControl,
                        AccessControlType.Allow));

                fileSecurity.AddAccessRule(
                    new FileSystemAccessRule(
                        powerUsers,
                        FileSystemRights.FullControl,
                        AccessControlType.Allow));

                File.SetAccessControl(filePath, fileSecurity);
            }
            catch (IOException e)
            {
                Log.Error("An I/O error occurred while opening the file. " + e);
            }
            catch (UnauthorizedAccessException e)
            {
                Log.ErrorFormat("Could not modify file security: {0}", e);
            }
            catch (ArgumentException e)
            {
                Log.Error("Error when creating FileSystemAccessRule. " + e);
            }
            catch (PlatformNotSupportedException e)
            {
                Log.ErrorFormat("File security is not supported on this platform: {0}", e);
            }
        }

        /// <summary>
        /// Specializes a configuration template into a destination
        /// configuration.
        /// </summary>
        /// <param name="processName">
        /// The name of the current process.
        /// </param>
        /// <param name="fileDestinationDirectory">
        /// The directory to where the filename file appenders should log.
        /// </param>
        /// <param name="maximumFileSizeOverride">
        /// The value to set as the maximum file size for log files.
        /// </param>
        /// <returns>
        /// The specialized configuration.
        /// </returns>
        private Log4NetConfiguration InternalResolveTemplate(
            string processName,
            string fileDestinationDirectory,
            string maximumFileSizeOverride)
        {
            // Bring the configuration text to a local variable
            string newConfigurationText = xmlConfigurationText;

            // Resolve templates
            newConfigurationText = ResolveOutputDebugStringAppenderTemplate(
                newConfigurationText,
                processName);

            // The process name replacement must come first: file paths built below contain the
            // process name and are not meant to be rewritten again.
            newConfigurationText = ResolveFileAppenderTemplates(
                newConfigurationText,
                fileDestinationDirectory,
                processName,
                maximumFileSizeOverride);

            // The result keeps the original source description, so the log still shows where the
            // template came from; a null description stays null.
            return null == sourceDescription ?
                new Log4NetConfiguration(newConfigurationText) :
                new Log4NetConfiguration(
                    newConfigurationText,
                    sourceDescription);
        }
        #endregion Private methods
        #region Private constants
        /// <summary>
        /// The default, uninitialized value of the maximum file size for log
        /// files.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This value must be identical to the one found in the log4net
        /// configuration file.
        /// </para>
        /// </remarks>
        private const string DefaultMaximumFileSize = "10MB";

        /// <summary>
        /// The "FileAppender" template in the log4net configuration
        /// file.
        /// </summary>
        private const string DetailedFileAppenderTemplate =
            "*DetailedFileAppender template*";

        /// <summary>
        /// The "Warnings.FileAppender" template in the log4net configuration
        /// file.
        /// </summary>
        private const string WarningsFileAppenderTemplate =
            "*WarningsFileAppender template*";

        /// <summary>
        /// The "FATAL.FileAppender" template in the log4net configuration
        /// file.
        /// </summary>
        private const string FatalFileAppenderTemplate =
            "*FatalFileAppender template*";

        /// <summary>
        /// The template for the process name in the log4net configuration
        /// file.
        /// </summary>
        private const string ProcessNameTemplate = "[ProcessName]";
        #endregion Private constants
        #region Private static fields
        private static readonly ILog Log = LogManager.GetLogger(
            "Telvonex.Diagnostics.Log4NetConfiguration"
        );
        #endregion Private static fields
    }
}
