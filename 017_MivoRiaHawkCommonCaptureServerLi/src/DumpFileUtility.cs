/*
 * Holds the static settings and naming rules for dump files. It defines request parameter names,
 * three configurable limits set through AddParameters, and the dump root folder, which Init sets
 * to "dumpfiles" under FileUtility.RootDirectory. It builds upload file names for endpoint and
 * node agents inside a folder named after the upload day. It checks whether a folder is a day
 * folder, which the cleanup job relies on, and picks an existing file by last-write time.
 */
using System;
using System.IO;
using MivoRia.Common.Core.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Collections;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Configuration;
namespace MivoRia.Hawk.Common.CaptureServer.Library {
	public class DumpFileUtility {
		#region -- Parameters --

		public const string CgiParameterDumpDownloadContentType			= "cnt";
		public const string CgiParameterDumpDownloadDay					= "d";
		public const string CgiParameterDumpDownloadFile				= "file";
		public const string CgiParameterDumpDownloadSearchPattern		= "search";
		public const string CgiParameterDumpUploadAppend				= "append";
		public const string CgiParameterDumpUploadCompressed			= "z";
		public const string CgiParameterDumpUploadFile					= "file";
		public const string CgiParameterDumpUploadLogRequestHeaders		= "headers";
		public const string CgiParameterDumpUploadLogTimestamp			= "timestamp";

		private const string ParameterMaxDumpDownloadFilesBySearchPattern = "CaptureServerDumpMaxDownloadFilesBySearchPattern";
		private const string ParameterMaxDumpDownloadFilesBySearchPatternDescription = "Specifies the maximum allowed files to receive via a dump-file search.";
		private static readonly ConfigParameterIntegerLimits ParameterMaxDumpDownloadFilesBySearchPatternLimits = 
			new ConfigParameterIntegerLimits (1000, 1000, 10000);
		/// <summary>
		/// Starts at the limit default and is replaced by the configuration callback registered in
		/// AddParameters.
		/// </summary>
		public static int MaxDumpDonwloadFilesBySearchPattern { get; private set; } = ParameterMaxDumpDownloadFilesBySearchPatternLimits.DefaultInt;
		private const string ParameterMaxPostSize							= "CaptureServerDumpMaxPostSize";
		private const string ParameterMaxPostSizeDescription 				= "Specifies the maximum allowed POST data size.  If the post size is exceeded, then this will limit the upload to this amount of bytes.";
		private static readonly ConfigParameterIntegerLimits ParameterMaxPostSizeLimits			= new ConfigParameterIntegerLimits (50000000, 10000, 100000000);	// Per the test http requests
		/// <summary>
		/// The configuration callback supplies an int, which is widened into this long property.
		/// </summary>
		public static long MaxPostSize { get; private set; }					= ParameterMaxPostSizeLimits.DefaultInt;
		private const string ParameterMinAgeToCleanupSec					= "CaptureServerDumpMinAgeToCleanupSec";
		private const string ParameterMinAgeToCleanupSecDescription 		= "Specifies the min age of a given storage directory before it can be automatically deleted.";
		/// <summary>
		/// The default works out to 604800 seconds, one week; the range runs from 3600 seconds up
		/// to 365 days in seconds.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterMinAgeToCleanupSecLimits	 = new ConfigParameterIntegerLimits (1 * 7 * 24 * 3600, 3600, 365 * 24 * 3600);
		private static int					 _minAgeToCleanupSec = ParameterMinAgeToCleanupSecLimits.DefaultInt;
		public static int                    MinAgeToCleanupSec { get; private set; }						  = ParameterMinAgeToCleanupSecLimits.DefaultInt;
		#endregion

		#region -- Data Members --

		/// <summary>
		/// Null until Init runs; the path builders and the separator branch of IsValidSubDirectory
		/// read it.
		/// </summary>
		private static string				 _dumpDirectory			= null;
		public  static string				 DumpDirectory {
			get {
				return _dumpDirectory;
			}
			set {
				_dumpDirectory				 = value;
			}
		}

		/// <summary>
		/// Strips backslash, forward slash, '?', '*', '&amp;', carriage return and line feed,
		/// leaving no directory separator in a built file name.
		/// </summary>
		private static readonly Regex RegexIllegalCharacters		= new Regex (@"[\\\/\?\*\&\r\n]", RegexOptions.Compiled);
		private const string FilePrefixEndpoint						= "endpoint_";
		private const string FilePrefixNode							= "node_";
		/// <summary>
		/// A day folder name is exactly eight digits and nothing else.
		/// </summary>
		private static readonly Regex _subDirectoryPattern			 = new Regex("^\\d{8}$");

		#endregion

		public static void					AddParameters (ConfigParameterContainer parameters) {
			parameters.Add (new IntConfigParameter (
				ParameterMaxDumpDownloadFilesBySearchPattern, 
				ParameterMaxDumpDownloadFilesBySearchPatternDescription, 
				ParameterMaxDumpDownloadFilesBySearchPatternLimits, 
				delegate (int x) { MaxDumpDonwloadFilesBySearchPattern = x; }));
			parameters.Add (new IntConfigParameter (
				ParameterMaxPostSize, 
				ParameterMaxPostSizeDescription, 
				ParameterMaxPostSizeLimits, 
				delegate (int x) { MaxPostSize = x; }));
			parameters.Add (new IntConfigParameter (
				ParameterMinAgeToCleanupSec, 
				ParameterMinAgeToCleanupSecDescription, 
				ParameterMinAgeToCleanupSecLimits, 
				delegate (int x) { MinAgeToCleanupSec = x; }));
		}

		public static void					Init () {
			_dumpDirectory					 = FileUtility.ConcatenatePaths (FileUtility.RootDirectory, new string [] { "dumpfiles" });
		}

		/// <summary>
		/// A bare name only has to match the eight-digit pattern. A name with a separator must also
		/// sit directly under the dump root, compared without case, so Init must have run first.
		/// For example, the root plus a separator plus "12345678" passes, while the same name one
		/// level deeper fails.
		/// </summary>
		public static bool IsValidSubDirectory(string directory) {
			char dirSeparator			 = Path.DirectorySeparatorChar;
			if (directory.Contains(dirSeparator)) {
				string rootDir			 = _dumpDirectory.TrimEnd (dirSeparator);
				string onlyDir			 = new DirectoryInfo (directory).Name;
				string parentDir		 = Path.GetDirectoryName (directory.TrimEnd (dirSeparator));

				return string.Compare (parentDir, rootDir, StringComparison.InvariantCultureIgnoreCase) == 0 && _subDirectoryPattern.IsMatch (onlyDir);
			}

			return _subDirectoryPattern.IsMatch(directory);
		}


		#region -- Dump File Name Creation --

		public static string				GetEndpointAgentUploadFilePathName (DateTime utcNow, int divisionId, long deviceId, string deviceName, string uploadFileName, bool isEncrypted) {
			// Files go into a subfolder named after the UTC day of utcNow, so each day's uploads
			// share one folder.
			string folderName				 = FileUtility.ConcatenatePaths (_dumpDirectory, new string [] { DateTimeUtility.GetString (utcNow, DateTimeUtility.Format.IsoDate) });
			string fileName					 = GetEndpointAgentUploadFileName (divisionId, deviceId, deviceName, uploadFileName, isEncrypted);
			return FileUtility.ConcatenateDirectoryAndFile (folderName, fileName);
		}

		public static string				GetEndpointAgentUploadFileName (int divisionId, long deviceId, string deviceName, string uploadFileName, bool isEncrypted) {
			// For example, division 12, device 345, device name "cam/1", file "log.txt" and
			// encrypted gives "endpoint_12_345_cam1_log.txt.enc", because the slash is stripped
			// from the whole name.
			string fileName					 = $"{FilePrefixEndpoint}{divisionId}_{deviceId}_{deviceName}_{uploadFileName}{(isEncrypted ? ".enc" : "")}";
			return DropIllegalCharacters (fileName);
		}

		public static string				GetNodeAgentUploadFilePathName (DateTime utcNow, int nodeId, string uploadFileName, bool isEncrypted) {
			string folderName				 = FileUtility.ConcatenatePaths (_dumpDirectory, new string [] { DateTimeUtility.GetString (utcNow, DateTimeUtility.Format.IsoDate) });
			string fileName					 = GetNodeAgentUploadFileName (nodeId, uploadFileName, isEncrypted);
			return FileUtility.ConcatenateDirectoryAndFile (folderName, fileName);
		}

		public static string				GetNodeAgentUploadFileName (int nodeId, string uploadFileName, bool isEncrypted) {
			// For example, node 7, file "a.log" and not encrypted gives "node_7_a.log".
			string fileName					 = $"{FilePrefixNode}{nodeId}_{uploadFileName}{(isEncrypted ? ".enc" : "")}";
			return DropIllegalCharacters (fileName);
		}
	
		private static string				DropIllegalCharacters (string fileName) {
			return RegexIllegalCharacters.Replace (fileName, string.Empty);
		}

		#endregion

		/// <summary>
		/// Returns null if the folder is missing, if fewer than two files match, or if anything
		/// throws. Otherwise it sorts files oldest first by last-write time and binary-searches the
		/// timestamp. It returns the exact match or the first later file unless that is the newest
		/// file, in which case it returns the second-newest, so the newest file is never chosen.
		/// </summary>
		public static 
		 string		FindLogFilePathForUpload (string path, string pattern, DateTime timestamp) {
			string fileNameFound			 = null;
			if (Directory.Exists (path)) {
				try {
					DirectoryInfo di		 = new DirectoryInfo (path);
					if (string.IsNullOrEmpty (pattern))
						pattern				 = "*";
					FileInfo [] infos		 = di.GetFiles (pattern);
					int countInfos			 = infos != null ? infos.Length : 0;
					if (1 < countInfos) {
						//sort
						List<FileInfo> listFileInfo = new List<FileInfo> (infos);
						if (1 < countInfos)
							listFileInfo.Sort (delegate (FileInfo file1, FileInfo file2) { return CompareFileInfoTimestamps (file1, file2); });

						List<DateTime> listTimestamps = listFileInfo.ConvertAll (f => f.LastWriteTimeUtc);
						int nPosition			 = listTimestamps.BinarySearch (timestamp);
						// With four files at t1 < t2 < t3 < t4: a timestamp between t1 and t2
						// gives insertion index 1, returning t2. A timestamp equal to t4 or after
						// it falls to the else branch, returning t3. If several files share the
						// timestamp, BinarySearch may land on any of them.
						if (nPosition >= 0 && nPosition < countInfos - 1) 
							fileNameFound		 = listFileInfo [nPosition].FullName;
						else if (nPosition < 0 && ~nPosition < countInfos - 1) /* check if last file.  The second check is guarded for there should be atlead 1 file before latest one */
							fileNameFound		 = listFileInfo [~nPosition].FullName;
						else
							fileNameFound		 = listFileInfo [countInfos - 2].FullName;
					}
				} catch (Exception) {
				}
			}

			return fileNameFound;
		}

		/// <summary>
		/// Orders files by ascending last-write time, the same order the sort in
		/// FindLogFilePathForUpload uses.
		/// </summary>
		private class FileInfoComparator : IComparer<FileInfo> {
			public	  int Compare (FileInfo file1, FileInfo file2) {
				return CompareFileInfoTimestamps (file1, file2);
			}
		}

		private static int CompareFileInfoTimestamps(FileInfo file1, FileInfo file2) {
			return file1.LastWriteTimeUtc.CompareTo(file2.LastWriteTimeUtc);
		}
	}
}
