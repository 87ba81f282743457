/*
 * Deletes aged capture files once an hour, in two passes that DoWork always runs in the same
 * order: an age-only sweep of the instantaneous "divisions" tree, then a walk of the tests tree
 * laid out as division, test and date directories. In the tests walk, each test's cutoff comes
 * from optional activity delegates supplied by the host; a division may carry its own storage-day
 * limit. Retention values live in static fields that start at their limit defaults and are
 * overwritten by configuration callbacks registered in AddParameters. Each pass logs its counts
 * and, when a TimeIntervalMetricJob exists, records a deletion count and a duration in seconds.
 */
using System;
using System.Globalization;
using System.IO;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
namespace MivoRia.Hawk.Common.CaptureServer.Library {
	/// <summary>
	/// A Job subclass whose scheduler calls DoWork; it is constructed only through Init, which
	/// enforces a single instance.
	/// </summary>
	public class CleanupCaptureFileJob : Job {
		public const string ClassName = nameof(CleanupCaptureFileJob);

		/// <summary>
		/// Each pass reports two metrics under a key pair: one for the number of items deleted and
		/// one, with the "-span" suffix, for elapsed whole seconds.
		/// </summary>
		private const string TimeIntervalKeyCleanupCaptureInstantaneous			 = "cleanup-capture-instantaneous";
		private const string TimeIntervalKeyCleanupCaptureInstantaneousDescription = "This measures the #-of-deleted files and directories during instant-test capture file cleanup processing.";
		private const string TimeIntervalKeyCleanupCaptureInstantaneousSpan		 = "cleanup-capture-instantaneous-span";
		private const string TimeIntervalKeyCleanupCaptureInstantaneousSpanDescription = "This measures the #-of-seconds to perform the instant-test capture file cleanup processing.";
		private const string TimeIntervalKeyCleanupCaptureTests		= "cleanup-capture-tests";
		private const string TimeIntervalKeyCleanupCaptureTestsDescription = "This measures the #-of-deleted files and directories during scheduled-test capture file cleanup processing.";
		private const string TimeIntervalKeyCleanupCaptureTestsSpan	= "cleanup-capture-tests-span";
		private const string TimeIntervalKeyCleanupCaptureTestsSpanDescription = "This measures the #-of-seconds to perform the scheduled-test capture file cleanup processing.";
		private const string TimeIntervalKeyCleanupInstantaneous			 = "cleanup-instantaneous";
		private const string TimeIntervalKeyCleanupInstantaneousDescription  = "This measures the #-of-deleted files and directories during instant-file cleanup processing.";
		private const string TimeIntervalKeyCleanupInstantaneousSpan		 = "cleanup-instantaneous-span";
		private const string TimeIntervalKeyCleanupInstantaneousSpanDescription = "This measures the #-of-seconds to perform the instant-file file cleanup processing.";

		private const string ParameterMaxDaysToKeepInstantaneousFiles = "CaptureServerMaxDaysToKeepInstantaneousFiles";
		private const string ParameterMaxDaysToKeepInstantaneousFilesDescription = "Specifies the max-#-of-days to keep instantaneous capture-files.";
		private static readonly ConfigParameterIntegerLimits ParameterMaxDaysToKeepInstantaneousFilesLimits = new ConfigParameterIntegerLimits (7, 2, 14);
		private const string ParameterMaxDaysToKeepTestFiles = "CaptureServerMaxDaysToKeepTestFiles";
		private const string ParameterMaxDaysToKeepTestFilesDescription = "Specifies the max-#-of-days to keep test (non-instantaneous) capture-files.";
		private static readonly ConfigParameterIntegerLimits ParameterMaxDaysToKeepTestFilesLimits = new ConfigParameterIntegerLimits (14, 2, 90);
		private const string ParameterMaxDaysToKeepTestFilesInactive = "CaptureServerMaxDaysToKeepTestFilesInactive";
		private const string ParameterMaxDaysToKeepTestFilesInactiveDescription = "Specifies the max-#-of-days to keep test (non-instantaneous) capture-files if the test, division or client is deemed inactive (or deleted).";
		private static readonly ConfigParameterIntegerLimits ParameterMaxDaysToKeepTestFilesInactiveLimits = new ConfigParameterIntegerLimits (7, 2, 14);
		private const string ParameterMaxHoursOldToKeepInstantaneousResultFiles = "CaptureServerMaxHoursToKeepInstantaneousResultFiles";
		private const string ParameterMaxHoursOldToKeepInstantaneousResultFilesDescription = "Specifies the max-#-of-hours-old to keep instantaneous result-files.";
		/// <summary>
		/// The first argument works out to 169 hours (7 * 24 + 1) and the last to 5040 hours (7 *
		/// 24 * 30).
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMaxHoursOldToKeepInstantaneousResultFilesLimits = new ConfigParameterIntegerLimits (7 * 24 + 1, 2, 7 * 24 * 30);

		private const string InstantaneousFilePattern = "test_results_*_*_*.dat.gz";

		/// <summary>
		/// Stays null until Init has run once.
		/// </summary>
		private static CleanupCaptureFileJob _instance		= null;
		public	static CleanupCaptureFileJob Instance {
			get {
				return _instance;
			}
		}

		private static object				  _lockObject					= new object ();
		/// <summary>
		/// Static, so one set of retention values serves the whole process; each starts at its
		/// limit's DefaultInt and changes only through the setter delegates in AddParameters.
		/// </summary>
		private static int					  _maxDaysToKeepInstantaneousFiles = ParameterMaxDaysToKeepInstantaneousFilesLimits.DefaultInt;
		private static int					  _maxDaysToKeepTestFiles		= ParameterMaxDaysToKeepTestFilesLimits.DefaultInt;
		public	static int					  MaxDaysToKeepTestFiles {
			get {
				return _maxDaysToKeepTestFiles;
			}
		}
		private static int					  _maxDaysToKeepTestFilesInactive = ParameterMaxDaysToKeepTestFilesInactiveLimits.DefaultInt;
		public	static int					  MaxDaysToKeepTestFilesInactive {
			get {
				return _maxDaysToKeepTestFilesInactive;
			}
		}
		private static int					  _maxHoursToKeepInstantaneousResultFiles = ParameterMaxHoursOldToKeepInstantaneousResultFilesLimits.DefaultInt;

		/// <summary>
		/// Returns whether the division is active; maxStorageDays, when it has a value, replaces
		/// the normal test retention, but only for an active division.
		/// </summary>
		public delegate bool CheckDivisionIsActiveDelegate (int divisionId, out short? maxStorageDays);
		private CheckDivisionIsActiveDelegate				_delDivisionIsActive = null;
		public	CheckDivisionIsActiveDelegate				DivisionIsActiveDelegate {
			get {
				return _delDivisionIsActive;
			}
			set {
				_delDivisionIsActive = value;
			}
		}

		/// <summary>
		/// Returns whether the test is active; a false result moves that test onto the shorter
		/// inactive retention.
		/// </summary>
		public delegate bool CheckTestIsActiveDelegate (long testId);
		private CheckTestIsActiveDelegate					_delTestIsActive = null;
		public	CheckTestIsActiveDelegate					TestIsActiveDelegate {
			get {
				return _delTestIsActive;
			}
			set {
				_delTestIsActive = value;
			}
		}


		/// <summary>
		/// Set in Initialize and possibly null, so each pass checks it before adding metrics.
		/// </summary>
		private TimeIntervalMetricJob						_timeIntervalMetricJob = null;

		#region -- Class Management --

		/// <summary>
		/// 3600 seconds makes the scheduler run the cleanup hourly.
		/// </summary>
		private CleanupCaptureFileJob () : base () {
			RunFrequencySec = 3600;
		}

		/// <summary>
		/// On a non-host nothing is registered, so the retention fields keep their defaults.
		/// </summary>
		public static void AddParameters (ConfigParameterContainer parameters, bool isHost) {
			if (!isHost) return;

			parameters.Add (new IntConfigParameter (ParameterMaxDaysToKeepInstantaneousFiles, ParameterMaxDaysToKeepInstantaneousFilesDescription, ParameterMaxDaysToKeepInstantaneousFilesLimits, delegate (int x) { _maxDaysToKeepInstantaneousFiles = x; }));
			parameters.Add (new IntConfigParameter (ParameterMaxDaysToKeepTestFiles, ParameterMaxDaysToKeepTestFilesDescription, ParameterMaxDaysToKeepTestFilesLimits, delegate (int x) { _maxDaysToKeepTestFiles = x; }));
			parameters.Add (new IntConfigParameter (ParameterMaxDaysToKeepTestFilesInactive, ParameterMaxDaysToKeepTestFilesInactiveDescription, ParameterMaxDaysToKeepTestFilesInactiveLimits, delegate (int x) { _maxDaysToKeepTestFilesInactive = x; }));
			parameters.Add (new IntConfigParameter (ParameterMaxHoursOldToKeepInstantaneousResultFiles, ParameterMaxHoursOldToKeepInstantaneousResultFilesDescription, ParameterMaxHoursOldToKeepInstantaneousResultFilesLimits, delegate (int x) { _maxHoursToKeepInstantaneousResultFiles = x; }));
		}

		/// <summary>
		/// The lock makes a concurrent second call see the first instance; any repeat call throws
		/// SingletonAlreadyInitializedException rather than returning the existing job.
		/// </summary>
		public	static CleanupCaptureFileJob				Init () {
			lock (_lockObject) {
				if (_instance == null)
					_instance = new CleanupCaptureFileJob ();
				else
					throw new SingletonAlreadyInitializedException (ClassName);
			}

			return _instance;
		}

		/// <summary>
		/// Returns null on any exception, such as a missing or unreadable folder, so callers can
		/// tell "could not read" from "read and empty" and delete only in the second case.
		/// </summary>
		public static string[] GetDirectories (string path) {
			string[] dirs = null;
			try {
				dirs = Directory.GetDirectories (path);
			} catch (Exception) {

			}

			return dirs;
		}

		/// <summary>
		/// Recursive delete; any exception gives false, and callers raise their counters only on
		/// true.
		/// </summary>
		private static bool DeleteDirectory (string path) {
			bool isDeleted = true;

			try {
				Directory.Delete (path, true);
			} catch (Exception) {
				isDeleted = false;
			}

			return isDeleted;
		}

		#endregion

		/// <summary>
		/// Always returns true; failures inside the passes show up only as lower counts.
		/// </summary>
		public override bool DoWork () {
			// Check instantaneous files
			DoCleanupCaptureInstantaneousFiles ();

			// Check test files
			DoCleanupCaptureTestFiles ();

			return true;
		}

		/// <summary>
		/// Caches the metric job singleton; it may be null.
		/// </summary>
		protected override void Initialize () {
			_timeIntervalMetricJob = TimeIntervalMetricJob.Instance;
			base.Initialize ();
		}

		private void DoCleanupCaptureInstantaneousFiles () {
			LoggerTimer log				 = new LoggerTimer (Log);
			DateTime utcNow				 = log.UtcStartTime;
			// This cutoff is measured from the exact start time, not from midnight; with a value
			// of 7, anything older than 7 × 24 hours before the start is eligible.
			DateTime dtMinAgeToKeep		 = utcNow.AddDays (- _maxDaysToKeepInstantaneousFiles);
			int countFilesDeleted		 = 0, 
				countDirectoriesDeleted  = 0;
		
			string dirInstantaneousTest	 = FileUtility.ConcatenateDirectoryAndFile (CaptureServerUtility.DirectoryInstantaneous, "divisions");
			FileUtility.DeleteOldFilesFromDirectory (dirInstantaneousTest, null, dtMinAgeToKeep, true, false, false, ref countFilesDeleted, ref countDirectoriesDeleted);
			// The log counter carries files only; directories go into the suffix, and only when at
			// least one was removed.
			log.Counter = countFilesDeleted;
			if (0 < countDirectoriesDeleted)
				log.Suffix = string.Format (CultureInfo.InvariantCulture, "directories={0}", countDirectoriesDeleted);
			log.Stop ("/src/Hawk/Common/CaptureServer/Library/CleanupCaptureFileJob.cs", "DoCleanupCaptureInstantaneousFiles");

			if (_timeIntervalMetricJob	 != null) {
				_timeIntervalMetricJob.AddMetric (TimeIntervalKeyCleanupCaptureInstantaneous, log.UtcStartTime, 0, true, countDirectoriesDeleted + countFilesDeleted, false, null, null, TimeIntervalKeyCleanupCaptureInstantaneousDescription);
				// The cast truncates, so a pass taking 2.9 seconds is recorded as 2.
				_timeIntervalMetricJob.AddMetric (TimeIntervalKeyCleanupCaptureInstantaneousSpan,	  log.UtcStartTime, 0, true, (long) log.Span.TotalSeconds,		false, null, null, TimeIntervalKeyCleanupCaptureInstantaneousSpanDescription);
			}
		}

		private void DoCleanupCaptureTestFiles () {
			ILogger log				 = Log;
			LoggerTimer logTimer	 = new LoggerTimer (log);
			DateTime utcNow			 = logTimer.UtcStartTime;
			// Test cutoffs are whole days counted back from midnight UTC of the start time, so
			// runs during one day all share the same cutoff.
			DateTime dtUtcDate		 = utcNow.Date;
			// With 14 days, date folders dated before midnight 14 days ago are deleted, and the
			// folder dated exactly at the cutoff is kept.
			DateTime dtMinAgeToKeep  = dtUtcDate.AddDays (- _maxDaysToKeepTestFiles);
		
			DateTime dtInactiveToKeep	= dtUtcDate.AddDays (- _maxDaysToKeepTestFilesInactive);

			string dirTests				= FileUtility.ConcatenateDirectoryAndFile (CaptureServerUtility.DirectoryTests, "divisions");
			// get  Divisions: format is /camera/tests/divisions/{divisionID}/{testID}/{date}/
			string[] dirDivisions		= GetDirectories (dirTests);
			int countDirDivisions		= 0;
			if (dirDivisions != null)
				countDirDivisions		= dirDivisions.Length;
			int countDeletedDates		= 0, 
				countDeletedTests		= 0,
				countDeletedDivisions	= 0;
			for (int l = 0; l < countDirDivisions; l++) {
				string dirTestDivision	 = dirDivisions [l];
				// The three counters accumulate across every division through ref parameters.
				DoCleanupCaptureDivisionTests (dtUtcDate, dtMinAgeToKeep, dtInactiveToKeep, dirTestDivision, ref countDeletedDivisions, ref countDeletedTests, ref countDeletedDates);
			}

			logTimer.Counter			 = countDeletedDates;
			if (0 < countDeletedDivisions || 0 < countDeletedTests) {
				logTimer.Suffix			 = string.Format (CultureInfo.InvariantCulture, "directories:  divisions={0}, tests={1}", 
					countDeletedDivisions, countDeletedTests);
			}
			logTimer.Stop ("/src/Hawk/Common/CaptureServer/Library/CleanupCaptureFileJob.cs", "DoCleanupCaptureTestFiles");

			if (_timeIntervalMetricJob != null) {
				// The metric adds deleted dates, tests and divisions together, while the log
				// counter above carries dates only.
				_timeIntervalMetricJob.AddMetric (TimeIntervalKeyCleanupCaptureTests,		logTimer.UtcStartTime, 0, true, countDeletedDates + countDeletedTests + countDeletedDivisions, false, null, null, TimeIntervalKeyCleanupCaptureTestsDescription);
				_timeIntervalMetricJob.AddMetric (TimeIntervalKeyCleanupCaptureTestsSpan,	logTimer.UtcStartTime, 0, true, (long) logTimer.Span.TotalSeconds, false, null, null, TimeIntervalKeyCleanupCaptureTestsSpanDescription);
			}
		}

		/// <summary>
		/// Handles one division folder: it picks a cutoff for each test, deletes date folders older
		/// than it, and removes a test folder or the division folder when it has no subfolders.
		/// Removal uses the listing taken before any deletion in this run, so a folder this run
		/// empties is removed on a later run.
		/// </summary>
		public void DoCleanupCaptureDivisionTests (DateTime utcDate, DateTime minAgeToKeep, DateTime minAgeToKeepInactive, string dirDivision, ref int countDeletedDivisions, ref int countDeletedTests, ref int countDeletedDates) {
			int nDivision				 = 0;
			bool isDivisionActive		 = true;
			bool isTestActive			 = true;
			if (_delDivisionIsActive	 != null) {
				DirectoryInfo di		 = new DirectoryInfo (dirDivision);
				// A folder name that is not an integer skips the delegate, so the division counts
				// as active with the cutoff it was given.
				if (Int32.TryParse (di.Name, out nDivision)) {
					short? nMaxStorageDays;
					isDivisionActive	 = _delDivisionIsActive (nDivision, out nMaxStorageDays);
					// For example, an active division reporting 30 days gets a cutoff of midnight
					// 30 days back, whatever the configured test retention.
					if (isDivisionActive && nMaxStorageDays.HasValue)
						minAgeToKeep	 = utcDate.AddDays (- nMaxStorageDays.Value);
				}
			}

			string[] dirTests			 = GetDirectories (dirDivision);
			int countDirTests			 = dirTests != null ? dirTests.Length : 0;
			if (0 < countDirTests) {
				for (int k = 0; k < countDirTests; k++) {
					// format is divisions/{divisionId}/{testId} 
					string dirTest		 = dirTests [k];
					// Reset for each test so that one inactive test does not affect the next.
					isTestActive		 = true;
					if (_delTestIsActive != null) {
						DirectoryInfo di = new DirectoryInfo (dirTest);
						long nTest		 = 0;
						// A test folder whose name is not a long integer counts as active.
						if (Int64.TryParse (di.Name, out nTest))
							isTestActive = _delTestIsActive (nTest);
					}
					// Either an inactive division or an inactive test selects the inactive cutoff;
					// only both active keep the normal one.
					DateTime minAgeUTC = isDivisionActive && isTestActive ? minAgeToKeep : minAgeToKeepInactive;
					string[] dirDates	 = GetDirectories (dirTest);
					int countDirDates	 = dirDates != null ? dirDates.Length : 0;
					if (0 < countDirDates) {
						for (int j = 0; j < countDirDates; j ++) {
							string dirDate	 = dirDates [j];
							// The date is the text after the last backslash; a path without one at
							// a position after the start is skipped and never deleted.
							int n = dirDate.LastIndexOf ('\\');
							if (0 < n) {
								string strDate	 = dirDate.Substring (n + 1);
								DateTime dt		 = DateTimeUtility.ConvertStringToDateTimeUtc (strDate);
								// Strictly older only: a folder dated exactly at the cutoff is
								// kept.
								bool isDeleteDir = dt < minAgeUTC;
								if (isDeleteDir) {
									if (DeleteDirectory (dirDate))
										countDeletedDates ++;
								} else {
									// Stops at the first kept date, so date folders later in the
									// returned array are not checked for this test.
									break;
								}
							}
						}
					} else if (dirDates != null) {
						// Not reached when the test folder cannot be read, because GetDirectories
						// then returns null.
						if (DeleteDirectory (dirTest)) {
							// Reached only for a readable test folder with no date subfolders.
							countDeletedTests ++;
						}
					}
				}
			} else if (dirTests != null) {
				// Reached only for a readable division folder with no test subfolders.
				if (DeleteDirectory (dirDivision)) {
					countDeletedDivisions ++;
				}
			}
		}
	}
}
