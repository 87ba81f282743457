/*
 * Keeps a local copy of the latest policy entries so they can be applied again at the next start.
 * Each SynchronizePolicies call writes the entries to a cache file under the service data
 * directory, then hands them to the base synchronizer. Construction reads that file back and
 * applies it through the base method. The file holds an Int32 entry count, then each key and value
 * as a length-prefixed, XOR-masked UTF-8 string. I/O failures in these cache steps go to
 * overridable handlers that do nothing here, so such a failure only skips the cache step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Policies;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Policies;

internal class CachingPolicySynchronizer : PolicySynchronizer
{
    protected const byte ObfuscationKey = 0b_1010_1010;
    protected const string TemporaryCacheDirectoryName = "Cache";
    protected static readonly string CacheFileName = "CachingPolicySynchronizerStateData.dta";

    protected IApplicationDirectoriesPolicy ApplicationDirectoriesPolicy { get; }

    protected string TemporaryFullCacheDirectoryName =>
        Path.Combine(ApplicationDirectoriesPolicy.ServiceDataDirectory, TemporaryCacheDirectoryName);

    protected string TemporaryFullCacheFileName =>
        Path.Combine(TemporaryFullCacheDirectoryName, CacheFileName);

    public CachingPolicySynchronizer(IPolicyDictionary policyDictionary, IApplicationDirectoriesPolicy applicationDirectoriesPolicy)
        : base(policyDictionary)
    {
        // Must be assigned before the restore call below, because the cache path properties read
        // it.
        ApplicationDirectoriesPolicy = applicationDirectoriesPolicy;

        // This calls a virtual method from the constructor, so an override runs before a derived
        // class's constructor body.
        RestoreCachedPolicyUpdates();
    }

    public override void SynchronizePolicies(IReadOnlyDictionary<string, string> policyEntries)
    {
        // Saving first means the cache holds these entries even if the base synchronization then
        // throws.
        TempSafeSavePolicyEntries(policyEntries);
        base.SynchronizePolicies(policyEntries);
    }

    protected virtual void RestoreCachedPolicyUpdates()
    {
        var policyEntries = TempSafeLoadPolicyEntries();
        // Calls the base method rather than the override, so restoring does not rewrite the file
        // it just read. With no cache file, the base receives an empty dictionary.
        base.SynchronizePolicies(policyEntries);
    }

    protected virtual void HandleDirectoryCreationError(string path, string message, Exception ex)
    {
    }

    protected virtual void HandleFileIoError(string fileName, string message, Exception ex)
    {
    }

    protected virtual bool TempSafeCreateDirectory(string cacheDirectoryName)
    {
        var isSuccessful = true;
        try
        {
            Directory.CreateDirectory(cacheDirectoryName);
        }
        catch (Exception ex)
        {
            HandleDirectoryCreationError(cacheDirectoryName, "unable to create cache directory -- skipping cache file writing", ex);
            isSuccessful = false;
        }

        return isSuccessful;
    }

    /// <summary>
    /// Returns null instead of throwing; both callers check for null and skip the cache step.
    /// </summary>
    protected FileStream TempSafeOpen(string cacheFileName, FileMode fileMode)
    {
        FileStream fileStream = null;
        try
        {
            fileStream = File.Open(cacheFileName, fileMode);
        }
        catch (Exception ex)
        {
            HandleFileIoError(cacheFileName, "unable to open cache file -- skipping", ex);
        }

        return fileStream;
    }

    protected virtual IReadOnlyDictionary<string, string> TempSafeLoadPolicyEntries()
    {
        var policyEntries = new Dictionary<string, string>();

        var cacheFileName = TemporaryFullCacheFileName;
        if (!File.Exists(cacheFileName))
            return policyEntries;

        var stream = TempSafeOpen(cacheFileName, FileMode.Open);
        if (stream is not null)
        {
            try
            {
                using BinaryReader reader = new(stream);
                // Disposing the reader also closes the stream. A failure mid-read, such as
                // reaching the end of a truncated file or a repeated name that makes Add throw,
                // keeps the entries already added. A negative count reads none.
                var count = reader.ReadInt32();
                for (var i = 0; i < count; i++)
                {
                    var clearPolicyName = TempReadObfuscatedString(reader);
                    var clearPolicyValue = TempReadObfuscatedString(reader);
                    policyEntries.Add(clearPolicyName, clearPolicyValue);
                }
            }
            catch (Exception ex)
            {
                HandleFileIoError(cacheFileName, "error reading cache file -- skipping", ex);
            }
        }

        return policyEntries;
    }

    protected virtual void TempSafeSavePolicyEntries(IReadOnlyDictionary<string, string> policyEntries)
    {
        var cacheDirectoryName = TemporaryFullCacheDirectoryName;

        // Short-circuits, so creation is tried only when the folder is missing; a failed creation
        // skips saving.
        if (!Directory.Exists(cacheDirectoryName) && !TempSafeCreateDirectory(cacheDirectoryName))
            return;

        var cacheFileName = TemporaryFullCacheFileName;
        // FileMode.Create truncates any existing cache, so the file holds only this call's
        // entries.
        var stream = TempSafeOpen(cacheFileName, FileMode.Create);
        if (stream is not null)
        {
            try
            {
                using BinaryWriter writer = new(stream);
                writer.Write(policyEntries.Count);
                foreach (var policyEntry in policyEntries)
                {
                    TempWriteAsObfuscatedString(writer, policyEntry.Key);
                    TempWriteAsObfuscatedString(writer, policyEntry.Value);
                }
            }
            catch (Exception ex)
            {
                HandleFileIoError(cacheFileName, "error writing to cache file -- skipping", ex);
            }
        }
    }

    protected byte[] TempObfuscateString(string clearText)
    {
        var clearData = Encoding.UTF8.GetBytes(clearText);
        var obfuscatedBytes = clearData.Select(val_ => (byte)(val_ ^ ObfuscationKey)).ToArray();

        return obfuscatedBytes;
    }

    protected string TempReadObfuscatedString(BinaryReader reader)
    {
        string clearText = null;
        // The length prefix counts bytes, not characters. A positive count reads that many bytes,
        // zero yields an empty string, and -1 (written for null) or any other negative yields
        // null.
        var count = reader.ReadInt32();
        if (count > 0)
        {
            var obfuscatedBytes = reader.ReadBytes(count);
            var clearBytes = obfuscatedBytes.Select(val_ => (byte)(val_ ^ ObfuscationKey)).ToArray();
            clearText = Encoding.UTF8.GetString(clearBytes);
        }
        else if (count == 0)
            clearText = string.Empty;

        return clearText;
    }

    protected void TempWriteAsObfuscatedString(BinaryWriter writer, string clearText)
    {
        if (clearText is not null)
        {
            var obfuscatedBytes = TempObfuscateString(clearText);
            // Writes the byte count before the bytes: "é" encodes to two UTF-8 bytes, so 2 is
            // written, then two masked bytes.
            writer.Write(obfuscatedBytes.Length);
            writer.Write(obfuscatedBytes);
        }
        else
        {
            writer.Write(-1);
        }
    }
}
