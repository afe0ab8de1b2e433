/*
 * Starts the Windows Forms application. It first hooks handlers for unhandled exceptions on the UI
 * thread and on other threads, then activates log4net from a template, then runs MainForm until it
 * closes. Every directory property builds on TelvonexApplicationDataDirectory under the machine's
 * common application data folder, so all derived paths follow that one base.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Telvonex.Diagnostics;
using log4net;

namespace GalvaNex
{
	public static class Program
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(Program));

		private const string DefaultFileName = "RALNONO.FDB";
		private const string GalvaNexProgramDataDirectoryName = "TELVONEX Camera Station Database Maintainer";
		private const string TelvonexApplicationDataDirectoryName = "Telvonex Communications";
		private const string RalnonoServerProgramDataDirectoryName = "TELVONEX Camera Station Server";
		private const string RalnonoProgramDataDirectoryName = "TELVONEX Camera Station";

		/// <summary>
		/// The default database path is the server's data directory under the common application
		/// data folder, followed by RALNONO.FDB.
		/// </summary>
		internal static string DefaultDatabasePath
		{
			get { return Path.Combine(RalnonoServerDataDirectory, DefaultFileName); }
		}

		internal static string GalvaNexDataDirectory
		{
			// Passed to ResolveTemplate in Main together with the app domain's friendly name.
			get { return Path.Combine(TelvonexApplicationDataDirectory, GalvaNexProgramDataDirectoryName); }
		}

		private static string TelvonexApplicationDataDirectory
		{
			get
			{
				// CommonApplicationData is machine-wide rather than per-user, so every account
				// resolves the same paths.
				string commonProgramDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				return Path.Combine(commonProgramDataDirectory, TelvonexApplicationDataDirectoryName);
			}
		}

		private static string RalnonoServerDataDirectory
		{
			get { return Path.Combine(TelvonexApplicationDataDirectory, RalnonoServerProgramDataDirectoryName); }
		}

		/// <summary>
		/// Read only by Main, which passes it with the log4net.config file name to
		/// GetConfigurationTemplate.
		/// </summary>
		private static string RalnonoDataDirectory
		{
			get { return Path.Combine(TelvonexApplicationDataDirectory, RalnonoProgramDataDirectoryName); }
		}

		private static MainForm mainForm;

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		public static void Main()
		{
			// Add the event handler for handling non-UI thread exceptions to the event.
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

			// Add the event handler for handling UI thread exceptions to the event.
			Application.ThreadException += Application_ThreadException;

			// Logging is set up after both handlers are hooked, so an exception while loading the
			// configuration still reaches UnhandledException.
			Log4NetConfiguration configTemplate = Log4NetConfiguration.GetConfigurationTemplate("log4net.config", RalnonoDataDirectory);
			Log4NetConfiguration loggingConfiguration = configTemplate.ResolveTemplate(AppDomain.CurrentDomain.FriendlyName, GalvaNexDataDirectory);
			loggingConfiguration.Activate();

			// SetCompatibleTextRenderingDefault must be called before any window is created, which
			// is why MainForm is constructed only after these calls.
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			mainForm = new MainForm();
			Application.Run(mainForm);
		}

		private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			UnhandledException(e.Exception);
		}

		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			UnhandledException((Exception)e.ExceptionObject);
		}

		private static void UnhandledException(Exception exception)
		{
			// Both handlers end here: the exception is logged as fatal and shown in a message box
			// with no caption; for exceptions on non-UI threads, the runtime still ends the
			// process after this returns.
			Log.FatalFormat("Unhandled exception: {0}", exception);
			MessageBox.Show("Unhandled exception: " + exception, null, MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}
	}
}
