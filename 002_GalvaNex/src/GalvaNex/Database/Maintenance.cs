/*
 * Runs one maintenance pass on a database file as a chain of stages. It checks the path and the
 * file, reads the ODS version, validates the database and creates the .backup file through
 * FileUtils.CreateBackupFile. It then backs that file up to a compressed file and restores the
 * compressed file into the source path. Each stage starts the next from its completion handler, so
 * the order is fixed, and a failure at any stage goes to AbortMaintenance instead. Run state
 * (paths, connection strings, the pending operations and the start time) is set by
 * StartMaintenanceAsync and cleared by StopMaintenance. Callers follow the run only through the
 * three events.
 */
using System;
using System.Linq;
using System.IO;
using System.ComponentModel;
using FirebirdSql.Data.Services;
using System.Collections.Generic;
using System.Globalization;
using GalvaNex.IO;
using GalvaNex.Properties;
using Telvonex.Text;
using log4net;

namespace GalvaNex.Database
{
	/// <summary>
	/// Conducts database maintenance by performing a validation and a backup-restore operation.
	/// </summary>
	internal class Maintenance
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(Maintenance));

		/// <summary>
		/// Both extra file names are built by appending to the full source path, so a source of
		/// data.fdb gives data.fdb.backup and data.fdb.fbk beside it.
		/// </summary>
		private const string BackupFileExtension = ".backup";
		private const string CompressedFileExtension = ".fbk";
		/// <summary>
		/// ContainsAnyGbakError matches this prefix case-insensitively and only at the very start
		/// of a results line.
		/// </summary>
		private const string GbakErrorPrefix = "gbak: ERROR:";
		/// <summary>
		/// Passed as the file length for the compressed file in both the backup and the restore, so
		/// the restore describes the file the same way the backup wrote it.
		/// </summary>
		private const int BackupSegmentSize = 2048;
		/// <summary>
		/// Page size in bytes of the database the restore creates; the restore does not keep the
		/// source's own page size.
		/// </summary>
		private const int BackupPageSize = 16384;
		/// <summary>
		/// Used only when deleting the compressed file after a successful rebuild; the failure path
		/// passes its own count of 300.
		/// </summary>
		private const int FileDeleteRetryCount = 10;
		private static readonly TimeSpan FileDeleteRetryInterval = TimeSpan.FromMilliseconds(1000);
		/// <summary>
		/// Versions below 11.2 raise MaintenanceMinimumVersionUpgrade before any stage changes a
		/// file; for example, 10.1 and 11.1 raise it, while 11.2 and 12.0 do not.
		/// </summary>
		private static readonly Version minimumODSVersion = new Version(11, 2);

		/// <summary>
		/// Raised with true only from ProcessRebuildSuccess, and with false from every
		/// AbortMaintenance call.
		/// </summary>
		public event EventHandler<MaintenanceEventArgs> MaintenanceCompleted;

		/// <summary>
		/// A handler sets Cancel to stop a run on an old ODS version; leaving it false lets the run
		/// go on.
		/// </summary>
		public event EventHandler<CancelEventArgs> MaintenanceMinimumVersionUpgrade;

		public event EventHandler<MaintenanceProgressEventArgs> MaintenanceProgress;

		public string SourceConnectionString { get; private set; }

		public string BackupConnectionString { get; private set; }

		public string SourceDatabaseFile { get; private set; }

		/// <summary>
		/// True from StartMaintenanceAsync until StopMaintenance clears it.
		/// </summary>
		public bool IsBusy { get; private set; }

		public string BackupFileName
		{
			get { return SourceDatabaseFile + BackupFileExtension; }
		}

		private string CompressedFileName
		{
			get { return SourceDatabaseFile + CompressedFileExtension; }
		}

		/// <summary>
		/// Kept so that StopMaintenance can detach each completion handler; only the stages that
		/// were started are non-null.
		/// </summary>
		private AsyncDatabaseOperation<FbValidation> databaseValidation;
		private AsyncDatabaseOperation<FbBackup> databaseCompression;
		private AsyncDatabaseOperation<FbRestore> databaseRebuild;

		/// <summary>
		/// Recorded in UTC and later subtracted from DateTime.UtcNow in ProcessRebuildSuccess.
		/// </summary>
		private DateTime startTime;

		/// <summary>
		/// Each event gets an empty handler, so SendProgress, SendMaintenanceComplete and
		/// CheckOldOdsVersion can invoke it directly without a null check, even with no
		/// subscribers.
		/// </summary>
		public Maintenance()
		{
			MaintenanceCompleted += delegate
			{
			};
			MaintenanceProgress += delegate
			{
			};
			MaintenanceMinimumVersionUpgrade += delegate
			{
			};
		}

		/// <param name="sourceDatabaseFile"></param>
		public void StartMaintenanceAsync(string sourceDatabaseFile)
		{
			// All run state is set before any check, because the file check and every later stage
			// read these properties, and the connection strings and BackupFileName derive from
			// this path. The file check and the ODS read run on the caller's thread; only the
			// stages from validation on are started through ExecuteAsync.
			SourceDatabaseFile = sourceDatabaseFile;
			SourceConnectionString = DatabaseTools.GetConnectionString(SourceDatabaseFile);
			BackupConnectionString = DatabaseTools.GetConnectionString(BackupFileName);
			startTime = DateTime.UtcNow;
			IsBusy = true;
			StartFileCheck();
		}

		private void StartFileCheck()
		{
			FileInfo fileInfo;

			try
			{
				// FileInfo throws ArgumentException for an empty or malformed path, and
				// ArgumentNullException for null, which derives from it; both lead to the
				// InvalidDatabasePath abort.
				fileInfo = new FileInfo(SourceDatabaseFile);
			}
			catch (ArgumentException exc)
			{
				Log.WarnFormat("Could not open database file {0}: {1}", SourceDatabaseFile, exc);
				SendProgress(string.Format(CultureInfo.CurrentCulture, Resources.InvalidDatabasePath, SourceDatabaseFile));
				AbortMaintenance();
				return;
			}

			// Check if the file exists. If not, end maintenance.

			if (!VerifyFileExists(fileInfo))
			{
				AbortMaintenance();
				return;
			}

			// Reached only when the file exists; false means either the database could not be
			// opened or a handler cancelled the version check.
			if (!CheckDatabaseInformation(fileInfo))
			{
				AbortMaintenance();
				return;
			}

			StartValidation();
		}

		private bool VerifyFileExists(FileSystemInfo fileInfo)
		{
			if (fileInfo.Exists)
			{
				return true;
			}

			string message = string.Format(CultureInfo.CurrentCulture, Resources.DatabaseNotFound, SourceDatabaseFile);
			Log.WarnFormat("Database file \"{0}\" does not exist.", SourceDatabaseFile);

			SendProgress(message);
			return false;
		}

		private bool CheckDatabaseInformation(FileInfo fileInfo)
		{
			try
			{
				// Opens the database through its connection string; only an IOException from this
				// block is caught, and the message of its inner exception is the one reported.
				Version odsVersion = DatabaseTools.GetDatabaseInfoDatabaseInformation(SourceConnectionString);
				SendProgress(string.Format(CultureInfo.CurrentCulture, Resources.OpenedDatabase, SourceDatabaseFile));
				SendProgress(string.Format(CultureInfo.CurrentCulture, Resources.DatabaseSize, DataSizeToString.GetByteSizeText(fileInfo.Length)));
				SendProgress(string.Format(CultureInfo.CurrentCulture, Resources.ODSVersion, odsVersion.Major, odsVersion.Minor));

				LogEstimatedMaintenanceTime(fileInfo.Length);

				if (!CheckOldOdsVersion(odsVersion))
				{
					return false;
				}

				return true;
			}
			catch (IOException exc)
			{
				SendProgress(string.Format(CultureInfo.InvariantCulture, Resources.CouldNotOpenDatabaseConnection, exc.InnerException.Message));
				return false;
			}
		}

		private void LogEstimatedMaintenanceTime(long databaseSize)
		{
			// Item1 and Item2 are the low and high ends of the estimate, which the log line
			// formats as minutes.
			Tuple<double, double> estimatedMaintenanceTime = DatabaseTools.EstimateMaintenanceTime(databaseSize);
			Log.InfoFormat("Estimated maintenance time: {0} to {1} minutes.", estimatedMaintenanceTime.Item1, estimatedMaintenanceTime.Item2);

			string message = string.Format(CultureInfo.InvariantCulture, Resources.EstimatedMaintenanceTime,
				estimatedMaintenanceTime.Item1, estimatedMaintenanceTime.Item2);
			SendProgress(message);
		}

		private bool CheckOldOdsVersion(Version odsVersion)
		{
			if (odsVersion < minimumODSVersion)
			{
				// A new CancelEventArgs starts with Cancel false, so with only the constructor's
				// empty handler the run continues.
				CancelEventArgs e = new CancelEventArgs();
				MaintenanceMinimumVersionUpgrade(this, e);
				return !e.Cancel;
			}

			return true;
		}

		private void StartValidation()
		{
			// Runs a full validation of the source database; its result lines are forwarded as
			// progress only when it succeeds.
			FbValidation validation = new FbValidation
			{
				ConnectionString = SourceConnectionString,
				Options = FbValidationFlags.ValidateDatabase | FbValidationFlags.CheckDatabase | FbValidationFlags.Full
			};
			databaseValidation = new AsyncDatabaseOperation<FbValidation>(validation, validation.Execute);

			SendProgress(Resources.ValidatingDatabase);
			Log.Info("Validating database...");

			// Attached before ExecuteAsync so the completion is not missed.
			databaseValidation.ExecutionCompleted += HandleValidationCompleted;
			databaseValidation.ExecuteAsync();
		}

		private void HandleValidationCompleted(object sender, DatabaseOperationCompletedEventArgs e)
		{
			// Only a null Error counts as success here; unlike the later two stages, the
			// validation results are not scanned for gbak error lines.
			if (e.Error == null)
			{
				SendProgress(Resources.ValidationCompleted);
				Log.Info("Validation completed.");
				SendProgress(e.Results);

				string message = string.Format(CultureInfo.InvariantCulture, Resources.CreateBackupFile, BackupFileName);
				SendProgress(message);

				// Reached only after validation passes, so a database that fails validation never
				// gets a .backup file; the backup stage below reads this file, not the source.
				FileUtils.CreateBackupFile(SourceDatabaseFile, BackupFileName);

				StartCompression();
			}
			else
			{
				SendProgress(Resources.ValidationFailed);
				AbortMaintenance();
			}
		}

		private void StartCompression()
		{
			// Backs up the .backup file through BackupConnectionString rather than the source;
			// Verbose is set, and the completion handler scans the results for gbak error lines.
			FbBackup backup = new FbBackup
			{
				ConnectionString = BackupConnectionString,
				Verbose = true,
			};
			backup.BackupFiles.Add(new FbBackupFile(CompressedFileName, BackupSegmentSize));
			databaseCompression = new AsyncDatabaseOperation<FbBackup>(backup, backup.Execute);

			SendProgress(Resources.CompressingDatabase);
			Log.Info("Compressing database");

			databaseCompression.ExecutionCompleted += HandleCompressionCompleted;
			databaseCompression.ExecuteAsync();
		}

		private void HandleCompressionCompleted(object sender, DatabaseOperationCompletedEventArgs e)
		{
			if (e.Error == null)
			{
				// An operation can finish without an exception and still report a gbak error line,
				// so both conditions lead to an abort.
				if (ContainsAnyGbakError(e.Results))
				{
					Log.Warn("gbak error detected.");
					SendProgress(Resources.CompressionFailed);
					AbortMaintenance();
				}
				else
				{
					SendProgress(Resources.CompressionCompleted);
					Log.Info("Compression completed.");
					StartRebuild();
				}
			}
			else
			{
				SendProgress(Resources.CompressionFailed);
				AbortMaintenance();
			}
		}

		private void StartRebuild()
		{
			// Restores into the source path with the Create flag and the fixed page size, reading
			// the compressed file written by the previous stage.
			FbRestore restore = new FbRestore
			{
				ConnectionString = SourceConnectionString,
				Verbose = true,
			};
			restore.BackupFiles.Add(new FbBackupFile(CompressedFileName, BackupSegmentSize));
			restore.Options = FbRestoreFlags.Create;
			restore.PageSize = BackupPageSize;
			databaseRebuild = new AsyncDatabaseOperation<FbRestore>(restore, restore.Execute);

			SendProgress(Resources.RebuildingDatabase);
			Log.Info("Rebuilding database.");
			databaseRebuild.ExecutionCompleted += HandleRebuildCompleted;
			databaseRebuild.ExecuteAsync();
		}

		private void HandleRebuildCompleted(object sender, DatabaseOperationCompletedEventArgs e)
		{
			if (e.Error == null)
			{
				if (ContainsAnyGbakError(e.Results))
				{
					Log.Warn("gbak error detected.");
					ProcessRebuildFailure();
				}
				else
				{
					ProcessRebuildSuccess();
				}
			}
			else
			{
				ProcessRebuildFailure();
			}
		}

		private void ProcessRebuildSuccess()
		{
			SendProgress(Resources.RebuildCompleted);
			Log.Info("Rebuild completed.");

			Log.InfoFormat("Deleting file \"{0}\"", CompressedFileName);

			// The delete comes before StopMaintenance because CompressedFileName is built from
			// SourceDatabaseFile; once that is null the name would collapse to just ".fbk".
			if (!FileUtils.TryDeleteFile(CompressedFileName, FileDeleteRetryCount, FileDeleteRetryInterval))
			{
				// Assert: failed to delete file.
				throw new Telvonex.Diagnostics.AssertException("Failed to delete file.");
			}

			StopMaintenance();

			// The total hours are shown, so a run of 25 hours shows as 25 hours.
			TimeSpan elapsedTime = DateTime.UtcNow - startTime;
			// Minutes and Seconds are components of the span, so a run of 1 h 5 min 9 s is shown
			// as 1, 5 and 9.
			string message = string.Format(CultureInfo.InvariantCulture, Resources.ElapsedTime,
				(int)elapsedTime.TotalHours, elapsedTime.Minutes, elapsedTime.Seconds);
			SendProgress(message);

			SendMaintenanceComplete(true);
		}

		private void ProcessRebuildFailure()
		{
			SendProgress(Resources.RebuildFailed);

			// Removes the partly restored source and the compressed file, because AbortMaintenance
			// moves the .backup file back only when nothing is at the source path.
			if (File.Exists(SourceDatabaseFile))
			{
				Log.InfoFormat("Deleting file \"{0}\"", SourceDatabaseFile);

				// Passes 300 and one second here instead of FileDeleteRetryCount, a much larger
				// allowance than the success path gives.
				if (!FileUtils.TryDeleteFile(SourceDatabaseFile, 300, TimeSpan.FromSeconds(1)))
				{
					// Assert: failed to delete file.
					throw new Telvonex.Diagnostics.AssertException("Failed to delete file.");
				}
			}

			if (File.Exists(CompressedFileName))
			{
				Log.InfoFormat("Deleting file \"{0}\"", CompressedFileName);

				if (!FileUtils.TryDeleteFile(CompressedFileName, 300, TimeSpan.FromSeconds(1)))
				{
					// Assert: failed to delete file.
					throw new Telvonex.Diagnostics.AssertException("Failed to delete file.");
				}
			}

			AbortMaintenance();
		}

		private void AbortMaintenance()
		{
			// SourceDatabaseFile is null once StopMaintenance has run, so an abort after that
			// point skips the move and the cleanup but still raises MaintenanceCompleted with
			// false.
			if (SourceDatabaseFile != null)
			{
				Log.Info("Maintenance has been aborted. The database is left unmodified.");
				SendProgress(Resources.MaintenanceAborted);

				// The .backup file is moved back only when no file exists at the source path;
				// otherwise both files are left as they are.
				if (!File.Exists(SourceDatabaseFile) && File.Exists(BackupFileName))
				{
					Log.InfoFormat("Move \"{0}\" to \"{1}\"", BackupFileName, SourceDatabaseFile);
					File.Move(BackupFileName, SourceDatabaseFile);
				}

				// Called after the move because BackupFileName depends on SourceDatabaseFile,
				// which StopMaintenance clears.
				StopMaintenance();
			}

			SendMaintenanceComplete(false);
		}

		private void StopMaintenance()
		{
			// Detaches the handler of each started stage, so a later completion from that
			// operation no longer reaches this instance.
			if (databaseValidation != null)
			{
				databaseValidation.ExecutionCompleted -= HandleValidationCompleted;
				databaseValidation = null;
			}

			if (databaseCompression != null)
			{
				databaseCompression.ExecutionCompleted -= HandleCompressionCompleted;
				databaseCompression = null;
			}

			if (databaseRebuild != null)
			{
				databaseRebuild.ExecutionCompleted -= HandleRebuildCompleted;
				databaseRebuild = null;
			}

			SourceDatabaseFile = null;
			SourceConnectionString = null;
			BackupConnectionString = null;
			IsBusy = false;
		}

		private static bool ContainsAnyGbakError(IEnumerable<string> results)
		{
			// For example, "GBAK: error: x" matches, while "  gbak: ERROR:" with a leading space,
			// or the prefix in mid-line, does not; an empty sequence gives false.
			return results.Any(s => s.IndexOf(GbakErrorPrefix, StringComparison.OrdinalIgnoreCase) == 0);
		}

		/// <summary>
		/// Two overloads: this one sends a single line, and the next sends a batch of lines such as
		/// validation results; both wrap the text in MaintenanceProgressEventArgs.
		/// </summary>
		private void SendProgress(string message)
		{
			MaintenanceProgress(this, new MaintenanceProgressEventArgs(message));
		}

		private void SendProgress(IEnumerable<string> message)
		{
			MaintenanceProgress(this, new MaintenanceProgressEventArgs(message));
		}

		private void SendMaintenanceComplete(bool succeeded)
		{
			MaintenanceCompleted(this, new MaintenanceEventArgs(succeeded));
		}
	}
}
