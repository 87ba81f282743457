/*
 * Extends the division global variable cache job so that, after each successful base run, a copy
 * of the most recently downloaded global variables file is saved as a timestamped snapshot and the
 * snapshot folder is trimmed to a size budget. Init creates the single instance with a real file
 * system and registers it with the monitor, and Instance returns it afterwards. DoWork runs the
 * base work first, then checks the snapshot policy, then copies the file. Only after a successful
 * copy does it delete the oldest snapshots. Snapshot and cleanup failures are logged and never
 * change the value DoWork returns.
 */
#nullable enable
using System;
using System.Globalization;
using System.IO;
using System.IO.Abstractions;
using System.Linq;

using MivoRia.Agent.Services.TestEng.Legacy.Interfaces;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal;

public class DivisionGlobalVariableDataCacheWithExtraLoggingJob : DivisionGlobalVariableDataCacheJob
{
    private const uint BytesPerMegaByte = 1024 * 1024;
    private const string SnapshotFileNameFormat = "GlobalVariablesSnapshot{0}.json.gz";
    private const string SnapshotFileSearchPattern = "GlobalVariablesSnapshot*.json.gz";
    /// <summary>
    /// Fixed-width UTC stamp running from year down to milliseconds, with a literal T and Z.
    /// Because of this, an ordinal sort of snapshot file names is also a sort from oldest to
    /// newest, which EnforceSnapshotRetention depends on.
    /// </summary>
    private const string SnapshotTimestampFormat = "yyyyMMdd'T'HHmmssfff'Z'";

    private static readonly object _lockObject = new();
    /// <summary>
    /// Stays null until Init succeeds; Init assigns it while holding _lockObject.
    /// </summary>
    private static DivisionGlobalVariableDataCacheWithExtraLoggingJob? _instance;

    protected IFileSystem FileSystem { get; }
    protected IGlobalVariablesSnapshotPolicy GlobalVariablesSnapshotPolicy { get; }

    /// <summary>
    /// Protected, so Init is the only public way to create the job; a derived type can pass its own
    /// file system abstraction.
    /// </summary>
    protected DivisionGlobalVariableDataCacheWithExtraLoggingJob(AvailableApplicationType appType, IGlobalVariablesSnapshotPolicy globalVariablesSnapshotPolicy, IFileSystem fileSystem)
        : base(appType)
    {
        ArgumentNullException.ThrowIfNull(globalVariablesSnapshotPolicy);
        ArgumentNullException.ThrowIfNull(fileSystem);

        GlobalVariablesSnapshotPolicy = globalVariablesSnapshotPolicy;
        FileSystem = fileSystem;
    }

    public static DivisionGlobalVariableDataCacheWithExtraLoggingJob? Instance
    {
        get => _instance;
    }

    public static DivisionGlobalVariableDataCacheWithExtraLoggingJob Init(AvailableApplicationType appType, IGlobalVariablesSnapshotPolicy globalVariablesSnapshotPolicy)
    {
        // The lock makes the null check and the assignment one step, so two concurrent Init calls
        // cannot both create an instance; the second one throws.
        lock (_lockObject)
        {
            if (_instance != null)
            {
                throw new SingletonAlreadyInitializedException(nameof(DivisionGlobalVariableDataCacheJob));
            }

            _instance = new DivisionGlobalVariableDataCacheWithExtraLoggingJob(appType, globalVariablesSnapshotPolicy, new FileSystem());
            MonitorQuerySingleton.Instance.Add(_instance);
        }

        return _instance;
    }

    public override bool DoWork()
    {
        // A false result from the base work ends the run here with false and no snapshot.
        bool diviByUTCTimeBasedOnDB = DoBaseWork();
        if (!diviByUTCTimeBasedOnDB)
        {
            Log?.From().Info("global variables snapshot skipped: base work failed");
            return false;
        }

        if (!GlobalVariablesSnapshotPolicy.EnableSnapshotLogging)
        {
            Log?.From().Info("global variables snapshot skipped: policy disabled");
            // A disabled policy still reports the base work as successful.
            return true;
        }

        TryWriteSnapshot();
        // Always true at this point, whatever TryWriteSnapshot did, because a failed base run
        // already returned above.
        return diviByUTCTimeBasedOnDB;
    }

    /// <summary>
    /// Virtual seam over base.DoWork, so a derived type can replace the base run without touching
    /// the snapshot steps.
    /// </summary>
    protected virtual bool DoBaseWork()
    {
        return base.DoWork();
    }

    protected virtual string BuildSnapshotFilePath(DateTime snapshotTimestampUtc)
    {
        var fileName = string.Format(CultureInfo.InvariantCulture, SnapshotFileNameFormat, snapshotTimestampUtc.ToString(SnapshotTimestampFormat, CultureInfo.InvariantCulture));
        return FileSystem.Path.Combine(GlobalVariablesSnapshotPolicy.Location, fileName);
    }

    /// <summary>
    /// Deletes snapshots oldest first, by name, until the total size fits the budget, then returns
    /// the bytes left; a missing folder counts as zero. The snapshot just written is included, so a
    /// budget of zero deletes every snapshot. Example: files of 3, 4 and 5 MB, oldest first, with
    /// an 8 MB budget. The total of 12 exceeds 8, so the 3 MB file goes, leaving 9; the 4 MB file
    /// goes, leaving 5; 5 MB is returned.
    /// </summary>
    protected virtual long EnforceSnapshotRetention(string location, long maxRetentionBytes)
    {
        var locationDirectory = FileSystem.DirectoryInfo.New(location);
        if (!locationDirectory.Exists)
        {
            return 0L;
        }

        var remainingSnapshotFiles = locationDirectory
            .GetFiles(SnapshotFileSearchPattern)
            .OrderBy(file => file.Name, StringComparer.OrdinalIgnoreCase)
            .ToArray();

        var remainingTotalBytes = remainingSnapshotFiles.Sum(file => file.Length);
        foreach (var snapshotFile in remainingSnapshotFiles)
        {
            if (remainingTotalBytes <= maxRetentionBytes)
            {
                break;
            }

            // Length is read before Delete so the running total can still be reduced once the file
            // is gone.
            var snapshotFileLength = snapshotFile.Length;
            snapshotFile.Delete();
            remainingTotalBytes -= snapshotFileLength;
        }

        return remainingTotalBytes;
    }

    private void TryWriteSnapshot()
    {
        if (string.IsNullOrWhiteSpace(GlobalVariablesSnapshotPolicy.Location))
        {
            Log?.From().Warn("global variables snapshot skipped: location is empty");
            return;
        }

        // The source path comes from the base job for MaxChangeDatePrevUtc; if that file is
        // missing, the snapshot is skipped with only a warning.
        var sourceFilePath = GetMostRecentDownloadedFileName(MaxChangeDatePrevUtc);
        if (!FileSystem.File.Exists(sourceFilePath))
        {
            Log?.From().Warn("global variables snapshot skipped: source file missing path=" + sourceFilePath);
            return;
        }

        var snapshotTimestampUtc = DateTime.UtcNow;
        var destinationFilePath = BuildSnapshotFilePath(snapshotTimestampUtc);

        try
        {
            FileSystem.Directory.CreateDirectory(GlobalVariablesSnapshotPolicy.Location);
            // Copy without overwrite: a destination with the same millisecond stamp raises
            // IOException, which is logged below like any other write failure.
            FileSystem.File.Copy(sourceFilePath, destinationFilePath);

            var bytesWritten = FileSystem.FileInfo.New(destinationFilePath).Length;
            Log?.From().Info($"global variables snapshot file written: path={destinationFilePath}, bytes={bytesWritten}");
        }
        catch (DirectoryNotFoundException ex)
        {
            Log?.From().Warn(ex, "global variables snapshot write failure: source=" + sourceFilePath + ", destination=" + destinationFilePath);
            return;
        }
        catch (FileNotFoundException ex)
        {
            Log?.From().Warn(ex, "global variables snapshot write failure: source=" + sourceFilePath + ", destination=" + destinationFilePath);
            return;
        }
        catch (PathTooLongException ex)
        {
            Log?.From().Warn(ex, "global variables snapshot write failure: source=" + sourceFilePath + ", destination=" + destinationFilePath);
            return;
        }
        catch (IOException ex)
        {
            // DirectoryNotFound, FileNotFound and PathTooLong exceptions derive from IOException,
            // so their handlers must stay above this one. Every handler returns, so retention
            // never runs after a failed copy.
            Log?.From().Warn(ex, "global variables snapshot write failure: source=" + sourceFilePath + ", destination=" + destinationFilePath);
            return;
        }
        catch (NotSupportedException ex)
        {
            Log?.From().Warn(ex, "global variables snapshot write failure: source=" + sourceFilePath + ", destination=" + destinationFilePath);
            return;
        }
        catch (UnauthorizedAccessException ex)
        {
            Log?.From().Warn(ex, "global variables snapshot write failure: source=" + sourceFilePath + ", destination=" + destinationFilePath);
            return;
        }

        try
        {
            // Cleanup runs only after a successful copy; its failures are logged and not rethrown.
            var retainedTotalBytes = EnforceSnapshotRetention(GlobalVariablesSnapshotPolicy.Location, GetMaxRetentionBytes());
            Log?.From().Info($"global variables snapshot retained_total_bytes={retainedTotalBytes}");
        }
        catch (DirectoryNotFoundException ex)
        {
            Log?.From().Warn(ex, "global variables snapshot cleanup failure: location=" + GlobalVariablesSnapshotPolicy.Location);
        }
        catch (FileNotFoundException ex)
        {
            Log?.From().Warn(ex, "global variables snapshot cleanup failure: location=" + GlobalVariablesSnapshotPolicy.Location);
        }
        catch (PathTooLongException ex)
        {
            Log?.From().Warn(ex, "global variables snapshot cleanup failure: location=" + GlobalVariablesSnapshotPolicy.Location);
        }
        catch (IOException ex)
        {
            Log?.From().Warn(ex, "global variables snapshot cleanup failure: location=" + GlobalVariablesSnapshotPolicy.Location);
        }
        catch (NotSupportedException ex)
        {
            Log?.From().Warn(ex, "global variables snapshot cleanup failure: location=" + GlobalVariablesSnapshotPolicy.Location);
        }
        catch (UnauthorizedAccessException ex)
        {
            Log?.From().Warn(ex, "global variables snapshot cleanup failure: location=" + GlobalVariablesSnapshotPolicy.Location);
        }
    }

    private long GetMaxRetentionBytes()
    {
        // Converts the policy's megabyte budget to bytes by multiplying by 1048576. Example: 100
        // MB gives 104857600 bytes.
        long maxRetentionMegaBytes = Math.Max(0U, GlobalVariablesSnapshotPolicy.MaxRetentionMegaBytes);
        // Budgets of 8796093022207 MB or more would overflow long in the multiplication, so they
        // map to long.MaxValue instead.
        if (maxRetentionMegaBytes >= (long.MaxValue / BytesPerMegaByte))
        {
            return long.MaxValue;
        }

        return maxRetentionMegaBytes * BytesPerMegaByte;
    }
}
