/*
 * Removes per-day dump folders once they are older than DumpFileUtility.MinAgeToCleanupSec. DoWork
 * turns that age into a cutoff day string, collects the eight-digit day folders under the dump
 * root whose names sort before it, and deletes each one that has no subfolders. Folders that have
 * subfolders are left in place with a warning. The number deleted and whether the pass threw are
 * logged and recorded as one metric.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;
namespace MivoRia.Hawk.Common.CaptureServer.Library {
	public class CleanupDumpFileJob : Job {
		public	  const string ClassName		= nameof(CleanupDumpFileJob);

		private   const string TimeIntervalKey  = "dump-file-cleanup";
		private   const string TimeIntervalKeyDescription = "This measures the #-of-dump files that got deleted during dump-file cleanup processing.";

		private static CleanupDumpFileJob _instance = null;
		public	static CleanupDumpFileJob  Instance {
			get {
				return _instance;
			}
		}

		#region -- Class Management --

		protected CleanupDumpFileJob () {

		}

		/// <summary>
		/// Not locked: repeat calls return the existing instance instead of throwing.
		/// </summary>
		public static CleanupDumpFileJob Init () {
			if (_instance == null) {
				_instance				 = new CleanupDumpFileJob ();
			}

			return _instance;
		}

		#endregion

		public override bool DoWork () {
			ILogger log					 = Log;
			LoggerTimer logTimer		 = new LoggerTimer (log);
			// Files are per-day
			DateTime utcNow				 = logTimer.UtcStartTime;
			// With the default of 604800 seconds (7 × 24 × 3600), the cutoff is exactly seven days
			// before the start time.
			DateTime minAgeToKeep		 = utcNow.AddSeconds (- DumpFileUtility.MinAgeToCleanupSec);
			string strDateToKeep		 = DateTimeUtility.GetString (minAgeToKeep, DateTimeUtility.Format.IsoDate);

			IEnumerable<string> dumpSubdirectoryNames;
			int cntDeleted				 = 0;
			TimeIntervalMetricJob timeMetricsJob = TimeIntervalMetricJob.Instance;
			bool isSuccess				 = true;

			logTimer.Start ();
			try {
				dumpSubdirectoryNames = GetDaySubirectories (strDateToKeep);
				if (dumpSubdirectoryNames != null) {
					foreach (string dir in dumpSubdirectoryNames) {
						if (DeleteFilesInDirectory (dir))
							cntDeleted ++;
					}
				}
			} catch (Exception ex) {
				// An exception ends the pass early but still falls through to the finally block,
				// so the metric is recorded with success false and the count reached so far.
				isSuccess = false;
				if (log != null)
					log.Exception (ex);
			} finally {
				logTimer.Counter			 = cntDeleted;
				logTimer.Stop ("/src/Hawk/Common/CaptureServer/Library/CleanupDumpFileJob.cs", "DoWork");

				if (timeMetricsJob	 != null) 
					timeMetricsJob.AddMetric (TimeIntervalKey, utcNow,	0, isSuccess, cntDeleted, false, null, null,	
						TimeIntervalKeyDescription);
			}
			// Returns true even after an exception.
			return true;
		}

		/// <summary>
		/// Returns null when the dump root does not exist. A folder is chosen when its name sorts
		/// before the cutoff string by string comparison and passes IsValidSubDirectory.
		/// </summary>
		private List<string> GetDaySubirectories (string minNonDeleteDay) {
			string dir					 = DumpFileUtility.DumpDirectory;
			if (!Directory.Exists (dir))
				return null;
			IEnumerable<string> dumpDirNames = Directory.GetDirectories (dir);
			List<string> toDelete		 = new List<string> ();
			string day;
			foreach (string path in dumpDirNames) {
				day						 =  new DirectoryInfo (path).Name;
				if (day.CompareTo (minNonDeleteDay) < 0 && DumpFileUtility.IsValidSubDirectory (day))
					toDelete.Add (path);
			}
			return toDelete;
		}

		/// <summary>
		/// Refuses any folder that contains subfolders, returning false so it is not counted.
		/// Otherwise the result of the forced recursive delete decides the count.
		/// </summary>
		private bool DeleteFilesInDirectory(string fullPath) {
			IEnumerable<string> subDirectories  = Directory.GetDirectories(fullPath);
			ILogger log					 = Log;
			if (subDirectories.Any()) {
				if (log != null)
					log.Warn (string.Format ("Dump directory {0} could not be deleted because a subdirectory exists.", fullPath));
				return false;
			}

			return DirectoryUtility.ForceDeleteDirectory(fullPath, true, Log);
		}
	}
}
