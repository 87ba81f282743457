using System;
using System.Globalization;
using System.Text;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.FileSystem
{
    /// <summary>
    /// The file system utility supports file operations across a network.
    /// </summary>
    public static class FileSystemUtility
    {
        #region fields

        /// <summary>
        /// This default port is public so other components use the same value.
        /// </summary>
        public const int DefaultPort = 50000;
        /// <summary>
        /// "*" matches everything. It is used when a request has no patterns, and for
        /// subdirectories when recursing.
        /// </summary>
        public const string SearchPatternAny = "*";

        /// <summary>
        /// Full metric keys are one of these names plus a connection suffix, and optionally the
        /// streaming suffix, for example "file-copy-send-bytes-wcf-stream".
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

        private const string TimeIntervalKeyFileCopyPrefixRecv = "file-copy-recv";
        private const string TimeIntervalKeyFileCopyPrefixSend = "file-copy-send-";
        private const string TimeIntervalKeyFileCopyRecvBytes = "file-copy-recvbytes";
        private const string TimeIntervalKeyFileCopyRecvMSec = "file-copy-recvmsec";
        private const string TimeIntervalKeyFileCopyRecvRate = "file-copy-recvrate";
        private const string TimeIntervalKeyFileCopySendBytes = "file-copy-send-bytes";
        private const string TimeIntervalKeyFileCopySendMSec = "file-copy-send-msec";
        private const string TimeIntervalKeyFileCopySendRate = "file-copy-send-rate";

        /// <summary>
        /// The connection suffix is NetBios only for NetBios responses. Every other state gets the
        /// Wcf suffix.
        /// </summary>
        private const string TimeIntervalKeySuffixNetBios = "-netbios";
        private const string TimeIntervalKeySuffixStreaming = "-stream";
        private const string TimeIntervalKeySuffixWcf = "-wcf";

        /// <summary>
        /// The placeholders are the measurement, the request type and the direction, in that order.
        /// The same 1/2 ID values are passed to every metric.
        /// </summary>
        private const string TimeIntervalMonitorDescription = "This measures the \"{0}\" of a \"{1} ({2})\" request. " +
            "<br/>The successes and failures represent the number of successful and failed requests." +
            "<br/>A ID values represent successes (=1) and failures (=2).";

        private const string MeasurementTypeBytesTransfered = "#-of-bytes transfered";
        private const string MeasurementTypeMSec = "time [msec]";
        private const string MeasurementTypeByteTransferRate = "byte transfer rate";
        private const string MeasurementTypeFilesTransfered = "#-of-files transfered";
        private const string MeasurementTypeFilesSkipped = "#-of-files skipped";
        private const string RequestTypeFile = "file";
        private const string RequestTypeDirectory = "directory";
        private const string RequestDirectionSend = "sent";
        private const string RequestDirectionReceive = "received";

        /// <summary>
        /// These descriptions are built once when the type is first used, and each is passed with
        /// its matching metric key.
        /// </summary>
        public static readonly string MonitorDescriptionFileSendBytes = string.Format(TimeIntervalMonitorDescription, MeasurementTypeBytesTransfered, RequestTypeFile, RequestDirectionSend);
        public static readonly string MonitorDescriptionFileSendTime = string.Format(TimeIntervalMonitorDescription, MeasurementTypeMSec, RequestTypeFile, RequestDirectionSend);
        public static readonly string MonitorDescriptionFileSendRate = string.Format(TimeIntervalMonitorDescription, MeasurementTypeByteTransferRate, RequestTypeFile, RequestDirectionSend);
        public static readonly string MonitorDescriptionFileReceiveBytes = string.Format(TimeIntervalMonitorDescription, MeasurementTypeBytesTransfered, RequestTypeFile, RequestDirectionReceive);
        public static readonly string MonitorDescriptionFileReceiveTime = string.Format(TimeIntervalMonitorDescription, MeasurementTypeMSec, RequestTypeFile, RequestDirectionReceive);
        public static readonly string MonitorDescriptionFileReceiveRate = string.Format(TimeIntervalMonitorDescription, MeasurementTypeByteTransferRate, RequestTypeFile, RequestDirectionReceive);

        public static readonly string MonitorDescriptionDirectorySendBytes = string.Format(TimeIntervalMonitorDescription, MeasurementTypeBytesTransfered, RequestTypeDirectory, RequestDirectionSend);
        public static readonly string MonitorDescriptionDirectorySendTime = string.Format(TimeIntervalMonitorDescription, MeasurementTypeMSec, RequestTypeDirectory, RequestDirectionSend);
        public static readonly string MonitorDescriptionDirectorySendRate = string.Format(TimeIntervalMonitorDescription, MeasurementTypeByteTransferRate, RequestTypeDirectory, RequestDirectionSend);
        public static readonly string MonitorDescriptionDirectorySendFiles = string.Format(TimeIntervalMonitorDescription, MeasurementTypeFilesTransfered, RequestTypeDirectory, RequestDirectionSend);
        public static readonly string MonitorDescriptionDirectorySendFilesSkipped = string.Format(TimeIntervalMonitorDescription, MeasurementTypeFilesSkipped, RequestTypeDirectory, RequestDirectionSend);
        public static readonly string MonitorDescriptionDirectoryReceiveBytes = string.Format(TimeIntervalMonitorDescription, MeasurementTypeBytesTransfered, RequestTypeDirectory, RequestDirectionReceive);
        public static readonly string MonitorDescriptionDirectoryReceiveTime = string.Format(TimeIntervalMonitorDescription, MeasurementTypeMSec, RequestTypeDirectory, RequestDirectionReceive);
        public static readonly string MonitorDescriptionDirectoryReceiveRate = string.Format(TimeIntervalMonitorDescription, MeasurementTypeByteTransferRate, RequestTypeDirectory, RequestDirectionReceive);
        public static readonly string MonitorDescriptionDirectoryReceiveFiles = string.Format(TimeIntervalMonitorDescription, MeasurementTypeFilesTransfered, RequestTypeDirectory, RequestDirectionReceive);
        public static readonly string MonitorDescriptionDirectoryReceiveFilesSkipped = string.Format(TimeIntervalMonitorDescription, MeasurementTypeFilesSkipped, RequestTypeDirectory, RequestDirectionReceive);

        /// <summary>
        /// This name labels the 1/2 success code attached to each metric.
        /// </summary>
        private const string IdName = "Status";

        /// <summary>
        /// This one lock guards the machine cache for all callers in the process.
        /// </summary>
        private static object _lockObject = new object();
        /// <summary>
        /// The cache lives as long as the process and only grows, with one entry per distinct
        /// trimmed machine name.
        /// </summary>
        private static Dictionary<string, MachineInfo> _hashMachines = new Dictionary<string, MachineInfo>();

        #endregion

        #region public methods

        /// <summary>
        /// Get a file system for a given machine name.
        /// </summary>
        /// <param name="machineName">
        /// This is the machine name.
        /// </param>
        /// <param name="connectionState">
        /// This is the desired connection state.
        /// </param>
        /// <returns>
        /// This returns an instance of a file system class.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Occurs when the <paramref name="machineName"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Occurs when the <paramref name="machineName"/>.Length is less than 1.
        /// </exception>
        /// <exception cref="System.Security.SecurityException">
        /// This exception is thrown when the file option is FileOptions.Encrypted and the caller does not have the required NTFS {read, write} access.
        /// </exception>
        /// <exception cref="FileSystemUtilityException">
        /// This exception is thrown when a general exception occurs.
        /// </exception>
        /// <exception cref="FileNotFoundException">
        /// This exception is thrown if the file cannot be found.
        /// </exception>
        /// <exception cref="IOException">
        /// This exception is thrown when an I/O error occurs.
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// Thrown when the state is not supported.
        /// </exception>
        public static BaseFileSystem GetFileSystem(string machineName, FileSystemConnectionState connectionState = FileSystemConnectionState.None)
        {
            // The machine entry is cached per trimmed name, so every file system for the same host
            // shares one connection state and one failure time.
            MachineInfo machine = GetMachineInfo(machineName);

            // None means "use whatever the machine currently reports". Any explicit state is
            // checked first, and a Wcf request may be turned into NetBios.
            if (connectionState == FileSystemConnectionState.None)
            {
                connectionState = machine.ConnectionState;
            }
            else
            {
                // A Wcf request for this host itself, or for "localhost", becomes NetBios, so
                // local access never goes through the service.
                connectionState = ValidateConnectionState(machineName, connectionState);
            }

            switch (connectionState)
            {
                case FileSystemConnectionState.Wcf:
                    return new WcfFileSystem(machine);

                case FileSystemConnectionState.NetBios:
                    return new NetBiosFileSystem(machine);

                default:
                    // Any state other than Wcf or NetBios means the host is treated as
                    // unreachable. The wait shown is the retry interval minus the time since the
                    // last Wcf failure. For example, with a 60 s interval and a failure 20 s ago,
                    // the message reports 40 seconds.
                    throw new FileSystemUtilityException(
                        string.Format(CultureInfo.InvariantCulture, "The connectivity to machine '{0}' is down.  The automatic retry will occur in '{1}'.",
                            machineName, TimeSpanUtility.GetString((TimeSpan.FromSeconds(WcfFileSystemService.MinWaitForWcfRetrySec)) - (DateTime.UtcNow - machine.LastConnectionFailureWcfUtc), TimeSpanUtility.Format.TotalWords)));
            }
        }

        /// <summary>
        /// Search the files and directories given a path and an optional search pattern.
        /// </summary>
        /// <param name="machineName">
        /// This is the machine name.
        /// </param>
        /// <param name="log">
        /// This is the logger (which may be null).
        /// </param>
        /// <param name="request">
        /// This is the search request.
        /// </param>
        /// <returns>
        /// This returns an array of files and directories.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Occurs when the <paramref name="machineName"/> is null or occurs when <paramref name="log"/> is null and the <see cref="FileSearchRequest.VerifyAccess"/> is true.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Occurs when the <paramref name="machineName"/>.Length is less than 1.
        /// </exception>
        /// <exception cref="System.Security.SecurityException">
        /// This exception is thrown when the file option is FileOptions.Encrypted and the caller does not have the required NTFS {read, write} access.
        /// </exception>
        /// <exception cref="FileSystemUtilityException">
        /// This exception is thrown when a general exception occurs.
        /// </exception>
        /// <exception cref="FileNotFoundException">
        /// This exception is thrown if the file cannot be found.
        /// </exception>
        /// <exception cref="IOException">
        /// This exception is thrown when an I/O error occurs.
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// Thrown when the state is not supported.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown when the <see cref="FileSearchResponse.ConnectionState"/> is out of range.
        /// </exception>
        public static FileSearchResponse GetFiles(string machineName, FileSearchRequest request, ILogger log)
        {
            // A throwaway file system is created and released here, so the connection is not
            // reused between calls.
            BaseFileSystem fileSystem = null;
            return GetFiles(machineName, request, log, ref fileSystem);
        }

        /// <summary>
        /// Search the files and directories given a path and an optional search pattern.
        /// </summary>
        /// <param name="machineName">
        /// This is the machine name.
        /// </param>
        /// <param name="log">
        /// This is the logger (which may be null).
        /// </param>
        /// <param name="request">
        /// This is the search request.
        /// </param>
        /// <param name="fileSystem">
        /// This is the file system (which may be null but will be created).
        /// </param>
        /// <returns>
        /// This returns an array of files and directories.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Occurs when the <paramref name="machineName"/> is null or occurs when <paramref name="log"/> is null and the <see cref="FileSearchResponse.VerifyAccess"/> is true.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Occurs when the <paramref name="machineName"/>.Length is less than 1.
        /// </exception>
        /// <exception cref="System.Security.SecurityException">
        /// This exception is thrown when the file option is FileOptions.Encrypted and the caller does not have the required NTFS {read, write} access.
        /// </exception>
        /// <exception cref="FileSystemUtilityException">
        /// This exception is thrown when a general exception occurs.
        /// </exception>
        /// <exception cref="FileNotFoundException">
        /// This exception is thrown if the file cannot be found.
        /// </exception>
        /// <exception cref="IOException">
        /// This exception is thrown when an I/O error occurs.
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// Thrown when the state is not supported.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown when the <see cref="FileSearchResponse.ConnectionState"/> is out of range.
        /// </exception>
        public static FileSearchResponse GetFiles(string machineName, FileSearchRequest request, ILogger log, ref BaseFileSystem fileSystem)
        {
            FileSearchResponse response = null;

            try
            {
                if (fileSystem == null)
                {
                    // A None state on the request defers to the cached machine state. A supplied
                    // file system is reused as is and keeps its own connection type.
                    fileSystem = GetFileSystem(machineName, request.ConnectionState);
                }

                fileSystem.Log = log;

                response = fileSystem.GetFiles(request);
            }
            catch (Exception exception)
            {
                // Failures are returned in the response, never thrown. The connection state is
                // None only when no file system could be created.
                response = new FileSearchResponse(exception, (fileSystem != null) ? fileSystem.Parameters.ConnectionState : FileSystemConnectionState.None);
            }
            finally
            {
                if (fileSystem != null)
                {
                    // A failed call closes the connection even with KeepAlive set, so a caller
                    // reusing the file system gets a closed one after any error.
                    if ((request.KeepAlive == false) || (response.IsOk == false))
                    {
                        fileSystem.CloseConnection();
                    }

                    // When a Wcf attempt fails and the machine also reports NetBios connectivity,
                    // the search runs once more over NetBios.
                    if ((response.IsOk == false) && (response.IsConnectionWcf))
                    {
                        if (fileSystem.Machine?.IsConnectionNetBios ?? false)
                        {
                            // Clearing the ref makes the retry build a fresh NetBios file system,
                            // and the caller receives that new instance. The request keeps the
                            // NetBios state after this call.
                            fileSystem = null;
                            request.ConnectionState = FileSystemConnectionState.NetBios;
                            response = GetFiles(machineName, request, log, ref fileSystem);
                        }
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Copy a file/directory from one machine to another.
        /// </summary>
        /// <param name="parameters">
        /// This <see cref="FileCopyParameters"/> provides the copy properties for files.
        /// </param>
        /// <param name="log">
        /// This is the logger.
        /// </param>
        /// <returns>
        /// This returns the status of the copy.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Occurs when the <paramref name="parameters"/> is null or occurs when <paramref name="log"/> is null and the <see cref="FileCopyParameters.VerifyAccess"/> is true.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Occurs when the <paramref name="parameters"/> have a problem.
        /// </exception>
        /// <exception cref="System.Security.SecurityException">
        /// This exception is thrown when the file option is FileOptions.Encrypted and the caller does not have the required NTFS {read, write} access.
        /// </exception>
        /// <exception cref="FileSystemUtilityException">
        /// This exception is thrown when a general exception occurs.
        /// </exception>
        /// <exception cref="FileNotFoundException">
        /// This exception is thrown if the file cannot be found.
        /// </exception>
        /// <exception cref="IOException">
        /// This exception is thrown when an I/O error occurs.
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// Thrown when the state is not supported.
        /// </exception>
        public static FileResponse Copy(FileCopyParameters parameters, ILogger log)
        {
            // This overload gives the caller no file system to reuse, so a KeepAlive connection is
            // lost when it returns.
            BaseFileSystem fileSystem = null;
            return Copy(parameters, log, ref fileSystem);
        }

        /// <summary>
        /// Copy a file/directory from one machine to another.
        /// </summary>
        /// <param name="parameters">
        /// This <see cref="FileCopyParameters"/> provides the copy properties for files.
        /// </param>
        /// <param name="log">
        /// This is the logger.
        /// </param>
        /// <param name="fileSystem">
        /// This is the file system (which may be null but will be created).
        /// </param>
        /// <returns>
        /// This returns the status of the copy.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Occurs when the <paramref name="parameters"/> is null or occurs when <paramref name="log"/> is null and the <see cref="FileCopyParameters.VerifyAccess"/> is true.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Occurs when the <paramref name="parameters"/> have a problem.
        /// </exception>
        /// <exception cref="System.Security.SecurityException">
        /// This exception is thrown when the file option is FileOptions.Encrypted and the caller does not have the required NTFS {read, write} access.
        /// </exception>
        /// <exception cref="FileSystemUtilityException">
        /// This exception is thrown when a general exception occurs.
        /// </exception>
        /// <exception cref="FileNotFoundException">
        /// This exception is thrown if the file cannot be found.
        /// </exception>
        /// <exception cref="IOException">
        /// This exception is thrown when an I/O error occurs.
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// Thrown when the state is not supported.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown when the <see cref="TimeIntervalMetricJob.AddMetric"/> action fails because the <paramref name="successes"/> is negative or a time stamp exceeds <see cref="DateTime.MaxValue"/>.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown when the <see cref="FileResponse.ConnectionState"/> is out of range.
        /// </exception>
        public static FileResponse Copy(FileCopyParameters parameters, ILogger log, ref BaseFileSystem fileSystem)
        {
            // For a send, the size is taken from the local source before the copy. For a receive,
            // it is taken from the local target afterwards.
            Int64 sizeBytes = 0;
            FileInfo file = null;
            FileResponse response = null;
            // Metrics are written only when this instance is not null. The copy itself does not
            // depend on it.
            TimeIntervalMetricJob metricJob = TimeIntervalMetricJob.Instance;
            // The start time is taken once, so every metric of this call is stamped with the
            // request start, not the finish.
            DateTime metricUtc = DateTime.UtcNow;
            StopWatch stopWatch = new StopWatch(true);

            try
            {
                if (fileSystem == null)
                {
                    fileSystem = GetFileSystem(parameters);
                }
                else
                {
                    // A reused file system takes the new parameters but keeps the connection type
                    // it was created with.
                    fileSystem.Parameters = parameters;
                }

                fileSystem.Log = log;

                if (parameters.SendToRemote)
                {
                    file = new FileInfo(parameters.FilePathLocal);
                    // A missing local source counts as 0 bytes, so the byte metric is 0 and the
                    // rate is 0.
                    sizeBytes = (file.Exists) ? file.Length : 0;
                }

                response = fileSystem.Copy();
            }
            catch (Exception exception)
            {
                response = new FileResponse(exception, (fileSystem != null) ? fileSystem.Parameters.ConnectionState : FileSystemConnectionState.None);
            }
            finally
            {
                if (metricJob != null)
                {
                    // The received size is read only after a successful copy. A failed receive
                    // records 0 bytes.
                    if ((parameters.SendToRemote == false) &&
                        (response.IsOk))
                    {
                        file = new FileInfo(parameters.FilePathLocal);
                        sizeBytes = (file.Exists) ? file.Length : 0;
                    }

                    bool success = response.IsOk;
                    // 1 and 2 are the ID values the monitor description documents for success and
                    // failure.
                    int successCode = (success) ? 1 : 2;
                    double elapseTimeSec = stopWatch.Stop(false);
                    // Seconds are converted to whole milliseconds. For example, 1.2346 s becomes
                    // 1235 ms.
                    int elapseTimeMSec = (int)Math.Round((elapseTimeSec * 1000), 0);
                    // The rate is in bytes per second. For example, 1,048,576 bytes in 0.5 s gives
                    // 2,097,152. A zero elapsed time gives 0, and the rate metric is then skipped.
                    Int64 rateByteSec = (0 < elapseTimeSec) ? (Int64)Math.Round((sizeBytes / elapseTimeSec), 0) : 0;
                    // Every state except NetBios, None included, is filed under the Wcf key
                    // suffix.
                    string keySuffix = (response.ConnectionState != FileSystemConnectionState.NetBios) ? TimeIntervalKeySuffixWcf : TimeIntervalKeySuffixNetBios;

                    // Streamed copies get their own key suffix, for example "-wcf-stream", so
                    // their metrics stay separate from chunked copies.
                    if (parameters.UseStream)
                    {
                        keySuffix += TimeIntervalKeySuffixStreaming;
                    }

                    if (parameters.SendToRemote)
                    {
                        metricJob.AddMetric(TimeIntervalKeyFileCopySendBytes + keySuffix, metricUtc, successCode, success, sizeBytes, false, null, IdName, MonitorDescriptionFileSendBytes);
                        metricJob.AddMetric(TimeIntervalKeyFileCopySendMSec + keySuffix, metricUtc, successCode, success, elapseTimeMSec, false, null, IdName, MonitorDescriptionFileSendTime);

                        // The rate is recorded only when time was measured, so a zero-length
                        // interval never reports a rate.
                        if (0 < elapseTimeSec)
                        {
                            metricJob.AddMetric(TimeIntervalKeyFileCopySendRate + keySuffix, metricUtc, successCode, success, rateByteSec, false, null, IdName, MonitorDescriptionFileSendRate);
                        }
                    }
                    else
                    {
                        metricJob.AddMetric(TimeIntervalKeyFileCopyRecvBytes + keySuffix, metricUtc, successCode, success, sizeBytes, false, null, IdName, MonitorDescriptionFileReceiveBytes);
                        metricJob.AddMetric(TimeIntervalKeyFileCopyRecvMSec + keySuffix, metricUtc, successCode, success, elapseTimeMSec, false, null, IdName, MonitorDescriptionFileReceiveTime);

                        if (0 < elapseTimeSec)
                        {
                            metricJob.AddMetric(TimeIntervalKeyFileCopyRecvRate + keySuffix, metricUtc, successCode, success, rateByteSec, false, null, IdName, MonitorDescriptionFileReceiveRate);
                        }
                    }
                }

                // Metrics are written before any fallback, so a Wcf failure followed by a NetBios
                // retry records both attempts. The retry records its own set.
                if (fileSystem != null)
                {
                    if ((parameters.KeepAlive == false) || (response.IsOk == false))
                    {
                        fileSystem.CloseConnection();
                    }

                    if ((response.IsOk == false) && (response.IsConnectionWcf))
                    {
                        // This is the same one-time fallback as for searches: a failed Wcf copy is
                        // repeated over NetBios when the machine supports it. The parameters keep
                        // the NetBios state afterwards.
                        if (fileSystem.Machine?.IsConnectionNetBios ?? false)
                        {
                            fileSystem = null;
                            parameters.ConnectionState = FileSystemConnectionState.NetBios;
                            response = Copy(parameters, log, ref fileSystem);
                        }
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Copy a file/directory from one machine to another.
        /// </summary>
        /// <param name="parameters">
        /// This <see cref="DirectoryCopyParameters"/> provides the copy properties for directories.
        /// </param>
        /// <param name="log">
        /// This is the logger.
        /// </param>
        /// <returns>
        /// This returns the status of the copy.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Occurs when the <paramref name="parameters"/> is null or occurs when <paramref name="log"/> is null and the <see cref="DirectoryCopyParameters.VerifyAccess"/> is true.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Occurs when the <paramref name="parameters"/> have a problem.
        /// </exception>
        /// <exception cref="System.Security.SecurityException">
        /// This exception is thrown when the file option is FileOptions.Encrypted and the caller does not have the required NTFS {read, write} access.
        /// </exception>
        /// <exception cref="FileSystemUtilityException">
        /// This exception is thrown when a general exception occurs.
        /// </exception>
        /// <exception cref="FileNotFoundException">
        /// This exception is thrown if the file cannot be found.
        /// </exception>
        /// <exception cref="IOException">
        /// This exception is thrown when an I/O error occurs.
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// Thrown when the state is not supported.
        /// </exception>
        public static DirectoryCopyResponse CopyDirectory(DirectoryCopyParameters parameters, ILogger log)
        {
            // This overload does not hand the file system back, so the connection cannot be
            // reused.
            BaseFileSystem fileSystem = null;
            return CopyDirectory(parameters, log, ref fileSystem);
        }

        /// <summary>
        /// Copy a file/directory from one machine to another.
        /// </summary>
        /// <param name="parameters">
        /// This <see cref="DirectoryCopyParameters"/> provides the copy properties for directories.
        /// </param>
        /// <param name="log">
        /// This is the logger.
        /// </param>
        /// <param name="fileSystem">
        /// This is the file system (which may be null but will be created).
        /// </param>
        /// <returns>
        /// This returns the status of the copy.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Occurs when the <paramref name="parameters"/> is null or occurs when <paramref name="log"/> is null and the <see cref="DirectoryCopyParameters.VerifyAccess"/> is true.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Occurs when the <paramref name="parameters"/> have a problem.
        /// </exception>
        /// <exception cref="System.Security.SecurityException">
        /// This exception is thrown when the file option is FileOptions.Encrypted and the caller does not have the required NTFS {read, write} access.
        /// </exception>
        /// <exception cref="FileSystemUtilityException">
        /// This exception is thrown when a general exception occurs.
        /// </exception>
        /// <exception cref="FileNotFoundException">
        /// This exception is thrown if the file cannot be found.
        /// </exception>
        /// <exception cref="IOException">
        /// This exception is thrown when an I/O error occurs.
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// Thrown when the state is not supported.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown when the filter is null or is an invalid wild card or regular expression or the <see cref="TimeIntervalMetricJob.AddMetric"/> action fails
        /// because the <paramref name="successes"/> is negative or a time stamp exceeds <see cref="DateTime.MaxValue"/>.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Thrown when the <see cref="DirectoryCopyResponse.ConnectionState"/> is out of range.
        /// </exception>
        public static DirectoryCopyResponse CopyDirectory(DirectoryCopyParameters parameters, ILogger log, ref BaseFileSystem fileSystem)
        {
            // A directory copy fails on two separate conditions: IsOk false, or
            // HasTooManyFailures. Either one closes the connection and triggers the fallback.
            DirectoryCopyResponse response = null;
            TimeIntervalMetricJob metricJob = TimeIntervalMetricJob.Instance;
            DateTime metricUtc = DateTime.UtcNow;
            StopWatch stopWatch = new StopWatch(true);

            try
            {
                if (fileSystem == null)
                {
                    fileSystem = GetFileSystem(parameters);
                }
                else
                {
                    // A reused file system takes the directory parameters but keeps the connection
                    // type it was created with.
                    fileSystem.ParametersDirectory = parameters;
                }

                fileSystem.Log = log;

                response = fileSystem.CopyDirectory();
            }
            catch (Exception exception)
            {
                // Null-conditional access is needed here because the directory parameters may not
                // have been set when the failure happened.
                response = new DirectoryCopyResponse(exception, (fileSystem?.ParametersDirectory?.ConnectionState) ?? FileSystemConnectionState.None);
            }
            finally
            {
                // Success for metrics means only "not too many failures". A partial copy with some
                // failed files can still count as a success.
                bool success = !response.HasTooManyFailures;

                if (metricJob != null)
                {
                    int successCode = (success) ? 1 : 2;
                    double elapseTimeSec = stopWatch.Stop(false);
                    int elapseTimeMSec = (int)Math.Round((elapseTimeSec * 1000), 0);
                    // The rate uses the total bytes the response reports. For example, 10,000,000
                    // bytes in 4 s gives 2,500,000 bytes per second.
                    Int64 rateByteSec = (0 < elapseTimeSec) ? (Int64)Math.Round((response.CountTotalFileBytes / elapseTimeSec), 0) : 0;
                    // As with files, every state except NetBios is filed under the Wcf suffix.
                    string keySuffix = (response.ConnectionState != FileSystemConnectionState.NetBios) ? TimeIntervalKeySuffixWcf : TimeIntervalKeySuffixNetBios;

                    if (parameters.UseStream)
                    {
                        keySuffix += TimeIntervalKeySuffixStreaming;
                    }

                    if (parameters.SendToRemote)
                    {
                        // Bytes, files copied, files skipped and time are always recorded. The
                        // rate is recorded only when time was measured.
                        metricJob.AddMetric(TimeIntervalKeyDirCopySendBytes + keySuffix, metricUtc, successCode, success, response.CountTotalFileBytes, false, null, IdName, MonitorDescriptionDirectorySendBytes);
                        metricJob.AddMetric(TimeIntervalKeyDirCopySendFiles + keySuffix, metricUtc, successCode, success, response.CountTotalFiles, false, null, IdName, MonitorDescriptionDirectorySendFiles);
                        metricJob.AddMetric(TimeIntervalKeyDirCopySendFilesSkipped + keySuffix, metricUtc, successCode, success, response.CountTotalFilesSkipped, false, null, IdName, MonitorDescriptionDirectorySendFilesSkipped);
                        metricJob.AddMetric(TimeIntervalKeyDirCopySendMSec + keySuffix, metricUtc, successCode, success, elapseTimeMSec, false, null, IdName, MonitorDescriptionDirectorySendTime);

                        if (0 < elapseTimeSec)
                        {
                            metricJob.AddMetric(TimeIntervalKeyDirCopySendRate + keySuffix, metricUtc, successCode, success, rateByteSec, false, null, IdName, MonitorDescriptionDirectorySendRate);
                        }
                    }
                    else
                    {
                        metricJob.AddMetric(TimeIntervalKeyDirCopyRecvBytes + keySuffix, metricUtc, successCode, success, response.CountTotalFileBytes, false, null, IdName, MonitorDescriptionDirectoryReceiveBytes);
                        metricJob.AddMetric(TimeIntervalKeyDirCopyRecvFiles + keySuffix, metricUtc, successCode, success, response.CountTotalFiles, false, null, IdName, MonitorDescriptionDirectoryReceiveFiles);
                        metricJob.AddMetric(TimeIntervalKeyDirCopyRecvFilesSkipped + keySuffix, metricUtc, successCode, success, response.CountTotalFilesSkipped, false, null, IdName, MonitorDescriptionDirectoryReceiveFilesSkipped);
                        metricJob.AddMetric(TimeIntervalKeyDirCopyRecvMSec + keySuffix, metricUtc, successCode, success, elapseTimeMSec, false, null, IdName, MonitorDescriptionDirectoryReceiveTime);

                        if (0 < elapseTimeSec)
                        {
                            metricJob.AddMetric(TimeIntervalKeyDirCopyRecvRate + keySuffix, metricUtc, successCode, success, rateByteSec, false, null, IdName, MonitorDescriptionDirectoryReceiveRate);
                        }
                    }
                }

                if (fileSystem != null)
                {
                    // A directory copy that had too many failures also closes the connection, even
                    // with KeepAlive set.
                    if ((parameters.KeepAlive == false) || (response.IsOk == false) || (success == false))
                    {
                        fileSystem.CloseConnection();
                    }

                    // Unlike single-file calls, too many per-file failures also trigger the
                    // NetBios retry, even when IsOk is true.
                    if ((response.IsOk == false) || (success == false))
                    {
                        if (response.IsConnectionWcf)
                        {
                            if (fileSystem.Machine?.IsConnectionNetBios ?? false)
                            {
                                // The retry gets a new file system through the ref, and the
                                // parameters keep the NetBios state.
                                fileSystem = null;
                                parameters.ConnectionState = FileSystemConnectionState.NetBios;
                                response = CopyDirectory(parameters, log, ref fileSystem);
                            }
                        }
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Execute a command.
        /// </summary>
        /// <param name="request">
        /// This is the exec command request.
        /// </param>
        /// <param name="log">
        /// This is the logger.
        /// </param>
        /// <returns>
        /// This returns the status of the copy.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Occurs when the <paramref name="request"/> object is null or occurs when <paramref name="log"/> is null and the <see cref="DirectoryCopyParameters.VerifyAccess"/> is true.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// Occurs when the <see cref="ExecCommandRequest.MachineName"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Occurs when the <see cref="ExecCommandRequest.MachineName"/> is zero length or an argument issue with the command line for all protocols.
        /// </exception>
        /// <exception cref="System.Security.SecurityException">
        /// Occurs when the caller does not have code access permission for all protocols.
        /// </exception>
        /// <exception cref="PathTooLongException">
        /// Occurs when the specified path, file name, or both exceed the system-defined maximum length for all protocols.
        /// </exception>
        /// <exception cref="UnauthorizedAccessException">
        /// Occurs when the file or directory is not readable due to OS restrictions for NetBIOS protocol.
        /// </exception>
        /// <exception cref="Wcf.Fault.FileSystem.FileSystemException">
        /// Occurs when there is a problem with the file copy request to the WCF service for WCF protocol.
        /// </exception>
        /// <exception cref="Wcf.Fault.FileSystem.ArgumentException">
        /// Occurs when there is an argument issue with the file copy request to the WCF service for WCF protocol.
        /// </exception>
        /// <exception cref="Wcf.Fault.FileSystem.ArgumentOutOfRangeException">
        /// Occurs when there is an out-of-range issue with the file copy request to the WCF service for WCF protocol.
        /// </exception>
        /// <exception cref="Wcf.Fault.FileSystem.ArgumentNullException">
        /// Occurs when there is a null argument issue with the file copy request to the WCF service for WCF protocol.
        /// </exception>
        public static ExecCommandResponse ExecCommand(ExecCommandRequest request, ILogger log)
        {
            ExecCommandResponse response = null;
            BaseFileSystem fileSystem = null;

            try
            {
                // Commands always request Wcf, so this call has no NetBios fallback, and no
                // metrics are recorded.
                fileSystem = GetFileSystem(request.MachineName, FileSystemConnectionState.Wcf);
                fileSystem.Log = log;
                response = fileSystem.ExecCommand(request);
            }
            catch (Exception exception)
            {
                // Errors come back inside the response rather than being thrown.
                response = new ExecCommandResponse(exception, (fileSystem != null) ? fileSystem.Parameters.ConnectionState : FileSystemConnectionState.None);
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

        /// <summary>
        /// Read file bytes from a remote file.
        /// </summary>
        /// <param name="parameters">
        /// These are the file copy parameters.
        /// </param>
        /// <param name="log">
        /// This is the logger.
        /// </param>
        /// <returns>
        /// This returns the file bytes.
        /// </returns>
        /// <remarks>
        /// The file's <see cref="FileSystemInfo.LastWriteTimeUtc"/> property is used for the request <see cref="FileChunkRequest.ModificationUtc"/>.
        /// </remarks>
        public static ReadFileChunkResponse ReadFromRemote(FileCopyParameters parameters, ILogger log)
        {
            // This overload creates its own file system and discards it, so there is no way to
            // reuse the connection.
            BaseFileSystem fileSystem = null;
            return ReadFromRemote(parameters, log, ref fileSystem);
        }

        /// <summary>
        /// Read file bytes from a remote file.
        /// </summary>
        /// <param name="parameters">
        /// These are the file copy parameters.
        /// </param>
        /// <param name="log">
        /// This is the logger.
        /// </param>
        /// <param name="fileSystem">
        /// This is the file system (which may be null but will be created).
        /// </param>
        /// <returns>
        /// This returns the file bytes.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Occurs when the <paramref name="parameters"/> is null or occurs when <paramref name="log"/> is null and the <see cref="FileCopyParameters.VerifyAccess"/> is true.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Occurs when the <paramref name="parameters"/> have a problem.
        /// </exception>
        /// <exception cref="System.Security.SecurityException">
        /// This exception is thrown when the file option is FileOptions.Encrypted and the caller does not have the required NTFS {read, write} access.
        /// </exception>
        /// <exception cref="FileSystemUtilityException">
        /// This exception is thrown when a general exception occurs.
        /// </exception>
        /// <exception cref="FileNotFoundException">
        /// This exception is thrown if the file cannot be found.
        /// </exception>
        /// <exception cref="IOException">
        /// This exception is thrown when an I/O error occurs.
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// Thrown when the state is not supported.
        /// </exception>
        public static ReadFileChunkResponse ReadFromRemote(FileCopyParameters parameters, ILogger log, ref BaseFileSystem fileSystem)
        {
            ReadFileChunkResponse response = null;

            try
            {
                if (fileSystem == null)
                {
                    // The created file system takes the machine's current connection state, which
                    // may differ from the state in the parameters.
                    fileSystem = GetFileSystem(parameters);
                }
                else
                {
                    fileSystem.Parameters = parameters;
                }

                fileSystem.Log = log;

                response = fileSystem.ReadFromRemote();
            }
            catch (Exception exception)
            {
                response = new ReadFileChunkResponse(exception, (fileSystem != null) ? fileSystem.Parameters.ConnectionState : FileSystemConnectionState.None);
            }
            finally
            {
                if (fileSystem != null)
                {
                    if ((parameters.KeepAlive == false) || (response.IsOk == false))
                    {
                        fileSystem.CloseConnection();
                    }

                    // A failed Wcf read is repeated once over NetBios when the machine supports
                    // it, and the caller then holds the NetBios file system.
                    if ((response.IsOk == false) && (response.IsConnectionWcf))
                    {
                        if (fileSystem.Machine?.IsConnectionNetBios ?? false)
                        {
                            fileSystem = null;
                            parameters.ConnectionState = FileSystemConnectionState.NetBios;
                            response = ReadFromRemote(parameters, log, ref fileSystem);
                        }
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Download file bytes from a remote file (only when the file has changed).
        /// </summary>
        /// <param name="parameters">
        /// These are the file copy parameters.
        /// </param>
        /// <param name="log">
        /// This is the logger.
        /// </param>
        /// <param name="fileSystem">
        /// This is the file system (which may be null but will be created).
        /// </param>
        /// <returns>
        /// This returns the file bytes.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Occurs when the <paramref name="parameters"/> is null or occurs when <paramref name="log"/> is null and the <see cref="FileCopyParameters.VerifyAccess"/> is true.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Occurs when the <paramref name="parameters"/> have a problem.
        /// </exception>
        /// <exception cref="System.Security.SecurityException">
        /// This exception is thrown when the file option is FileOptions.Encrypted and the caller does not have the required NTFS {read, write} access.
        /// </exception>
        /// <exception cref="FileSystemUtilityException">
        /// This exception is thrown when a general exception occurs.
        /// </exception>
        /// <exception cref="FileNotFoundException">
        /// This exception is thrown if the file cannot be found.
        /// </exception>
        /// <exception cref="IOException">
        /// This exception is thrown when an I/O error occurs.
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// Thrown when the state is not supported.
        /// </exception>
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

                // The file system decides whether the file has changed. This method only adds
                // connection handling and the NetBios fallback.
                response = fileSystem.DownloadFromRemote();
            }
            catch (Exception exception)
            {
                response = new DownloadFileResponse(exception, (fileSystem != null) ? fileSystem.Parameters.ConnectionState : FileSystemConnectionState.None);
            }
            finally
            {
                if (fileSystem != null)
                {
                    if ((parameters.KeepAlive == false) || (response.IsOk == false))
                    {
                        fileSystem.CloseConnection();
                    }

                    // This uses the same one-time NetBios fallback as reads and copies, and it
                    // also replaces the caller's file system reference.
                    if ((response.IsOk == false) && (response.IsConnectionWcf))
                    {
                        if (fileSystem.Machine?.IsConnectionNetBios ?? false)
                        {
                            fileSystem = null;
                            parameters.ConnectionState = FileSystemConnectionState.NetBios;
                            response = DownloadFromRemote(parameters, log, ref fileSystem);
                        }
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Get the machine info instance for a given machine name.
        /// </summary>
        /// <param name="machineName">
        /// This is a machine name.
        /// </param>
        /// <returns>
        /// This returns the machine info instance.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Occurs when the <paramref name="machineName"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Occurs when the <paramref name="machineName"/> has a length less than 1.
        /// </exception>
        public static MachineInfo GetMachineInfo(string machineName)
        {
            MachineInfo machine = null;

            if (machineName == null)
            {
                throw new ArgumentNullException("machineName");
            }
            // A name made only of white space is rejected the same way as an empty one.
            if (machineName.Trim().Length == 0)
            {
                throw new ArgumentException("The 'machineName' must have a trimmed length.");
            }

            // The trimmed name is the cache key, so " host" and "host" share one entry. Case
            // differences still make separate entries.
            machineName = machineName.Trim();
            // The lock covers both the lookup-or-add and the connection state check, so two
            // callers never create two entries for one name. Entries are never removed.
            lock (_lockObject)
            {
                if (!_hashMachines.TryGetValue(machineName, out machine))
                {
                    machine = new MachineInfo(machineName);
                    _hashMachines.Add(machineName, machine);
                }

                // The connection state is re-evaluated on every lookup. This is what lets a host
                // whose Wcf connection failed return to Wcf later.
                machine.CheckConnectionState();
            }

            return machine;
        }

        /// <summary>
        /// Search the drives.
        /// </summary>
        /// <param name="request">
        /// These are the search drive request properties.
        /// </param>
        /// <returns>
        /// This returns the search drive response.
        /// </returns>
        /// <exception cref="FileSystemUtilityException">
        /// This exception is thrown when a general exception occurs.
        /// </exception>
        public static DriveSearchResponse SearchDrives(DriveSearchRequest request)
        {
            DriveSearchResponse response = new DriveSearchResponse();
            response.Request = request;

            try
            {
                // Local drives are listed on the machine running this code. The request only
                // narrows the result.
                DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
                char driveLetter = request.DriveLetter;
                // An invalid drive letter means every ready drive is returned.
                bool searchAllDrives = !request.IsValidDriveLetter;
                List<FlyweightDriveInfo> infos = new List<FlyweightDriveInfo>();

                foreach (DriveInfo driveInfo in drives)
                {
                    // Drives that are not ready, such as an empty removable drive, are skipped
                    // before any property is read.
                    if (driveInfo.IsReady)
                    {
                        if (searchAllDrives == false)
                        {
                            // The drive name's first character is uppercased, but the requested
                            // letter is compared as given.
                            if (driveInfo.Name.ToUpperInvariant()[0].Equals(driveLetter) == false)
                            {
                                continue;
                            }
                        }

                        infos.Add(new FlyweightDriveInfo(driveInfo));
                    }
                }

                response.Drives = infos.ToArray();
            }
            catch (Exception exception)
            {
                // Failures are reported in the response along with the request's connection state,
                // and the drive list stays unset.
                response.SetException(exception);
                response.ConnectionState = request.ConnectionState;
            }

            return response;
        }

        /// <summary>
        /// Search files in a directory.
        /// </summary>
        /// <param name="path">
        /// This is the file system path.
        /// </param>
        /// <param name="request">
        /// These are the search properties.
        /// </param>
        /// <returns>
        /// This returns the search results.
        /// </returns>
        public static FileSearchResponse SearchDirectory(string path, FileSearchRequest request)
        {
            FileSearchResponse response = new FileSearchResponse();
            response.Request = request;

            // These maps are shared by all patterns, so a path matched by several patterns is
            // listed once. The limits count the total across patterns.
            Dictionary<string, bool> hashFiles = new Dictionary<string, bool>();
            Dictionary<string, bool> hashDirectories = new Dictionary<string, bool>();
            DirectoryInfo dirInfo = null;
            List<FlyweightFileInfo> listFiles = new List<FlyweightFileInfo>();
            string[] patterns = request.SearchPatterns;
            int numPatterns = (patterns != null) ? patterns.Length : 0;
            int indexPattern = 0;

            try
            {
                dirInfo = new DirectoryInfo(path);
                // A path that does not exist is not an error. The response is returned without a
                // file list.
                if (dirInfo.Exists)
                {
                    if (0 < numPatterns)
                    {
                        // Remaining patterns are skipped once a limit has been reached, because
                        // more results could not be added anyway.
                        for (indexPattern = 0; (indexPattern < numPatterns) && (response.HasMoreFiles == false); indexPattern++)
                        {
                            SearchDirectory(dirInfo, patterns[indexPattern], hashFiles, hashDirectories, listFiles, request, response);
                        }
                    }
                    else
                    {
                        SearchDirectory(dirInfo, SearchPatternAny, hashFiles, hashDirectories, listFiles, request, response);
                    }

                    // Directories and files are mixed in one list, so the final order comes from
                    // the FlyweightFileInfo comparison, not from the order they were found.
                    listFiles.Sort();
                    response.Files = listFiles.ToArray();
                }
            }
            catch (Exception exception)
            {
                response.SetException(exception);
                response.ConnectionState = request.ConnectionState;
            }

            return response;
        }

        /// <summary>
        /// Search a directory's files.
        /// </summary>
        /// <param name="dirInfo">
        /// This is the directory info.
        /// </param>
        /// <param name="searchPattern">
        /// These are the search wild card properties.
        /// </param>
        /// <param name="hashFiles">
        /// This is the hash file keys.
        /// </param>
        /// <param name="hashDirectories">
        /// This is the hash directory keys.
        /// </param>
        /// <param name="listFiles">
        /// This is an output list of files.
        /// </param>
        /// <param name="request">
        /// This is the search file request.
        /// </param>
        /// <param name="response">
        /// This is the search file response.
        /// </param>
        public static void SearchDirectory(DirectoryInfo dirInfo, string searchPattern, IDictionary<string, bool> hashFiles, IDictionary<string, bool> hashDirectories,
            List<FlyweightFileInfo> listFiles, FileSearchRequest request, FileSearchResponse response)
        {
            bool recurse = request.UseRecursion;
            // When recursing, subdirectories are listed with "*" whatever the pattern. Files are
            // still matched against the pattern.
            string filterPattern = (recurse) ? FileSystemUtility.SearchPatternAny : searchPattern;
            int maxDirs = request.MaxDirectories;
            int maxFiles = request.MaxFiles;
            // A directory or file limit of zero or less skips that listing entirely, so only the
            // other kind is returned.
            DirectoryInfo[] dirInfos = (0 < maxDirs) ? dirInfo.GetDirectories(filterPattern, request.SearchOptionValue) : null;
            DirectoryInfo subDirInfo = null;
            FileInfo[] fileInfos = (0 < maxFiles) ? dirInfo.GetFiles(searchPattern, request.SearchOptionValue) : null;
            FileInfo fileInfo = null;
            int numDirs = (dirInfos != null) ? dirInfos.Length : 0;
            int numFiles = (fileInfos != null) ? fileInfos.Length : 0;
            int indexer = 0;
            DateTime sinceDateUtc = request.SearchSinceLastWriteTimeUtc;
            DateTime untilDateUtc = request.SearchUntilLastWriteTimeUtc;
            // DateTime.MinValue means "no bound" for either date.
            bool hasSinceDate = (sinceDateUtc.Equals(DateTime.MinValue) == false);
            // Date filters apply to directories only when not recursing. Files are filtered by
            // date in both cases.
            bool useSearchSinceLastWriteTimeUtc = (recurse == false) && (hasSinceDate);
            bool hasUntilDate = (untilDateUtc.Equals(DateTime.MinValue) == false);
            bool useSearchUntilLastWriteTimeUtc = (recurse == false) && (hasUntilDate);
            bool hasFilter = false;
            DateTime modificationUtc;

            // Both bounds go to VerifyDateRange by reference, so they may be adjusted before any
            // comparison.
            if ((hasSinceDate) && (hasUntilDate))
            {
                DateTimeUtility.VerifyDateRange(ref sinceDateUtc, ref untilDateUtc);
            }

            if (0 < numDirs)
            {
                listFiles.Capacity += numDirs;
                while (indexer < numDirs)
                {
                    subDirInfo = dirInfos[indexer++];
                    modificationUtc = subDirInfo.LastWriteTimeUtc;
                    // The since bound is exclusive and the until bound is inclusive. For example,
                    // since 10:00 and until 11:00 keeps 10:00:01 through 11:00:00.
                    hasFilter = ((useSearchUntilLastWriteTimeUtc == false) || (modificationUtc <= untilDateUtc));
                    if (((useSearchSinceLastWriteTimeUtc == false) || (modificationUtc > sinceDateUtc)) && (hasFilter) && (hashDirectories.ContainsKey(subDirInfo.FullName) == false))
                    {
                        // The limit counts every directory added so far across patterns, not just
                        // this call. Reaching it sets HasMoreFiles and stops, even when later
                        // entries would have been filtered out anyway.
                        if (maxDirs > hashDirectories.Count)
                        {
                            hashDirectories.Add(subDirInfo.FullName, true);
                            listFiles.Add(new FlyweightFileInfo(subDirInfo));
                        }
                        else
                        {
                            response.HasMoreFiles = true;
                            break;
                        }
                    }
                }
            }

            if (0 < numFiles)
            {
                // Capacity grows by the full count before filtering, so the list may reserve more
                // room than it fills.
                listFiles.Capacity += numFiles;
                indexer = 0;
                while (indexer < numFiles)
                {
                    fileInfo = fileInfos[indexer++];

                    // Only the last file is refreshed, and only when a since date is set, so the
                    // newest entry can reflect a write that happened during the listing. A refresh
                    // failure leaves the cached values in place.
                    if ((indexer == numFiles) && (hasSinceDate))
                    {
                        // last time checked which ensures the latest file information is provided.
                        try
                        {
                            fileInfo.Refresh();
                        }
                        catch { }
                    }

                    modificationUtc = fileInfo.LastWriteTimeUtc;
                    hasFilter = ((hasUntilDate == false) || (modificationUtc <= untilDateUtc));
                    if (((hasSinceDate == false) || (modificationUtc > sinceDateUtc)) && (hasFilter) && (hashFiles.ContainsKey(fileInfo.FullName) == false))
                    {
                        // For example, with MaxFiles 100 and 100 paths already kept from earlier
                        // patterns, the next match sets HasMoreFiles and ends the scan.
                        if (maxFiles > hashFiles.Count)
                        {
                            hashFiles.Add(fileInfo.FullName, true);
                            listFiles.Add(new FlyweightFileInfo(fileInfo));
                        }
                        else
                        {
                            response.HasMoreFiles = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get a list of path entries that have anchor as the hyperlink to look at a given level of files or directories.
        /// </summary>
        /// <param name="path">
        /// This is the path.
        /// </param>
        /// <returns>
        /// This returns the path with each item (separated by a directory separator character) as an anchor.
        /// </returns>
        public static string GetPathWithHtmlAnchors(string path)
        {
            // Each folder level up to the last becomes a link to the file query page for that
            // prefix, and the last segment stays plain text. For example, with '\' as the
            // separator, "C:\data\logs" gives links "C:" and "data", then the text "logs".
            StringBuilder builder = new StringBuilder();
            char pathDelimiter = Path.DirectorySeparatorChar;
            string text, structuredPath;
            int indexOf;
            int indexer = 0;
            int maxLength = path.Length;

            do
            {
                indexOf = path.IndexOf(pathDelimiter, indexer);
                if (0 < builder.Length)
                {
                    builder.Append(pathDelimiter);
                }

                // A separator at position 0 fails this test, so a path that starts with a
                // separator is written out whole, without links.
                if (0 < indexOf)
                {
                    structuredPath = path.Substring(0, indexOf);
                    text = structuredPath.Substring(indexer);
                    // The link asks for the folder with no pattern, no date bound and zero limits.
                    builder.Append(HtmlUtility.Anchor(WcfFileSystemService.GetQueryFilesUrl(structuredPath, string.Empty, DateTime.MinValue, 0, 0), text));
                    indexer = indexOf + 1;
                }
                else
                {
                    // Only the remainder after the last separator is appended. With a trailing
                    // separator the loop ends first, so that separator is not written out.
                    builder.Append(path, indexer, path.Length - indexer);
                    break;
                }

            } while (indexer < maxLength);

            // The whole path is wrapped as non-breaking so the linked segments stay on one line.
            return HtmlUtility.Nobr(builder.ToString());
        }

        #endregion

        #region private methods

        /// <summary>
        /// Validate the connection state and possibly revert to NetBios if Wcf was requested.
        /// </summary>
        /// <param name="machineName">
        /// This is the machine name.
        /// </param>
        /// <param name="connectionState">
        /// This is the requested connection state.
        /// </param>
        /// <returns>
        /// This is the actual connection state that the function will be using.
        /// </returns>
        private static FileSystemConnectionState ValidateConnectionState(string machineName, FileSystemConnectionState connectionState)
        {
            // Only Wcf requests for the local host are changed. Every other state passes through
            // unchanged.
            FileSystemConnectionState state = connectionState;

            if (connectionState == FileSystemConnectionState.Wcf)
            {
                // The host's own name is matched without regard to case, the same as "localhost".
                if ((machineName.Equals(WcfFileSystemService.MachineName, StringComparison.OrdinalIgnoreCase)) ||
                    (machineName.Equals("localhost", StringComparison.OrdinalIgnoreCase)))
                {
                    state = FileSystemConnectionState.NetBios;
                }
            }

            return state;
        }

        /// <summary>
        /// Get a file system for a given machine name.
        /// </summary>
        /// <param name="parameters">
        /// This is the copy file parameters.
        /// </param>
        /// <returns>
        /// This returns an instance of a file system class.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Occurs when the <see cref="FileCopyParameters.MachineName"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Occurs when the <see cref="FileCopyParameters.MachineName"/>.Length is less than 1.
        /// </exception>
        /// <exception cref="System.Security.SecurityException">
        /// This exception is thrown when the file option is FileOptions.Encrypted and the caller does not have the required NTFS {read, write} access.
        /// </exception>
        /// <exception cref="FileSystemUtilityException">
        /// This exception is thrown when a general exception occurs.
        /// </exception>
        /// <exception cref="FileNotFoundException">
        /// This exception is thrown if the file cannot be found.
        /// </exception>
        /// <exception cref="IOException">
        /// This exception is thrown when an I/O error occurs.
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// Thrown when the state is not supported.
        /// </exception>
        private static BaseFileSystem GetFileSystem(FileCopyParameters parameters)
        {
            // The machine name and requested state decide which file system type is created.
            BaseFileSystem fileSystem = GetFileSystem(parameters.MachineName, parameters.ConnectionState);
            fileSystem.Parameters = parameters;
            // The parameters' connection state is replaced with the machine's current state, not
            // the state that was requested. Later metric keys and errors are based on this value.
            fileSystem.Parameters.ConnectionState = fileSystem.Machine.ConnectionState;
            return fileSystem;
        }

        /// <summary>
        /// Get a file system for a given machine name.
        /// </summary>
        /// <param name="parameters">
        /// This is the copy file parameters.
        /// </param>
        /// <returns>
        /// This returns an instance of a file system class.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Occurs when the <see cref="DirectoryCopyParameters.MachineName"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Occurs when the <see cref="DirectoryCopyParameters.MachineName"/>.Length is less than 1.
        /// </exception>
        /// <exception cref="System.Security.SecurityException">
        /// This exception is thrown when the file option is FileOptions.Encrypted and the caller does not have the required NTFS {read, write} access.
        /// </exception>
        /// <exception cref="FileSystemUtilityException">
        /// This exception is thrown when a general exception occurs.
        /// </exception>
        /// <exception cref="FileNotFoundException">
        /// This exception is thrown if the file cannot be found.
        /// </exception>
        /// <exception cref="IOException">
        /// This exception is thrown when an I/O error occurs.
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// Thrown when the state is not supported.
        /// </exception>
        private static BaseFileSystem GetFileSystem(DirectoryCopyParameters parameters)
        {
            BaseFileSystem fileSystem = GetFileSystem(parameters.MachineName, parameters.ConnectionState);
            // The directory parameters are attached first, so the next line writes the machine's
            // state into them.
            fileSystem.ParametersDirectory = parameters;
            // The machine's current state replaces the requested one here, the same as for file
            // copies.
            fileSystem.ParametersDirectory.ConnectionState = fileSystem.Machine.ConnectionState;
            return fileSystem;
        }

        #endregion
    }
}
