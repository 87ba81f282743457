/*
 * Picks a WCF-based or NetBios-based file system for a named machine and runs searches, file and
 * directory copies, chunk reads, downloads and remote commands through it. Machine records are
 * cached in a dictionary guarded by a lock, and GetFileSystem chooses the implementation from the
 * machine's current connection state or from a validated requested one. The operation wrappers
 * share one pattern: build or reuse the BaseFileSystem passed by ref, run the call, and turn any
 * exception into an error response. They then close the connection unless keep-alive was requested
 * and the call succeeded, and all but ExecCommand retry a failed WCF attempt through NetBios when
 * the machine reports NetBios connectivity. Copy operations also record size, time and rate
 * metrics, and local drive and directory searches plus a helper that turns a path into per-folder
 * HTML links complete the class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Web;

using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Net;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Shared.Net;

#nullable disable

namespace MivoRia.Common.FileSystem
{
    public static class FileSystemUtility
    {
        public const int DefaultPort = 50000;

        public const string SearchPatternAny = "*";

        /// <summary>
        /// Metric keys are built from a base key plus a transport suffix: -wcf or -netbios, then
        /// -stream when streaming is used, for example file-copy-send-bytes-netbios-stream.
        /// </summary>
        private const string TimeIntervalKeyDirCopyPrefix = "dir-copy-";
        private const string TimeIntervalKeyDirCopyRecvPrefix = "dir-copy-recv-";
        private const string TimeIntervalKeyDirCopyRecvBytes = "dir-copy-recv-bytes";
        private const string TimeIntervalKeyDirCopyRecvFiles = "dir-copy-recv-files";
        private const string TimeIntervalKeyDirCopyRecvFilesSkipped = "dir-copy-recv-files-skipped";
        private const string TimeIntervalKeyDirCopyRecvMSec = "dir-copy-recv-msec";
        private const string TimeIntervalKeyDirCopyRecvRate = "dir-copy-recv-rate";
        private const string TimeIntervalKeyDirCopySendPrefix = "dir-copy-send-";
        private const string TimeIntervalKeyDirCopySendBytes = "dir-copy-send-bytes";
        private const string TimeIntervalKeyDirCopySendFiles = "dir-copy-send-files";
        private const string TimeIntervalKeyDirCopySendFilesSkipped = "dir-copy-send-files-skipped";
        private const string TimeIntervalKeyDirCopySendMSec = "dir-copy-send-msec";
        private const string TimeIntervalKeyDirCopySendRate = "dir-copy-send-rate";

        private const string TimeIntervalKeyFileCopyPrefix = "file-copy-";
        private const string TimeIntervalKeyFileCopyPrefixRecv = "file-copy-recv";
        private const string TimeIntervalKeyFileCopyPrefixSend = "file-copy-send-";
        private const string TimeIntervalKeyFileCopyRecvBytes = "file-copy-recvbytes";
        private const string TimeIntervalKeyFileCopyRecvMSec = "file-copy-recvmsec";
        private const string TimeIntervalKeyFileCopyRecvRate = "file-copy-recvrate";
        private const string TimeIntervalKeyFileCopySendBytes = "file-copy-send-bytes";
        private const string TimeIntervalKeyFileCopySendMSec = "file-copy-send-msec";
        private const string TimeIntervalKeyFileCopySendRate = "file-copy-send-rate";
        private const string TimeIntervalKeySuffixNetBios = "-netbios";
        private const string TimeIntervalKeySuffixStreaming = "-stream";
        private const string TimeIntervalKeySuffixWcf = "-wcf";

        /// <summary>
        /// Guards every lookup and insert on _hashMachines, and the CheckConnectionState call made
        /// under it, so concurrent callers asking for the same name share one MachineInfo.
        /// </summary>
        private static object _lockObject = new object();
        /// <summary>
        /// Cache of MachineInfo records keyed by trimmed machine name. The default string comparer
        /// is case-sensitive, so names that differ only in case get separate entries.
        /// </summary>
        private static Dictionary<string, MachineInfo> _hashMachines = new Dictionary<string, MachineInfo>();

        /// <summary>
        /// Returns a new WCF or NetBios file system for the machine. With None, the machine's own
        /// current state decides; any other requested state first goes through
        /// ValidateConnectionState, which can swap Wcf for NetBios. Both branches create a new
        /// instance, so the caller owns it and must close its connection.
        /// </summary>
        public static BaseFileSystem GetFileSystem(string machineName, FileSystemConnectionState connectionState = FileSystemConnectionState.None)
        {
            BaseFileSystem fileSystem = null;

            MachineInfo machine = GetMachineInfo(machineName);

            if (connectionState == FileSystemConnectionState.None)
            {
                connectionState = machine.ConnectionState;
            }
            else
            {
                connectionState = ValidateConnectionState(machineName, connectionState);
            }

            switch (connectionState)
            {
                case FileSystemConnectionState.Wcf:
                    fileSystem = new WcfFileSystem(machine);
                    break;
                case FileSystemConnectionState.NetBios:
                    fileSystem = new NetBiosFileSystem(machine);
                    break;
                // Any other resolved state throws. The message gives the remaining wait as
                // MinWaitForWcfRetrySec minus the time since the machine's last WCF failure; for
                // example, if the minimum were 60 seconds and the failure happened 20 seconds ago,
                // it would report 40 seconds.
                default:
                    throw new FileSystemUtilityException(string.Format(CultureInfo.InvariantCulture, "The connectivity to machine '{0}' is down.  The automatic retry will occur in '{1}'.",
                        machineName, TimeSpanUtility.GetString(new TimeSpan(0, 0, WcfFileSystemService.MinWaitForWcfRetrySec) - (DateTime.UtcNow - machine.LastConnectionFailureWcfUtc))));
            }

            return fileSystem;
        }

        /// <summary>
        /// Lets the ref overload create the file system internally; the instance is not returned to
        /// the caller.
        /// </summary>
        public static FileSearchResponse GetFiles(string machineName, FileSearchRequest request, ILogger log)
        {
            BaseFileSystem fileSystem = null;
            return GetFiles(machineName, request, log, ref fileSystem);
        }

        /// <summary>
        /// Runs a file search on a supplied or newly created file system. On return, fileSystem
        /// holds the instance that was actually used, which is still open only if request.KeepAlive
        /// is set and the search succeeded. That lets the caller pass it back in for the next
        /// search.
        /// </summary>
        public static FileSearchResponse GetFiles(string machineName, FileSearchRequest request, ILogger log, ref BaseFileSystem fileSystem)
        {
            FileSearchResponse response = null;

            try
            {
                // A caller-supplied file system is reused as is; request.ConnectionState is only
                // consulted when a new one has to be created.
                if (fileSystem == null)
                {
                    fileSystem = FileSystemUtility.GetFileSystem(machineName, request.ConnectionState);
                }

                fileSystem.Log = log;
                response = fileSystem.GetFiles(request);
            }
            catch (Exception ex)
            {
                // Any failure, including one thrown by GetFileSystem, becomes an error response.
                // When creation itself failed, fileSystem is still null and the state is reported
                // as None.
                response = new FileSearchResponse(ex, fileSystem != null ? fileSystem.Parameters.ConnectionState : FileSystemConnectionState.None); ;
            }
            finally
            {
                // Skipped when no file system exists, so a creation failure is returned without
                // closing or retrying.
                if (fileSystem != null)
                {
                    // A failed connection is not kept open for reuse, even when KeepAlive is set.
                    if (!request.KeepAlive || !response.IsOk)
                    {
                        fileSystem.CloseConnection();
                    }

                    // Falls back after a failed WCF attempt when the machine reports NetBios
                    // connectivity. The request is switched to NetBios, fileSystem is cleared so
                    // the recursive call builds a NetBios instance, and that call's response
                    // replaces this one.
                    if (!response.IsOk && response.IsConnectionWcf && fileSystem.Machine != null)
                    {
                        if (fileSystem.Machine.IsConnectionNetBios)
                        {// retry again using netbios
                            fileSystem = null;
                            request.ConnectionState = FileSystemConnectionState.NetBios;
                            response = FileSystemUtility.GetFiles(machineName, request, log, ref fileSystem);
                        }
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Lets the ref overload create the file system internally; the instance is not returned to
        /// the caller.
        /// </summary>
        public static FileResponse Copy(FileCopyParameters parameters, ILogger log)
        {
            BaseFileSystem fileSystem = null;
            return Copy(parameters, log, ref fileSystem);
        }

        /// <summary>
        /// Copies one file to or from the remote machine, as parameters.SendToRemote decides, and
        /// records metrics whatever the outcome. The ref fileSystem follows the same reuse and
        /// close rules as GetFiles; when a file system is reused, its Parameters are replaced by
        /// this call's parameters before copying.
        /// </summary>
        public static FileResponse Copy(FileCopyParameters parameters, ILogger log, ref BaseFileSystem fileSystem)
        {
            long fileByteLength = 0;
            FileInfo fileInfo = null;
            FileResponse response = null;
            TimeIntervalMetricJob timeMetricJob = TimeIntervalMetricJob.Instance;
            DateTime executionStartUtc = DateTime.UtcNow;
            MivoRia.Common.Core.Utility.StopWatch sw = new StopWatch(true);

            try
            {
                if (fileSystem == null)
                {
                    fileSystem = GetFileSystem(parameters);
                }
                else
                {
                    fileSystem.Parameters = parameters;
                }

                fileSystem.Log = log;

                // For a send, the local file is the source, so its size is taken before copying; a
                // missing file counts as 0 bytes.
                if (parameters.SendToRemote)
                {
                    fileInfo = new FileInfo(parameters.FilePathLocal);
                    fileByteLength = fileInfo.Exists ? fileInfo.Length : 0;
                }

                response = fileSystem.Copy();
            }
            catch (Exception ex)
            {
                response = new FileResponse(ex, fileSystem != null ? fileSystem.Parameters.ConnectionState : FileSystemConnectionState.None);
            }
            finally
            {
                // All metrics are skipped when no TimeIntervalMetricJob instance is available.
                if (timeMetricJob != null)
                {
                    // For a receive, the local file is the destination, so its size is read only
                    // after a successful copy; a failed receive reports 0 bytes.
                    if (!parameters.SendToRemote && response.IsOk)
                    {
                        fileInfo = new FileInfo(parameters.FilePathLocal);
                        fileByteLength = fileInfo.Exists ? fileInfo.Length : 0;
                    }

                    bool isSuccessful = response.IsOk;
                    // Result code 1 marks success and 2 marks failure in every metric written
                    // below.
                    int resultCode = isSuccessful ? 1 : 2;
                    double elapsedSeconds = sw.Stop();
                    int elapsedMSec = (int)Math.Round(elapsedSeconds * 1000.0, 0);
                    // Worked example: 10,485,760 bytes in 2.5 s gives 2,500 ms and 4,194,304 bytes
                    // per second. A zero elapsed time yields a rate of 0, and the rate metric is
                    // not written.
                    long bytesPerSecond = 0.0 < elapsedSeconds ? (long)Math.Round(fileByteLength / elapsedSeconds) : 0;

                    // Any state other than NetBios is logged under the -wcf suffix, including None
                    // after an early failure.
                    string keySuffix = response.ConnectionState != FileSystemConnectionState.NetBios ? TimeIntervalKeySuffixWcf : TimeIntervalKeySuffixNetBios;
                    if (parameters.UseStream)
                    {
                        keySuffix += TimeIntervalKeySuffixStreaming;
                    }

                    // Each attempt writes its own set of metrics, so a WCF failure followed by a
                    // NetBios retry records both the failed -wcf metrics and the retry's -netbios
                    // metrics.
                    if (parameters.SendToRemote)
                    {
                        timeMetricJob.AddMetric(TimeIntervalKeyFileCopySendBytes + keySuffix, executionStartUtc, resultCode, isSuccessful, fileByteLength);
                        timeMetricJob.AddMetric(TimeIntervalKeyFileCopySendMSec + keySuffix, executionStartUtc, resultCode, isSuccessful, elapsedMSec);
                        if (0.0 < elapsedSeconds)
                        {
                            timeMetricJob.AddMetric(TimeIntervalKeyFileCopySendRate + keySuffix, executionStartUtc, resultCode, isSuccessful, bytesPerSecond);
                        }
                    }
                    else
                    {
                        timeMetricJob.AddMetric(TimeIntervalKeyFileCopyRecvBytes + keySuffix, executionStartUtc, resultCode, isSuccessful, fileByteLength);
                        timeMetricJob.AddMetric(TimeIntervalKeyFileCopyRecvMSec + keySuffix, executionStartUtc, resultCode, isSuccessful, elapsedMSec);
                        if (0.0 < elapsedSeconds)
                        {
                            timeMetricJob.AddMetric(TimeIntervalKeyFileCopyRecvRate + keySuffix, executionStartUtc, resultCode, isSuccessful, bytesPerSecond);
                        }
                    }
                }

                if (fileSystem != null)
                {
                    if (!parameters.KeepAlive || !response.IsOk)
                    {
                        fileSystem.CloseConnection();
                    }

                    // Same fallback as in GetFiles: parameters.ConnectionState becomes NetBios and
                    // the recursive call builds a fresh file system, whose response replaces this
                    // one.
                    if (!response.IsOk && response.IsConnectionWcf && fileSystem.Machine != null)
                    {
                        if (fileSystem.Machine.IsConnectionNetBios)
                        {// retry again using netbios
                            fileSystem = null;
                            parameters.ConnectionState = FileSystemConnectionState.NetBios;
                            response = FileSystemUtility.Copy(parameters, log, ref fileSystem);
                        }
                    }
                }
            }

            return response;
        }

        public static DirectoryCopyResponse CopyDirectory(DirectoryCopyParameters parameters, ILogger log)
        {
            BaseFileSystem fileSystem = null;
            return CopyDirectory(parameters, log, ref fileSystem);
        }

        /// <summary>
        /// Copies a directory tree and records byte, file, skipped-file and time metrics. Success
        /// for metrics, closing and fallback is judged by HasTooManyFailures as well as IsOk. A
        /// copy that finished with too many per-file failures is therefore closed and may be
        /// retried over NetBios.
        /// </summary>
        public static DirectoryCopyResponse CopyDirectory(DirectoryCopyParameters parameters, ILogger log, ref BaseFileSystem fileSystem)
        {
            DirectoryCopyResponse response = null;
            TimeIntervalMetricJob timeJob = TimeIntervalMetricJob.Instance;
            DateTime executionStartUtc = DateTime.UtcNow;
            MivoRia.Common.Core.Utility.StopWatch sw = new StopWatch(true);

            try
            {
                if (fileSystem == null)
                {
                    fileSystem = GetFileSystem(parameters);
                }
                else
                {
                    fileSystem.ParametersDirectory = parameters;
                }

                fileSystem.Log = log;

                response = fileSystem.CopyDirectory();
            }
            catch (Exception ex)
            {
                // Null-conditional access keeps this line from throwing when the file system or
                // its directory parameters were never set.
                response = new DirectoryCopyResponse(ex, fileSystem?.ParametersDirectory?.ConnectionState ?? FileSystemConnectionState.None);
            }
            finally
            {
                bool isSuccessful = !response.HasTooManyFailures;

                if (timeJob != null)
                {
                    int resultCode = isSuccessful ? 1 : 2;
                    double elapsedSeconds = sw.Stop();
                    int elapsedMSec = (int)Math.Round(elapsedSeconds * 1000.0, 0);
                    // The rate uses the total bytes the response reports; for example,
                    // 1,000,000,000 bytes over 200 s gives 5,000,000 bytes per second.
                    long bytesPerSecond = 0.0 < elapsedSeconds ? (long)Math.Round((double)response.CountTotalFileBytes / elapsedSeconds) : 0;
                    string keySuffix = response.ConnectionState != FileSystemConnectionState.NetBios ? TimeIntervalKeySuffixWcf : TimeIntervalKeySuffixNetBios;
                    if (parameters.UseStream)
                    {
                        keySuffix += TimeIntervalKeySuffixStreaming;
                    }

                    if (parameters.SendToRemote)
                    {
                        timeJob.AddMetric(TimeIntervalKeyDirCopySendBytes + keySuffix, executionStartUtc, resultCode, isSuccessful, response.CountTotalFileBytes);
                        timeJob.AddMetric(TimeIntervalKeyDirCopySendFiles + keySuffix, executionStartUtc, resultCode, isSuccessful, response.CountTotalFiles);
                        timeJob.AddMetric(TimeIntervalKeyDirCopySendFilesSkipped + keySuffix, executionStartUtc, resultCode, isSuccessful, response.CountTotalFilesSkipped);
                        timeJob.AddMetric(TimeIntervalKeyDirCopySendMSec + keySuffix, executionStartUtc, resultCode, isSuccessful, elapsedMSec);
                        if (0.0 < elapsedSeconds)
                        {
                            timeJob.AddMetric(TimeIntervalKeyDirCopySendRate + keySuffix, executionStartUtc, resultCode, isSuccessful, bytesPerSecond);
                        }
                    }
                    else
                    {
                        timeJob.AddMetric(TimeIntervalKeyDirCopyRecvBytes + keySuffix, executionStartUtc, resultCode, isSuccessful, response.CountTotalFileBytes);
                        timeJob.AddMetric(TimeIntervalKeyDirCopyRecvFiles + keySuffix, executionStartUtc, resultCode, isSuccessful, response.CountTotalFiles);
                        timeJob.AddMetric(TimeIntervalKeyDirCopyRecvFilesSkipped + keySuffix, executionStartUtc, resultCode, isSuccessful, response.CountTotalFilesSkipped);
                        timeJob.AddMetric(TimeIntervalKeyDirCopyRecvMSec + keySuffix, executionStartUtc, resultCode, isSuccessful, elapsedMSec);
                        if (0.0 < elapsedSeconds)
                        {
                            timeJob.AddMetric(TimeIntervalKeyDirCopyRecvRate + keySuffix, executionStartUtc, resultCode, isSuccessful, bytesPerSecond);
                        }
                    }
                }

                if (fileSystem != null)
                {
                    // The connection is closed on an error response or on too many failures, even
                    // when KeepAlive is set.
                    if (!parameters.KeepAlive || !response.IsOk || !isSuccessful)
                    {
                        fileSystem.CloseConnection();
                    }

                    // Either kind of failure triggers the NetBios fallback when the attempt was
                    // over WCF and the machine reports NetBios connectivity.
                    if (!response.IsOk || !isSuccessful)
                    {
                        if (response.IsConnectionWcf && fileSystem.Machine != null)
                        {
                            if (fileSystem.Machine.IsConnectionNetBios)
                            {// retry again using netbios
                                fileSystem = null;
                                parameters.ConnectionState = FileSystemConnectionState.NetBios;
                                response = FileSystemUtility.CopyDirectory(parameters, log, ref fileSystem);
                            }
                        }
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Runs a command on the remote machine. It always asks for WCF, which
        /// ValidateConnectionState turns into NetBios for the service's own machine or localhost.
        /// The connection is closed afterwards whatever the outcome, and there is no NetBios
        /// fallback.
        /// </summary>
        public static ExecCommandResponse ExecCommand(ExecCommandRequest request, ILogger log)
        {
            ExecCommandResponse response = null;
            BaseFileSystem fileSystem = null;

            try
            {
                fileSystem = FileSystemUtility.GetFileSystem(request.MachineName, FileSystemConnectionState.Wcf);
                fileSystem.Log = log;
                response = fileSystem.ExecCommand(request);
            }
            catch (Exception ex)
            {
                response = new ExecCommandResponse(ex, fileSystem != null ? fileSystem.Parameters.ConnectionState : FileSystemConnectionState.None);
            }
            finally
            {
                if (fileSystem != null)
                {
                    fileSystem.CloseConnection();
                }
            }

            return response;
        }

        public static ReadFileChunkResponse ReadFromRemote(FileCopyParameters parameters, ILogger log)
        {
            BaseFileSystem fileSystem = null;
            return ReadFromRemote(parameters, log, ref fileSystem);
        }

        /// <summary>
        /// Reads a chunk of a remote file using the same create-or-reuse, close-unless-kept-alive
        /// and NetBios fallback steps as Copy, but records no metrics.
        /// </summary>
        public static ReadFileChunkResponse ReadFromRemote(FileCopyParameters parameters, ILogger log, ref BaseFileSystem fileSystem)
        {
            ReadFileChunkResponse response = null;

            try
            {
                if (fileSystem == null)
                {
                    fileSystem = GetFileSystem(parameters);
                }
                else
                {
                    fileSystem.Parameters = parameters;
                }

                fileSystem.Log = log;

                response = fileSystem.ReadFromRemote();
            }
            catch (Exception ex)
            {
                response = new ReadFileChunkResponse(ex, fileSystem != null ? fileSystem.Parameters.ConnectionState : FileSystemConnectionState.None);
            }
            finally
            {
                if (fileSystem != null)
                {
                    if (!parameters.KeepAlive || !response.IsOk)
                    {
                        fileSystem.CloseConnection();
                    }

                    if (!response.IsOk && response.IsConnectionWcf && fileSystem.Machine != null)
                    {
                        if (fileSystem.Machine.IsConnectionNetBios)
                        {// retry again using netbios
                            fileSystem = null;
                            parameters.ConnectionState = FileSystemConnectionState.NetBios;
                            response = FileSystemUtility.ReadFromRemote(parameters, log, ref fileSystem);
                        }
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Downloads a remote file using the same steps as ReadFromRemote. This is the only
        /// overload, so callers must supply a variable, which may be null to have a file system
        /// created.
        /// </summary>
        public static DownloadFileResponse DownloadFromRemote(FileCopyParameters parameters, ILogger log, ref BaseFileSystem fileSystem)
        {
            DownloadFileResponse response = null;

            try
            {
                if (fileSystem == null)
                {
                    fileSystem = GetFileSystem(parameters);
                }
                else
                {
                    fileSystem.Parameters = parameters;
                }

                fileSystem.Log = log;

                response = fileSystem.DownloadFromRemote();
            }
            catch (Exception ex)
            {
                response = new DownloadFileResponse(ex, fileSystem != null ? fileSystem.Parameters.ConnectionState : FileSystemConnectionState.None);
            }
            finally
            {
                if (fileSystem != null)
                {
                    if (!parameters.KeepAlive || !response.IsOk)
                    {
                        fileSystem.CloseConnection();
                    }

                    if (!response.IsOk && response.IsConnectionWcf && fileSystem.Machine != null)
                    {
                        if (fileSystem.Machine.IsConnectionNetBios)
                        {// retry again using netbios
                            fileSystem = null;
                            parameters.ConnectionState = FileSystemConnectionState.NetBios;
                            response = FileSystemUtility.DownloadFromRemote(parameters, log, ref fileSystem);
                        }
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Get this utilities recognized machine information.
        /// </summary>
        public static MachineInfo GetMachineInfo(string machineName)
        {
            MachineInfo machine = null;

            if (machineName == null)
            {
                throw new ArgumentNullException("machineName");
            }
            // Whitespace-only names are rejected; otherwise the trimmed name is the cache key, so
            // " host " and "host" share one entry.
            if (machineName.Trim().Length == 0)
            {
                throw new ArgumentException("The 'machineName' must have a trimmed length.");
            }

            machineName = machineName.Trim();

            lock (_lockObject)
            {
                if (!_hashMachines.TryGetValue(machineName, out machine))
                {
                    machine = new MachineInfo(machineName);
                    _hashMachines.Add(machineName, machine);
                }

                // CheckConnectionState runs on every lookup, whether the record was cached or just
                // created, inside the lock and before the record is handed out.
                machine.CheckConnectionState();
            }

            return machine;
        }

        /// <summary>
        /// Lists the local machine's ready drives, optionally only the one matching the request's
        /// letter; drives that are not ready are left out without error. On an exception, the
        /// response carries it along with the request's connection state, and Drives is not
        /// assigned.
        /// </summary>
        public static DriveSearchResponse SearchDrives(DriveSearchRequest request)
        {
            DriveSearchResponse response = new DriveSearchResponse();
            response.Request = request;

            try
            {
                DriveInfo[] drives = DriveInfo.GetDrives();
                char driveLetter = request.DriveLetter;
                bool hasDriveLetter = request.IsValidDriveLetter;
                List<FlyweightDriveInfo> fileInfos = new List<FlyweightDriveInfo>();

                foreach (DriveInfo drive in drives)
                {
                    if (drive.IsReady)
                    {
                        // apply search drive filters
                        if (hasDriveLetter)
                        {
                            // Compares the upper-cased first character of the drive name, for
                            // example C from C:\, with the request's letter exactly as given.
                            if (!drive.Name.ToUpperInvariant()[0].Equals(driveLetter))
                            {
                                continue;
                            }
                        }

                        fileInfos.Add(new FlyweightDriveInfo(drive));
                    }
                }

                response.Drives = fileInfos.ToArray();
            }
            catch (Exception ex)
            {
                response.SetException(ex);
                response.ConnectionState = request.ConnectionState;
            }

            return response;
        }

        /// <summary>
        /// Searches one local directory once per search pattern, or once with * when no patterns
        /// are given. The two dictionaries are shared across patterns, so a path matching several
        /// patterns is listed once and the MaxDirectories and MaxFiles limits apply to the combined
        /// result. A missing directory gives a response with no exception and Files not assigned.
        /// </summary>
        public static FileSearchResponse SearchDirectory(string path, FileSearchRequest request)
        {
            FileSearchResponse response = new FileSearchResponse();
            response.Request = request;

            Dictionary<string, bool> hashFiles = new Dictionary<string, bool>();
            Dictionary<string, bool> hashDirectories = new Dictionary<string, bool>();
            DirectoryInfo dirInfo = null;
            List<FlyweightFileInfo> listFiles = new List<FlyweightFileInfo>();
            string[] searchPatterns = request.SearchPatterns;
            int searchPatternsLength = searchPatterns != null ? searchPatterns.Length : 0;
            int searchPatternsIndex = 0;

            try
            {
                dirInfo = new DirectoryInfo(path);

                if (dirInfo.Exists)
                {
                    if (0 < searchPatternsLength)
                    {
                        // Stops at the first pattern that hits a limit; HasMoreFiles then marks
                        // the list as partial.
                        for (searchPatternsIndex = 0; (searchPatternsIndex < searchPatternsLength) && !response.HasMoreFiles; searchPatternsIndex++)
                        {
                            SearchDirectory(dirInfo, searchPatterns[searchPatternsIndex], hashFiles, hashDirectories,
                                listFiles, request, response);
                        }
                    }
                    else
                    {
                        SearchDirectory(dirInfo, "*", hashFiles, hashDirectories, listFiles, request, response);
                    }

                    // sort based on last write time utc
                    listFiles.Sort();

                    response.Files = listFiles.ToArray();
                }
            }
            catch (Exception ex)
            {
                response.SetException(ex);
                response.ConnectionState = request.ConnectionState;
            }

            return response;
        }

        /// <summary>
        /// Adds the matching subdirectories and files of dirInfo to listFiles, skipping full names
        /// already in the dictionaries. Subdirectories are listed only when MaxDirectories is above
        /// 0, and files only when MaxFiles is above 0. The since bound is exclusive, the until
        /// bound inclusive, and DateTime.MinValue means no bound.
        /// </summary>
        public static void SearchDirectory(DirectoryInfo dirInfo, string searchPattern, IDictionary<string, bool> hashFiles, IDictionary<string, bool> hashDirectories, 
            List<FlyweightFileInfo> listFiles, FileSearchRequest request, FileSearchResponse response)
        {
            bool useRecursion = request.UseRecursion;
            // With recursion, directories are listed with * instead of the pattern, while files
            // always use the pattern; SearchOptionValue decides whether the listings descend into
            // subfolders.
            string searchFilesPattern = !useRecursion ? searchPattern : "*";
            int maxDirs = request.MaxDirectories;
            int maxFiles = request.MaxFiles;
            DirectoryInfo[] subDirectories = 0 < maxDirs ? dirInfo.GetDirectories(searchFilesPattern, request.SearchOptionValue) : null;
            DirectoryInfo subDirectory = null;
            FileInfo[] files = 0 < maxFiles ? dirInfo.GetFiles(searchPattern, request.SearchOptionValue) : null;
            FileInfo file = null;
            int subDirectoriesLength = subDirectories != null ? subDirectories.Length : 0;
            int filesLength = files != null ? files.Length : 0;
            int index = 0;
            DateTime sinceLastWriteTimeUtc = request.SearchSinceLastWriteTimeUtc;
            DateTime untilLastWriteTimeUtc = request.SearchUntilLastWriteTimeUtc;
            bool hasSearchSinceLastWriteTimeUtc = !sinceLastWriteTimeUtc.Equals(DateTime.MinValue);
            // The time window applies to directories only in non-recursive searches; files are
            // always filtered by it.
            bool hasSearchSinceLastWriteTimeUtcAtRoot = !useRecursion && hasSearchSinceLastWriteTimeUtc;
            bool hasSearchUntilLastWriteTimeUtc = !untilLastWriteTimeUtc.Equals(DateTime.MinValue);
            bool hasSearchUntilLastWriteTimeUtcAtRoot = !useRecursion && hasSearchUntilLastWriteTimeUtc;
            bool isFoundCandidate = false;
            bool isFoundCandidateAgainstUntilLastWriteTimeUtc = false;

            if (hasSearchSinceLastWriteTimeUtc && hasSearchUntilLastWriteTimeUtc)
            {
                // Both bounds are passed by reference to DateTimeUtility.VerifyDateRange before
                // any comparison, so the comparisons below use whatever values it leaves in them.
                DateTimeUtility.VerifyDateRange(ref sinceLastWriteTimeUtc, ref untilLastWriteTimeUtc);
            }

            if (0 < subDirectoriesLength)
            {
                // Grows the capacity ahead of the adds so that the adds below do not trigger
                // further reallocation.
                listFiles.Capacity += subDirectoriesLength;

                while (index < subDirectoriesLength)
                {
                    subDirectory = subDirectories[index++];
                    DateTime writeTime = subDirectory.LastWriteTimeUtc;
                    isFoundCandidateAgainstUntilLastWriteTimeUtc = !hasSearchUntilLastWriteTimeUtcAtRoot || writeTime <= untilLastWriteTimeUtc;
                    isFoundCandidate = !hasSearchSinceLastWriteTimeUtcAtRoot || writeTime > sinceLastWriteTimeUtc;

                    if ((isFoundCandidate && isFoundCandidateAgainstUntilLastWriteTimeUtc) && !hashDirectories.ContainsKey(subDirectory.FullName))
                    {
                        // The limit counts directories from every pattern searched so far. For
                        // example, with MaxDirectories 50 and 50 already recorded, the next new
                        // match sets HasMoreFiles and ends the directory loop, but files are still
                        // processed.
                        if (maxDirs > hashDirectories.Count)
                        {
                            hashDirectories.Add(subDirectory.FullName, true);
                            listFiles.Add(new FlyweightFileInfo(subDirectory));
                        }
                        else
                        {
                            response.HasMoreFiles = true;
                            break;
                        }
                    }
                }
            }

            if (0 < filesLength)
            {
                listFiles.Capacity += filesLength;
                index = 0;

                while (index < filesLength)
                {
                    file = files[index++];

                    // refresh only at last item to gain something
                    if (index == filesLength && hasSearchSinceLastWriteTimeUtc)
                    {
                        try
                        {
                            file.Refresh();
                        }
                        catch (Exception)
                        {// ignore as this may not work well with some managed files
                        }
                    }

                    DateTime writeTime = file.LastWriteTimeUtc;
                    isFoundCandidateAgainstUntilLastWriteTimeUtc = !hasSearchUntilLastWriteTimeUtc || writeTime <= untilLastWriteTimeUtc;
                    isFoundCandidate = !hasSearchSinceLastWriteTimeUtc || writeTime > sinceLastWriteTimeUtc;

                    if ((isFoundCandidate && isFoundCandidateAgainstUntilLastWriteTimeUtc) && !hashFiles.ContainsKey(file.FullName))
                    {
                        // Reaching MaxFiles sets HasMoreFiles and returns at once. The flag is set
                        // only when a further new matching file exists, so a result of exactly
                        // MaxFiles files with nothing beyond leaves it false.
                        if (maxFiles > hashFiles.Count)
                        {
                            hashFiles.Add(file.FullName, true);
                            listFiles.Add(new FlyweightFileInfo(file));
                        }
                        else
                        {
                            response.HasMoreFiles = true;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds an HTML breadcrumb: each folder prefix of path becomes a link to the query-files
        /// URL for that prefix, the last segment stays plain text, and the result is wrapped in
        /// nobr. With backslash separators, C:\data\logs yields a link C: to C:, a link data to
        /// C:\data, then the text logs. A path starting with a separator is emitted whole as plain
        /// text, a trailing separator is dropped, and path must not be null.
        /// </summary>
        public static string GetPathWithHtmlAnchors(string path)
        {
            StringBuilder sb = new StringBuilder();
            char sep = Path.DirectorySeparatorChar;
            string label, subpath;
            int index, prefixIndex = 0, pathLength = path.Length;

            do
            {
                index = path.IndexOf(sep, prefixIndex);

                if (0 < sb.Length)
                {
                    sb.Append(sep);
                }

                if (0 < index)
                {
                    subpath = path.Substring(0, index);
                    label = subpath.Substring(prefixIndex);
                    sb.Append(HtmlUtility.Anchor(WcfFileSystemService.GetQueryFilesUrl(subpath, string.Empty, DateTime.MinValue, 0, 0), label));
                    prefixIndex = index + 1;
                }
                else
                {
                    sb.Append(path.Substring(prefixIndex));
                    break;
                }
            } while (prefixIndex < pathLength);

            return HtmlUtility.Nobr(sb.ToString());
        }

        /// <summary>
        /// Only a Wcf request can change here, and machine names are matched case-insensitively.
        /// </summary>
        private static FileSystemConnectionState ValidateConnectionState(string machineName, FileSystemConnectionState connectionState)
        {
            FileSystemConnectionState validateState = connectionState;

            if (connectionState == FileSystemConnectionState.Wcf)
            {
                if (machineName.Equals(WcfFileSystemService.MachineName, StringComparison.OrdinalIgnoreCase)
                    || machineName.Equals("localhost", StringComparison.OrdinalIgnoreCase))
                {// limitation - cannot use WCF for the WCF server and service method calls
                    validateState = FileSystemConnectionState.NetBios;
                }
            }

            return validateState;
        }

        /// <summary>
        /// Builds a file system for a single-file operation and stores the parameters on it. It
        /// then overwrites the connection state held on those parameters with the machine's current
        /// state.
        /// </summary>
        private static BaseFileSystem GetFileSystem(FileCopyParameters parameters)
        {
            BaseFileSystem fs = FileSystemUtility.GetFileSystem(parameters.MachineName, parameters.ConnectionState);
            fs.Parameters = parameters;
            fs.Parameters.ConnectionState = fs.Machine.ConnectionState;
            return fs;
        }

        /// <summary>
        /// Directory-copy counterpart of the overload above; the parameters are stored as
        /// ParametersDirectory and get the same connection-state overwrite.
        /// </summary>
        private static BaseFileSystem GetFileSystem(DirectoryCopyParameters parameters)
        {
            BaseFileSystem fileSystem = FileSystemUtility.GetFileSystem(parameters.MachineName, parameters.ConnectionState);
            fileSystem.ParametersDirectory = parameters;
            fileSystem.ParametersDirectory.ConnectionState = fileSystem.Machine.ConnectionState;
            return fileSystem;
        }

    }
}
#nullable restore
