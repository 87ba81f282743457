/*
 * Provides static file-system helpers and the application's configuration-driven directory layout.
 * AddParameters registers configuration parameters whose set-value handlers write shared static
 * fields: root directory, input directory, buffer size and minimum drive size. The Directory*
 * properties then build their paths from those fields through ConcatenateDirectoryAndFile. Every
 * root directory assigned passes through ValidateDirectoryDefaultToSystemDirectoryDriveLetter,
 * which on Windows may swap its drive letter for the system drive's, using whatever minimum drive
 * size is in effect at that moment. Most copy overloads funnel into one Copy that skips unchanged
 * files and can replace, move or back up instead of plainly copying.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO
{
	public static class FileUtility
	{
		/// <summary>
		/// Cast into FileOptions so it can be handed straight to the FileStream constructor in
		/// ClearOsFileCache.
		/// </summary>
		private const FileOptions FileFlagNoBuffering = (FileOptions)0x20000000;

		public const int OneMegaByte = 1024 * 1024;
		public const string SubDirectoryCache = "cache";
		public const string SubDirectoryInput = "input";
		public const string SubDirectoryInstall = "install";
		public const string SubDirectoryLog = "log";
		public const string SubDirectoryOutput = "output";
		public const string SubDirectoryWorking = "working";

		/// <summary>
		/// Assigned once in the static constructor: the system drive root on Windows (for example
		/// "C:\"), "/var" elsewhere.
		/// </summary>
		public static readonly string RootDrive;

		private const string ParameterFileDefaultBufferSize = "FileDefaultBufferSize";
		private const string ParameterFileDefaultBufferSizeDescription = "Specifies the default buffer size to use for IO operations.";

		internal const string ParameterRootDirectory = "RootDirectory";
		private const string ParameterRootDirectoryDescription = "Specifies the root-directory, under which the application "
			+ "reads/writes its files.";

		private const string ParameterInputDirectory = "InputDirectory";
		private const string ParameterInputDirectoryDescription =
			"Specifies the input-directory, under which server "
			+ "applications expect to find feeder files.  By default, it'll look for the 'input' directory under the 'RootDirectory'.";

		private const string ParameterRootDirectoryMinDriveSize = "RootDirectoryMinDriveSize";
		private const string ParameterRootDirectoryMinDriveSizeDescription =
			"Specifies the minimum size (in bytes) of the 'RootDirectory' drive, whereby if this size is not exceeded, it'll "
			+ "cause the 'RootDirectory' drive to switch to using the 'System' drive, provided the 'System' drive is larger "
			+ "than the 'RootDirectory' drive.";
		private static readonly ConfigParameterIntegerLimits ParameterRootDirectoryMinDriveSizeLimits =
			new ConfigParameterIntegerLimits(5000000000L, 1000000000L, 10000000000L);  // Min: 10 digits to include for possible 64-bit value.

		/// <summary>
		/// Captures the path without trailing slashes or surrounding whitespace; for example
		/// "C:\data\\" yields "C:\data". The group needs at least two characters unless it is ".",
		/// so a single-character name such as "a" does not match.
		/// </summary>
		private static readonly Regex RegexRemoveTrailingSlashes = new Regex(@"\s*(\S.+?|\.)[/\\]*\s*$", RegexOptions.Compiled);
		/// <summary>
		/// Always matches a single-line value, capturing everything after any leading slashes; for
		/// example "\\logs\a.txt" yields "logs\a.txt".
		/// </summary>
		private static readonly Regex RegexRemoveLeadingSlashes = new Regex(@"^[/\\]*(.*)$", RegexOptions.Compiled);
		/// <summary>
		/// Matches only paths that start with a drive letter, a colon and a slash, so UNC and
		/// relative paths never match.
		/// </summary>
		private static readonly Regex RegexDriveLetter = new Regex(@"^([a-z]):[\/\\].+$", RegexOptions.Compiled|RegexOptions.IgnoreCase);

		/// <summary>
		/// Starts at the BaseFile default and is overwritten by the FileDefaultBufferSize
		/// parameter's delegate when configuration sets it.
		/// </summary>
		private static int _defaultBufferSize = BaseFile.ParameterBufferSizeLimits.DefaultInt;
		/// <summary>
		/// Read by ValidateDirectoryDefaultToSystemDirectoryDriveLetter at the moment RootDirectory
		/// is assigned, so a later change does not revalidate a root that is already set.
		/// </summary>
		private static long _rootDirectoryMinDriveSize = ParameterRootDirectoryMinDriveSizeLimits.Default;
		private static string _rootDirectory;
		/// <summary>
		/// Set only by the InputDirectory parameter handler; while null, DirectoryInput falls back
		/// to the root's "input" subdirectory.
		/// </summary>
		private static string _inputDirectory;
		public static int DefaultBufferSize { get { return _defaultBufferSize; } }
		/// <summary>
		/// With no root directory set, each Directory* property returns the bare subdirectory name,
		/// which resolves against the process's current directory.
		/// </summary>
		public static string DirectoryCache { get { return ((_rootDirectory != null) ? ConcatenateDirectoryAndFile(_rootDirectory, SubDirectoryCache) : SubDirectoryCache); } }
		public static string DirectoryInput { get { return (_inputDirectory ?? ((_rootDirectory != null) ? ConcatenateDirectoryAndFile(_rootDirectory, SubDirectoryInput) : SubDirectoryInput)); } }
		public static string DirectoryInstall { get { return ((_rootDirectory != null) ? ConcatenateDirectoryAndFile(_rootDirectory, SubDirectoryInstall) : SubDirectoryInstall); } }
		public static string DirectoryLog { get { return ((_rootDirectory != null) ? ConcatenateDirectoryAndFile(_rootDirectory, SubDirectoryLog) : SubDirectoryLog); } }
		public static string DirectoryOutput { get { return ((_rootDirectory != null) ? ConcatenateDirectoryAndFile(_rootDirectory, SubDirectoryOutput) : SubDirectoryOutput); } }
		public static string DirectoryWorking { get { return ((_rootDirectory != null) ? ConcatenateDirectoryAndFile(_rootDirectory, SubDirectoryWorking) : SubDirectoryWorking); } }

		#region RootDirectory - other code might not want the RootDirectory set via the configuration file, but rather by AddParameters.
		public static string RootDirectory {
			get { return _rootDirectory; }
			// The stored value can differ from the assigned one, because validation may replace
			// the drive letter on Windows.
			internal set { _rootDirectory = ValidateDirectoryDefaultToSystemDirectoryDriveLetter(value); }
		}
		#endregion RootDirectory - other code might not want the RootDirectory set via the configuration file, but rather by AddParameters.

		public static void AddParameters(ConfigParameterContainer parameters, string defaultRootDirectory) { AddParameters(parameters, defaultRootDirectory, false); }
		/// <summary>
		/// Registers this class's configuration parameters in the container; the InputDirectory
		/// parameter is added only when isServerHost is true.
		/// </summary>
		public static void AddParameters(ConfigParameterContainer parameters, string defaultRootDirectory, bool isServerHost) {
			ConfigParameter cp;

			// Applied at once, so the Directory* properties are usable before configuration sets
			// any parameter value.
			RootDirectory = defaultRootDirectory;

			cp = new ConfigParameter(ParameterRootDirectory, ParameterRootDirectoryDescription, (string)defaultRootDirectory, ConfigParameter.ExtraConditions.IsRequired);
			// Subscribes so that a configured root directory is validated and stored; the handler
			// detaches itself after its first run.
			cp.OnSetValue += new EventHandler(param_OnSetValueRootDirectory);
			parameters.Add(cp);

			parameters.Add(new IntConfigParameter(ParameterFileDefaultBufferSize, ParameterFileDefaultBufferSizeDescription,
				BaseFile.ParameterBufferSizeLimits, delegate(int x) { _defaultBufferSize = x; }));

			if (isServerHost) {
				cp = new ConfigParameter(ParameterInputDirectory, ParameterInputDirectoryDescription, (string)null);
				cp.OnSetValue += new EventHandler(param_OnSetValueInputDirectory);
				parameters.Add(cp);
			}

			// Registered as a 64-bit integer so drive sizes above the int range can be configured.
			cp = new ConfigParameter(ParameterRootDirectoryMinDriveSize, ParameterRootDirectoryMinDriveSizeDescription, ParameterRootDirectoryMinDriveSizeLimits, ConfigParameter.ParameterType.Integer64, ConfigParameter.InputTypes.None);
			cp.OnSetValue += new EventHandler(param_OnSetValueRootDirectoryMinDriveSize);
			parameters.Add(cp);
		}

		#region ConcatenateDirectoryAndFile
		public static string ConcatenateDirectoryAndFile(string directory, string file) {
			// Both sides are trimmed of whitespace first, so "C:\data\" plus "\cache" becomes
			// Path.Combine("C:\data", "cache"). A null or blank argument throws
			// ArgumentNullException or ArgumentException.
			return (ConcatenatePaths(RemoveTrailingSlashes(directory), RemoveLeadingSlashes(file)));
		}
		#endregion ConcatenateDirectoryAndFile

		#region ConcatenatePaths
		public static string ConcatenatePaths(string path1, params string[] paths) {
			// On Windows a bare drive such as "C:" gets a backslash appended; without it
			// Path.Combine would produce the drive-relative "C:cache" instead of "C:\cache".
			string separator = !OsDetectionUtility.IsUnix && ((path1?.Length ?? 0) == 2) && char.IsLetter(path1[0]) && path1[1] == ':' ? "\\" : String.Empty;
			// Folds the remaining segments left to right with Path.Combine, where a rooted segment
			// discards everything before it; with no extra segments path1 is returned unchanged.
			var path2 = paths.Length != 0 ? paths.Aggregate(Path.Combine) : String.Empty;

			return Path.Combine((path1 ?? String.Empty) + separator, path2);
		}
		#endregion ConcatenatePaths

		#region RemoveTrailingSlashes
		public static string RemoveTrailingSlashes(string directory) {
			Match match;

			if (directory == null) throw new ArgumentNullException("directory");
			if (directory.Trim().Length == 0) throw new ArgumentException("The 'directory' parameter from which to remove trailing slashes must have a trimmed length.");

			// Throws unless the trimmed value has real content and the pattern matches; the
			// captured group is trimmed once more before it is returned.
			match = RegexRemoveTrailingSlashes.Match(directory);

			if (match.Success) return (match.Groups[1].ToString().Trim());
			else throw new ArgumentException("The 'directory' parameter from which to remove trailing slashes has an invalid format.");
		}
		#endregion RemoveTrailingSlashes

		#region RemoveLeadingSlashes
		public static string RemoveLeadingSlashes(string file) {
			Match match;

			if (file == null) throw new ArgumentNullException("file");
			if (file.Trim().Length == 0) throw new ArgumentException("The 'file' parameter from which to remove leading slashes must have a trimmed length.");

			match = RegexRemoveLeadingSlashes.Match(file);

			// Returns the remainder after leading slashes, trimmed; "/" followed by spaces trims
			// to an empty string instead of throwing.
			if (match.Success) return (match.Groups[1].ToString().Trim());
			else throw new ArgumentException("The 'file' parameter from which to remove leading slashes has an invalid format.");
		}
		#endregion RemoveLeadingSlashes

		#region DeleteSafe: A Safe form of 'File.Delete', returns a boolean indidicating success.
		public static bool DeleteSafe(this string file) { return (DeleteSafe(file, (ILogger)null)); }
		/// <summary>
		/// Returns true when the file is null, already absent or deleted; false only when an
		/// exception was caught and logged at the given level.
		/// </summary>
		public static bool DeleteSafe(this string file, ILogger log, LoggerLevel level = LoggerLevel.Normal) {
			bool result = true;
			try {
				if (file != null)
					if (File.Exists(file)) File.Delete(file);
			}
			catch (Exception ex) {
				result = false;
				log?.Exception(ex, LoggerOptions.None, level);
			}
			return (result);
		}
		#endregion DeleteSafe: A Safe form of 'File.Delete', returns a boolean indidicating success.

		/// <summary>
		/// The source's directory is resolved to an absolute path through FileInfo, so "..\x" is
		/// taken relative to that file's folder, not the current directory.
		/// </summary>
		public static string GetRelativeDirectoryNameFromOtherFile(string fileSource, string dirRelativeToFile) {
			FileInfo fi = new FileInfo(fileSource);
			return (Path.Combine(fi.DirectoryName, dirRelativeToFile));
		}

		/// <summary>
		/// Only the file name of the source is kept, for example "C:\in\a.txt" with "D:\out" gives
		/// "D:\out\a.txt".
		/// </summary>
		public static string GetFileNameInOtherDirectory(string fileSource, string dirDestination) {
			FileInfo fi = new FileInfo(fileSource);
			return (Path.Combine(dirDestination, fi.Name));
		}

		#region CopyToDirectory
		public static bool CopyToDirectory(string fileSource, string dirDestination) {
			return (CopyToDirectory(fileSource, dirDestination, false, false, false, Log.LoggerSingleton.Log));
		}

		public static bool CopyToDirectory(string fileSource, string dirDestination, bool deleteSourceAfterCopy) {
			return (CopyToDirectory(fileSource, dirDestination, deleteSourceAfterCopy, false, false, Log.LoggerSingleton.Log));
		}

		public static bool CopyToDirectory(string fileSource, string dirDestination, bool deleteSourceAfterCopy, ILogger log) {
			return (CopyToDirectory(fileSource, dirDestination, deleteSourceAfterCopy, false, false, log));
		}

		public static bool CopyToDirectory(string fileSource, string dirDestination, bool deleteSourceAfterCopy, bool forceCopy, ILogger log) {
			return (CopyToDirectory(fileSource, dirDestination, deleteSourceAfterCopy, forceCopy, false, log));
		}

		/// <summary>
		/// Each CopyToDirectory overload keeps the source file name and passes its defaults to the
		/// full Copy overload; the shorter ones log to LoggerSingleton.Log.
		/// </summary>
		public static bool CopyToDirectory(string fileSource, string dirDestination, bool deleteSourceAfterCopy, bool forceCopy, bool forceBackup, ILogger log) {
			return (Copy(fileSource, GetFileNameInOtherDirectory(fileSource, dirDestination), deleteSourceAfterCopy, forceCopy, forceBackup, log));
		}
		#endregion CopyToDriectory

		#region Copy
		/// <summary>
		/// Copies fileSource to fileDestination (creating its directory), replacing an existing destination only
		/// when useOverwrite. A failure throws when useThrow, else returns false.
		/// </summary>
		public static bool Copy(string fileSource, string fileDestination, bool useOverwrite, bool useThrow) {
			try {
				// The destination is made absolute first, so a bare file name creates, or finds,
				// the current directory rather than an empty path.
				string dir = Path.GetDirectoryName(Path.GetFullPath(fileDestination));
				if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
				File.Copy(fileSource, fileDestination, useOverwrite);
				return true;
			}
			catch (Exception) when (!useThrow) {
				// The exception filter applies only when useThrow is false; otherwise the
				// exception propagates to the caller unchanged.
				return false;
			}
		}

		/// <summary>Copies, replacing an existing destination when overwrite; a failure is logged and returns false.</summary>
		public static bool Copy(string fileSource, string fileDestination, ILogger logger, bool overwrite = false) {
			try {
				// useThrow is true so that this overload, not the inner one, catches the failure
				// and logs its message as a warning.
				return Copy(fileSource, fileDestination, overwrite, true);
			}
			catch (Exception e) {
				logger?.Warn("FileUtility.Copy - {0} -> {1}: {2}", fileSource, fileDestination, e.Message);
				return false;
			}
		}

		public static bool Copy(string fileSource, string fileDestination) {
			return (Copy(fileSource, fileDestination, false, false, false, Log.LoggerSingleton.Log));
		}
		public static bool Copy(string fileSource, string fileDestination, bool deleteSourceAfterCopy) {
			return (Copy(fileSource, fileDestination, deleteSourceAfterCopy, false, false, Log.LoggerSingleton.Log));
		}

		public static bool Copy(string fileSource, string fileDestination, bool deleteSourceAfterCopy, ILogger log) {
			return (Copy(fileSource, fileDestination, deleteSourceAfterCopy, false, false, log));
		}

		public static bool Copy(string fileSource, string fileDestination, bool deleteSourceAfterCopy, bool forceCopy, ILogger log) {
			return (Copy(fileSource, fileDestination, deleteSourceAfterCopy, forceCopy, false, log));
		}

		/// <summary>
		/// Returns true when a copy, move or replace happened and false when it was skipped as
		/// unchanged; a missing source throws FileNotFoundException and other IO failures
		/// propagate.
		/// </summary>
		public static bool Copy(string fileSource, string fileDestination, bool deleteSourceAfterCopy, bool forceCopy, bool forceBackup, ILogger log, LoggerLevel logLevel = LoggerLevel.Normal) {
			bool result = true;
			FileInfo fiSource, fiDestination;
			bool destExists;
			string dir;
			LoggerTimer loggerTimer = null;
			string backupFile;
			bool fix = false;

			if (fileSource == null) throw new ArgumentNullException("fileSource");
			if (fileDestination == null) throw new ArgumentNullException("fileDestination");

			fiSource = new FileInfo(fileSource);
			fiDestination = new FileInfo(fileDestination);
			destExists = fiDestination.Exists;

			if (!fiSource.Exists) throw new FileNotFoundException($"Cannot copy file '{fileSource}' to '{fileDestination}' because the source file does not exist.");

			// Unchanged means the destination exists with the same length and last-write UTC time;
			// for example two 1,024-byte files stamped alike are skipped unless forceCopy is set.
			if (forceCopy
				|| !destExists
				|| (fiSource.Length != fiDestination.Length)
				|| (fiSource.LastWriteTimeUtc != (fiDestination.LastWriteTimeUtc))) {
				if (log != null) {
					loggerTimer = new LoggerTimer(log);
					// A source named like the destination plus ".tmp" is logged as finalizing a
					// temporary file rather than as a plain copy.
					if (!fileSource.Equals(fileDestination + ".tmp"))
						loggerTimer.Suffix = $"src=\"{fileSource}\"; dest=\"{fileDestination}\"; bytes={fiSource.Length:n0}";
					else
						loggerTimer.Suffix = $"final=\"{fileDestination}\"; bytes={fiSource.Length}; from \"{".tmp"}\"";
				}
				dir = fiDestination.DirectoryName;

				if (0 < dir.Length && !Directory.Exists(dir))
					Directory.CreateDirectory(dir);

				// The backup path is the destination plus ".bak", used by File.Replace or by the
				// backup copy below.
				backupFile = forceBackup ? fileDestination + ".bak" : null;
				if (forceBackup && loggerTimer != null) loggerTimer.Suffix += ", w/backup";

				bool doMove = true;
				// Replacing is tried only when the destination exists, the source is to be
				// removed, and both share a directory.
				if (destExists & deleteSourceAfterCopy && fiSource.DirectoryName == dir) {
					try {
						doMove = false;
						// File.Replace moves the source over the destination and removes the
						// source, writing the old destination to the backup path when one is
						// given.
						File.Replace(fileSource, fileDestination, backupFile, true);
					}
					catch (IOException) {
						// On IOException the code falls back to the copy-or-move branch below.
						doMove = true;
					}
				}
				if (doMove) {
					// On this path the backup is made by copying the current destination before it
					// is overwritten.
					if (destExists & forceBackup) File.Copy(fileDestination, backupFile, true);

					// Copies when the destination exists or the source must stay; a rename is used
					// only when the destination is absent and the source is to be removed.
					if (destExists || !deleteSourceAfterCopy) {
						File.Copy(fileSource, fileDestination, true);
					}
					else {
						try {
							File.Move(fileSource, fileDestination);
						}
						catch (IOException ex) {
							// Only a move blocked by another process is recovered by copying and
							// then deleting the source; any other IOException is rethrown.
							if (ex.Message.Contains("another process")) {
								log = log ?? Log.LoggerSingleton.Log;
								log?.Exception(ex);
								File.Copy(fileSource, fileDestination, true);	// When a third-party application has a FileShare.ReadWrite lock on the file, try the File.Copy.
								DeleteSafe(fileSource);	//	 and if successful, then delete the source file - if possible, since we couldn't 'Move' (rename) the file to a different file path earlier.
								// Marks that the source was already handled, so the final delete
								// step below is skipped.
								fix = true;
							}
							else {
								throw;	// Throw for any other IO exception not yet handled specifically.
							}
						}
					}
				}

				// Records one item and stops the timer, writing the log line built from the suffix
				// above.
				if (loggerTimer != null) { loggerTimer.Counter = 1; loggerTimer.Stop(); }
			}
			else {
				// A skip still counts as failure in the return value, although the source may be
				// deleted below.
				result = false;

				log?.Info($"FileUtility.Copy - skipped from '{fileSource}' to '{fileDestination}', because the files are the same.");
			}

			// Removes the source when deletion was requested and both files exist; this also
			// covers the skipped case and the plain-copy path, while after a move or replace the
			// source is already gone.
			if (!fix & deleteSourceAfterCopy && File.Exists(fileSource) && File.Exists(fileDestination)) DeleteSafe(fileSource, log, logLevel);

			return (result);
		}
		#endregion Copy

		#region CreateDirectoryFromFileName
		public static void CreateDirectoryFromFileName(string file) {
			FileInfo fiFile;
			string dir;

			if (file == null) throw new ArgumentNullException("file");

			fiFile = new FileInfo(file);
			dir = fiFile.DirectoryName;

			// A file name without a directory part gives an empty DirectoryName, so nothing is
			// created.
			if (0 < dir.Length && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
		}
		#endregion CreateDirectoryFromFileName

		#region IsFileOnNetworkDrive
		public static bool IsFileOnNetworkDrive(string file) {
			bool result = false;
			FileInfo fi;
			DriveInfo driveInfo;

			if (file == null) throw new ArgumentNullException("file");

			result = false;
			fi = new FileInfo(file);

			if (fi.Exists) {
				// Only an existing file with a drive-letter path is checked; for example
				// "Z:\share\a.txt" queries drive Z, while UNC paths return false.
				Match match = RegexDriveLetter.Match(file);
				if (match.Success) {
					driveInfo = new DriveInfo(match.Groups[1].ToString());
					result = driveInfo.DriveType == DriveType.Network;
				}
			}

			return (result);
		}
		#endregion IsFileOnNetworkDrive

		private static void GetPlatformProgramFilesSubDir(string subProgramFilesDirectory, ref string result) {
			// Builds "/opt/<path>" from the platform separator with the subpath lowercased; for
			// example "MyApp/bin" becomes "/opt/myapp/bin" on Unix.
			string resultCandidate = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}opt{1}{2}", Path.DirectorySeparatorChar, Path.DirectorySeparatorChar, subProgramFilesDirectory.ToLower());

			// Yields null when the candidate directory does not exist.
			result = Directory.Exists(resultCandidate) ? resultCandidate : null;
		}

		/// <summary>
		/// On Windows, moves a path to the system drive when its own drive is not ready, is not
		/// fixed, network or removable, or is both smaller than the system drive and below the
		/// minimum drive size. Paths on the system drive, relative paths and all Unix paths are
		/// returned unchanged.
		/// </summary>
		public static string ValidateDirectoryDefaultToSystemDirectoryDriveLetter(string directory) {
			if (!OsDetectionUtility.IsUnix) {
				string newDirectory = directory;
				char chSystemDrive = System.Environment.SystemDirectory.ToLowerInvariant()[0];

				// The drive letter is compared in lowercase, so "C:\x" and "c:\x" both count as
				// the system drive.
				char chSpecifiedDrive = (newDirectory != null && 1 < newDirectory.Length && newDirectory[1].Equals(':')) ? newDirectory.ToLower(CultureInfo.InvariantCulture)[0] : '\0';
				if (char.IsLetter(chSpecifiedDrive) && !chSpecifiedDrive.Equals(chSystemDrive)) {
					DriveInfo drvSpecified = new DriveInfo(chSpecifiedDrive.ToString());
					bool useSpecifiedDriveLetter = drvSpecified.IsReady;

					if (useSpecifiedDriveLetter) {
						DriveInfo drvDefault = new DriveInfo(chSystemDrive.ToString());
						long totalSpecifiedSize = 0L;
						long totalDefaultSize = 0L;

						// A size that cannot be read stays 0, which counts as smaller than both
						// limits for the drive types below.
						try { totalSpecifiedSize = drvSpecified.TotalSize; } catch (IOException) { }
						try { totalDefaultSize = drvDefault.TotalSize; } catch (IOException) { }

						switch (drvSpecified.DriveType) {
							case DriveType.Fixed:
							case DriveType.Network:
							case DriveType.Removable:
								// For the 'root' directory, restrict the size of the drive to either 5 GB or
								// to the size of the 'System' drive - whichever is smaller.
								if (totalSpecifiedSize < totalDefaultSize
									&& totalSpecifiedSize < _rootDirectoryMinDriveSize) {
									// Example: system drive 500 GB, "D:\app" on a 2 GB fixed drive
									// and a 5,000,000,000-byte minimum gives "c:\app".
									useSpecifiedDriveLetter = false;
								}
								break;
							default:
								// Drive types other than fixed, network or removable always fall
								// back to the system drive.
								useSpecifiedDriveLetter = false;
								break;
						}
					}

					if (!useSpecifiedDriveLetter) {
						// Only the first character is replaced, with the lowercased system letter,
						// so "D:\app" becomes "c:\app".
						newDirectory = chSystemDrive + newDirectory.Substring(1);
					}
				}

				return newDirectory;
			}
			else {
				return directory;
			}
		}

		#region DeleteOldFilesFromDirectory
		/// <summary>
		/// Deletes files matching the pattern (all files when null) whose last write is at or
		/// before the cutoff, optionally recursing first. Counters are added to, not reset, and a
		/// missing directory returns silently.
		/// </summary>
		public static void DeleteOldFilesFromDirectory(string dir, string filePattern, DateTime maxLastWriteTimeUtcToDelete, bool isRecursive, bool throwIfException, bool deleteTopDirectoryIfEmpty, ref int countFilesDeleted, ref int countDirectoriesDeleted) {
			if (!Directory.Exists(dir)) return;

			string[] dirs = null;
			string[] files = null;
			string file;
			int i, length, lengthFiles = 0;
			int filesDeleted = 0;
			FileInfo fi;

			if (isRecursive) {
				try {
					dirs = Directory.GetDirectories(dir);
					length = dirs.Length;
					for (i = 0; i < length; i++) {
						// Subdirectories are always processed with deleteTopDirectoryIfEmpty true,
						// so emptied subfolders are removed bottom-up before the parent is
						// checked. A failure stops the remaining siblings at this level.
						DeleteOldFilesFromDirectory(dirs[i], filePattern, maxLastWriteTimeUtcToDelete, true, throwIfException, true, ref countFilesDeleted, ref countDirectoriesDeleted);
					}
				}
				catch (Exception) { if (throwIfException) throw; }
			}
			try {
				files = Directory.GetFiles(dir, filePattern ?? "*");
				lengthFiles = files.Length;
				for (i = 0; i < lengthFiles; i++) {
					file = files[i];
					fi = new FileInfo(file);
					// Only deletions that DeleteSafe reports as successful are counted, so a
					// locked file keeps its directory alive.
					if (fi.Exists && fi.LastWriteTimeUtc <= maxLastWriteTimeUtcToDelete && DeleteSafe(file)) { ++countFilesDeleted; ++filesDeleted; }
				}
				// The directory is removed only when every matched file was deleted and a fresh
				// listing finds no files of any pattern and no subdirectories.
				if (deleteTopDirectoryIfEmpty && filesDeleted == lengthFiles) {
					files = Directory.GetFiles(dir);
					if (files.Length == 0) {
						dirs = Directory.GetDirectories(dir);
						if (dirs.Length == 0) { Directory.Delete(dir, false); ++countDirectoriesDeleted; }
					}
				}
			}
			catch (Exception) {
				// Failures are swallowed unless throwIfException, leaving the counters with
				// whatever was deleted so far.
				if (throwIfException) throw;
			}
		}
		#endregion DeleteOldFilesFromDirectory

		public static string GetProgramFilesSubDirectory(params string[] pathComponents) {
			string subProgramFilesDirectory = string.Join(Path.DirectorySeparatorChar.ToString(), pathComponents);
			string result = null;
			GetPlatformProgramFilesSubDir(subProgramFilesDirectory, ref result);
			return (result);
		}

		public static long GetFileSize(string filePath) {
			long fileSize = 0L;
			// A missing file or any exception, such as a malformed path, yields 0.
			try { FileInfo fi = new FileInfo(filePath); if (fi.Exists) fileSize = fi.Length; }
			catch (Exception) { }

			return (fileSize);
		}

		#region FileUtility.ClearOsFileCache()
		public static void ClearOsFileCache(string file) {
			// Opening with the no-buffering option and closing at once is the whole operation; a
			// missing file throws, and FileShare.ReadWrite keeps other open handles from blocking
			// it.
			using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1024, FileFlagNoBuffering)) { }
		}
		#endregion FileUtility.ClearOsFileCache()

		static FileUtility() {
			if (!OsDetectionUtility.IsUnix) {
				char chDrive = System.Environment.SystemDirectory[0];
				// Example: a system directory of "C:\Windows\system32" gives "C:\".
				RootDrive = chDrive + ":\\";
			}
			else RootDrive = "/var";
		}

		#region EventHandlers
		private static void param_OnSetValueRootDirectoryMinDriveSize(object sender, EventArgs e) {
			// Takes effect only for RootDirectory values assigned afterwards.
			_rootDirectoryMinDriveSize = ((ConfigParameter)sender).ValueLong;
		}

		private static void param_OnSetValueRootDirectory(object sender, EventArgs e) {
			ConfigParameter cp = sender as ConfigParameter;
			if (cp != null) {
				RootDirectory = cp.ValueString;
				// Detaches before writing the validated value back, so the write-back cannot
				// re-run this handler; later sets of the parameter no longer update RootDirectory.
				cp.OnSetValue -= new EventHandler(param_OnSetValueRootDirectory);
				cp.Value = RootDirectory;
			}
		}

		private static void param_OnSetValueInputDirectory(object sender, EventArgs e) {
			string directoryInput = ((ConfigParameter)sender).ValueString;
			// A null or blank value leaves any earlier input directory in place; otherwise the
			// trimmed value is stored.
			if (directoryInput != null && 0 < directoryInput.Trim().Length) _inputDirectory = directoryInput.Trim();
		}
		#endregion EventHandlers
	}
}
