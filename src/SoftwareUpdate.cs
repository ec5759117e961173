/*
 * Checks an update server for a newer release and, if one is found, offers it in a notification
 * whose click downloads the file into the temp folder. A downloaded zip is installed in place: the
 * install directory's files are moved into the "old" backup folder, the extracted files are copied
 * in, and the executable is restarted, with each failure point undoing only what earlier steps
 * did. Any other file is started as an installer. After a failed update a warning offers a retry
 * and, unless it is clicked, the app shuts down after kShutdownDelay. The URL found by the check
 * is the state the later steps share.
 */
using System;
using solrarel;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using Solrarel.Diagnostics;
using System.Net;
using Solrarel.Net.RestApi;
using Solrarel.UIDependencies;
using System.Threading;
using System.Threading.Tasks;
using Solrarel;
using System.IO.Compression;

namespace solrarel
{
	/// <summary>
	/// Class for handling software updates.
	/// </summary>
	public class SoftwareUpdate
	{

		/// <summary>
		/// The full Path to the currently running Solrarel executable
		/// </summary>
		static readonly String _solrarelExePath;

		/// <summary>
		/// The directory of the currently running Solrarel executable
		/// </summary>
		static readonly String _solrarelDir;

		/// <summary>
		/// The directory we use to store backups of the currently running Solrarel version
		/// </summary>
		static readonly String _backupDir;

		/// <summary>
		/// After a self-update fails, we restart Solrarel with the update prompt waiting.
		/// But we also want to fail safe and just shut down if we don't receive any input after this amount.
		/// </summary>
		static readonly TimeSpan kShutdownDelay = TimeSpan.FromSeconds(10);

		static SoftwareUpdate() {
			// Grab the path of the currently running solrarel - don't just use System.Environment.ProcessPath
			// because that may have different path representation.
			_solrarelExePath = Assembly.GetExecutingAssembly().Location;
			_solrarelDir = Path.GetDirectoryName(_solrarelExePath);
			// The backup folder sits inside the install directory; the moves and copies below only
			// enumerate top-level files, so the folder itself is never moved or overwritten.
			_backupDir = Path.Combine(_solrarelDir, "old");
		}

		/// <summary>
		/// URL where the installer or update zip is located on the server.
		/// </summary>
		private Uri _downloadUrl;

		/// <summary>
		/// Cancellation handler for the shutdown that happens after a self update fails
		/// </summary>
		private CancellationTokenSource _shutdownCancellationSource;

		/// <summary>
		/// Check if there is a new version available.
		/// </summary>
		public async void CheckForNewVersion(Action completion)
		{
			// completion is called on every path except the one that shows the update offer; on
			// that path this method never calls it.
			if (Properties.Resources.enable_automatic_updates != "true")
			{
				Log.Debug("Automatic updates are disabled.");
				completion();
				return;
			}

			if (!Solrarel.Configuration.LucioConfig.Profiles.Active.Updates.Enabled)
			{
				Log.Debug("Updates disabled through Lucio.json");
				completion(); 
				return;
			}

			if (!BroadcastManager.IsIdle) 
			{
				Log.Debug("Automatic updates disabled because broadcast is live.");
				completion();
				return;
			}

			// Removes the backup left by an earlier self-update, which still holds the previous
			// version's files after a successful restart.
			DeleteBackupDir();

			try
			{
				var fetchedVersion = await FetchVersion();

				var thisVersion = ThisProcessVersion();

				// A null result from FetchVersion, which means the fetch failed, leaves
				// _downloadUrl null and ends in completion as if no update existed.
				_downloadUrl = fetchedVersion?.Location;

				if ((_downloadUrl != null) && (thisVersion.CompareTo(fetchedVersion) < 0))
				{
					// The offer and the in-game overlay are UI work, so they run on the dispatcher
					// thread; the overlay is shown only while a game is captured.
					UIApp.Current.Dispatcher.Invoke(() => {
						this.SoftwareUpdateNotification(fetchedVersion);

						var game = BroadcastManager.Broadcast.CapturedGame;

						if (game != null)
						{
							UIInstructionOverlayWindow.SoftwareUpdateNotification(game, fetchedVersion);
						}
					});
				}
				else
				{
					completion();
                }
			}
			catch (Exception e)
			{
				// An async void method cannot hand an exception to its caller, so any failure here
				// is logged and completion still runs.
				Log.Error($"Caught exception checking for new software version. {e}");
				completion();
			}
		}

		/// <summary>
		/// Determine the version of Solrarel that is running
		/// </summary>
		private ProductVersionDetails ThisProcessVersion()
		{
			// Built from the entry assembly's file version, with FileBuildPart stored as Revision
			// and FilePrivatePart stored as Build.
			var versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);

			return new ProductVersionDetails
			{
				Major = versionInfo.FileMajorPart,
				Minor = versionInfo.FileMinorPart,
				Revision = versionInfo.FileBuildPart,
				Build = versionInfo.FilePrivatePart
			};
		}

		/// <summary>
		/// Fetch version information from the update server.
		/// </summary>
		private async Task<ProductVersionDetails> FetchVersion()
		{
			var versionURL = Properties.Resources.w3_version_url;

			// The prerelease setting switches the check to the internal version URL.
			if (Solrarel.Configuration.LucioConfig.Profiles.Active.Updates.AllowPrerelease)
			{
				versionURL = Properties.Resources.w3_version_url_INTERNAL;
			}

			try
			{
				var fetchedVersion = await StaticApi.GetProductVersionAsync(versionURL);
				Log.Debug($"Fetched version file reporting {fetchedVersion} as the latest version.");
				return fetchedVersion;
			}
			catch (Exception e)
			{
				Log.Exception(e);
			}

			// Any fetch failure is logged and reported as null rather than thrown.
			return null;
		}

		/// <summary>
		/// Add the system tray notification for a new version and handle the click.
		/// </summary>
		public void SoftwareUpdateNotification(ProductVersionDetails version)
		{
			UINotificationWindow.Info(
			    Properties.Resources.UpdateAvailable,
			    $"{Properties.Resources.WindowTitle} {version} {Properties.Resources.RequiredToStream}",
			    $"{Properties.Resources.DownloadSolrarel} {version}",
			    () => DoSoftwareUpdate(),
			    false
			);
		}

		/// <summary>
		/// Download the update zip and then run the update
		/// </summary>
		private void DoSoftwareUpdate()
		{
			UINotificationWindow.Info(Properties.Resources.UpdateDownloadTitle, Properties.Resources.UpdateWaitMessage, null, null, true);

			// Determine the extension of the file we are downloading
			// this lets us update to either an update zip, or -- if needed -- an installer
			var extension = Path.GetExtension(_downloadUrl.AbsolutePath);

			var fileName = Path.GetFileNameWithoutExtension(_downloadUrl.AbsolutePath);
			// A fresh GUID keeps a retried download, and the folder it is extracted to, apart from
			// an earlier one: "update.zip" becomes "update_<guid>.zip".
			var id = Guid.NewGuid();
			var filenameWithId = $"{fileName}_{id}" + extension;

			var tempDir = Path.GetTempPath();

			var pathToDownload = Path.Combine(tempDir, filenameWithId);

			WebClient client = new WebClient();

			// This will ensure that our completion handler is called on the UI thread.
			client.DownloadFileCompleted += Client_DownloadFileCompleted;
			// The path is passed again as the user state, which is how the completed handler
			// learns where the file was saved.
			client.DownloadFileAsync(_downloadUrl, pathToDownload, pathToDownload);
		}

		/// <summary>
		/// Called after the update, a zip file or an installer, is downloaded
		/// </summary>
		private void Client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
		{
			((WebClient)sender).Dispose();
			// A cancelled or failed download is not retried here: a warning is shown and the
			// shutdown sequence starts with kShutdownDelay.
			if (e.Cancelled || e.Error != null)
			{
				UINotificationWindow.Warning(
				    Properties.Resources.UpdateDownloadFailedTitle,
				    Properties.Resources.UpdateFailMessage,
				    null,
				    null,
				    false);

				UIApp.CurrentApp.StartShutdownSequence(kShutdownDelay);

				return;
			}

			string downloadedPath = e.UserState as string;

			// Only a .zip, in any letter case, is installed in place; every other extension is
			// launched as an installer.
			if (string.Equals(Path.GetExtension(downloadedPath), ".zip", StringComparison.OrdinalIgnoreCase))
			{
				this.SelfUpdate(downloadedPath);
			}
			else
			{
				this.RunInstaller(downloadedPath);
			}
		}

		/// <summary>
		/// Runs the installer file at the specified path, then exits
		/// </summary>
		private void RunInstaller(string installerName)
		{
			// The installer is started before shutdown begins, so it runs while this process
			// exits.
			Process.Start(installerName);

			// invoke a shutdown immediately
			UIApp.CurrentApp.StartShutdownSequence();
		}

		/// <summary>
		/// Update Solrarel in place, then restarts into the new version
		/// </summary>
		/// <param name="zipName"></param>
		private void SelfUpdate(string zipName)
		{
			// Each nested try guards one step, so a failure undoes only what finished: nothing
			// after a failed extraction or backup-folder creation, the moves after a failed move,
			// and both the copied files and the moves after a failed copy or restart.
			try
			{
				// Extract under the same directory we use for the backup
				var extractTo = this.ExtractZip(zipName);

				try
				{
					this.CreateBackupDir();

					try
					{
						// Move the current files into our backup directory, so we can restore them if needed
						this.MoveExistingFiles();

						try
						{
							// Copy the newly extracted files into the solrarel directory.
							this.CopyNewFiles(extractTo);

							try
							{
								// Replace this process with the new version
								this.StartNewVersion();
							}
							catch (Exception e)
							{
								// Failed to start new version.
								Log.Error("Failed to start new version: " + e.Message);
								this.RollbackAll();
							}
						}
						catch (Exception e)
						{
							// Failed to copy in the new file
							Log.Error("Failed to copy new file: " + e.Message);
							this.RollbackAll();
						}
					}
					catch (Exception e)
					{
						// Failed to move one of the existing files. Move back all the ones we did move.
						Log.Error("Failed to move in-use file: " + e.Message);
						this.RollbackMoves();
					}
				}
				catch (Exception e)
				{
					// Couldn't make our backup directory, nothing to roll back
					Log.Error("Failed to create update backup dir: " + e.Message);
					this.UpdateFailed();
				}
			}
			catch (Exception e) {
				// Couldn't extract the zipfile. Nothing to roll back
				Log.Error("Failed to extract update zip: " + e.Message);
				this.UpdateFailed();
			}
		}

		/// <summary>
		/// Create the backup directory, deleting it first if it already exists
		/// </summary>
		private void CreateBackupDir()
		{
			// Clearing first means the moves below never meet a name already present in the backup
			// folder.
			this.DeleteBackupDir();
			Directory.CreateDirectory(_backupDir);
        }

		/// <summary>
		/// Attempts to delete the backup directory. Errors are swallowed, since there is no action to take and we can just proceed.
		/// </summary>
		private void DeleteBackupDir()
		{
			try
			{
				// A file at the backup path is removed too, since Directory.CreateDirectory cannot
				// create a folder where a file of that name exists.
				if (Directory.Exists(_backupDir))
				{
					Directory.Delete(_backupDir, true);
				}
				else if (File.Exists(_backupDir))
				{
					File.Delete(_backupDir);
				}
			} catch (Exception e) {
				// Failures are only logged at debug level; callers go on regardless.
				Log.Debug("Failed to delete previous version files " + e.Message);
			}
        }

		/// <summary>
		/// Extract the specified zipfile, returns the path to the extracted version
		/// </summary>
		private string ExtractZip(string zipName)
		{
			UINotificationWindow.Info(Properties.Resources.UpdateInstallTitle, Properties.Resources.UpdateWaitMessage, null, null, true);

			// Extract into a folder adjacent to the zipfile
			var extractTo = Path.Combine(Path.GetDirectoryName(zipName), Path.GetFileNameWithoutExtension(zipName));

			// Extracts beside the zip into a folder named after it, so temp/update_<guid>.zip goes
			// into temp/update_<guid>.
			ZipFile.ExtractToDirectory(zipName, extractTo);

			return extractTo;
		}

		/// <summary>
		/// Moves the existing solrarel files into the backup directory
		/// </summary>
		private void MoveExistingFiles()
		{
			// Only top-level files are moved; subfolders, including the backup folder itself, stay
			// where they are.
			var files = Directory.EnumerateFiles(_solrarelDir);

			foreach (var file in files)
			{
				var dest = Path.Combine(_backupDir, Path.GetFileName(file));
				File.Move(file, dest);
			}
		}

		/// <summary>
		/// Copies new files from extractTo into the solrarel dir.
		/// </summary>
		private void CopyNewFiles(string extractTo)
		{
			// Copy all new files in the zip folder (all files of any type)
			var files = Directory.EnumerateFiles(extractTo);
			foreach (var file in files)
			{
				var dest = Path.Combine(_solrarelDir, Path.GetFileName(file));
				// Existing files are overwritten, and as with the moves only the top-level files
				// of the extracted folder are copied.
				File.Copy(file, dest, true);
			}
		}

		/// <summary>
		/// Replace this Solrarel process with the new version
		/// </summary>
		private void StartNewVersion()
		{
			// Start the new version with the self-update arg so we can show the new UI sooner
			Process.Start(_solrarelExePath, UIApp.kSelfUpdateArg);
			
			// Invoke a shutdown
			UIApp.CurrentApp.StartShutdownSequence();
		}

		/// <summary>
		/// Restore Solrarel to its state before the failed update
		/// </summary>
		private void RollbackAll()
		{
			// After the moves, every top-level file in the install directory came from the update,
			// so all of them are deleted before the backups return.
			var files = Directory.EnumerateFiles(_solrarelDir);

			foreach (var file in files)
			{
				File.Delete(file);
			}

			this.RollbackMoves();
		}

		/// <summary>
		/// An update failed, but we have not copied any files in, only moved out the previous versions to our backup location
		/// </summary>
		private void RollbackMoves()
		{
			var files = Directory.EnumerateFiles(_backupDir);

			foreach (var file in files)
			{
				var dest = Path.Combine(_solrarelDir, Path.GetFileName(file));
				// Each backup goes back under its old name; this also serves a partial move, since
				// it restores whatever reached the backup folder.
				File.Move(file, dest);
			}

			this.UpdateFailed();
		}

		/// <summary>
		/// Called when the self-update has failed. Offers to download the update again and
		/// shuts this process down after a timeout.
		/// </summary>
		private void UpdateFailed()
		{
			// After a rollback the backup folder is empty, so removing it loses nothing.
			this.DeleteBackupDir();

			// A shutdown timer left from an earlier failure is cancelled so that only the newest
			// one can shut the app down.
			if (_shutdownCancellationSource != null)
			{
				_shutdownCancellationSource.Cancel();
				_shutdownCancellationSource.Dispose();
            }

			_shutdownCancellationSource = new CancellationTokenSource();

			UINotificationWindow.Warning(Properties.Resources.UpdateFailText, Properties.Resources.UpdateFailMessage,
				null,
				() =>
			    {
				    // Clicking the retry stops this timer and downloads again from the same
				    // _downloadUrl.
				    this._shutdownCancellationSource.Cancel();
				    this._shutdownCancellationSource.Dispose();
				    this._shutdownCancellationSource = null;
				    this.DoSoftwareUpdate();
			    },
			    false
			);

			// The token is taken now, so the deferred check reads this source's state even after
			// the field is replaced or set to null.
			var cancellationToken = _shutdownCancellationSource.Token;

			ThreadUtilities.Defer(kShutdownDelay, () =>
			{
				// With no click within kShutdownDelay the shutdown sequence starts, given that
				// same delay.
				if (!cancellationToken.IsCancellationRequested)
				{
					UIApp.CurrentApp.StartShutdownSequence(kShutdownDelay);
				}
			});
		}
	}
}
