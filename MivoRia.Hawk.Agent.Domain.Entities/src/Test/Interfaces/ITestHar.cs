/*
 * Models a recorded HTTP session as a chain of steps. Each ITestHar holds an error code, its list
 * of request entries and a NextStep that is itself an ITestHar, and each entry can point to a
 * Redirection entry in the same way. The read-only interfaces map onto IMiniHarLog and
 * IMiniHarEntry. The mutable ones expose setters and lists but still take the read-only types for
 * entries, next step and redirection, so mutable objects join the chain through their read-only
 * views.
 */
using System;
using System.Collections.Generic;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces
{
    [SourceEntityMapping(typeof(IMiniHarLog))]
    public interface ITestHar
    {
        /// <summary>
        /// IMiniHarLog.ErrorCode
        /// </summary>
        [CpEnum("WinHttpErrorCode???")]
        [SourceEntityMapping(typeof(IMiniHarLog), PropertyName = "ErrorCode")]
        int ErrorCode { get; }

        /// <summary>
        /// IMiniHarLog.ListEntries
        /// </summary>

        [SourceEntityMapping(typeof(IMiniHarLog), PropertyName = "ListEntries")]
        IReadOnlyList<ITestHarEntry> Entries { get; }

        /// <summary>
        /// IMiniHarLog.NextStep
        /// </summary>

        [SourceEntityMapping(typeof(IMiniHarLog), PropertyName = "NextStep")]
        ITestHar NextStep { get; }
    }

    /// <summary>
    /// Holds one request: its flags, URL, request headers as a single string and posted bytes.
    /// </summary>
    [SourceEntityMapping(typeof(IMiniHarEntry))]
    public interface ITestHarEntry
    {
        /// <summary>
        /// IMiniHarEntry.Flags
        /// </summary>

        [SourceEntityMapping(typeof(IMiniHarEntry), PropertyName = "Flags")]
        MiniHarEntryFlags Flags { get; }

        /// <summary>
        /// IMiniHarEntry.PostData
        /// </summary>

        [CpValueType("EncodedDataBuffer")]
        [SourceEntityMapping(typeof(IMiniHarEntry), PropertyName = "PostData")]
        IReadOnlyList<byte> PostData { get; }

        /// <summary>
        /// IMiniHarEntry.Redirection
        /// </summary>

        [SourceEntityMapping(typeof(IMiniHarEntry), PropertyName = "Redirection")]
        ITestHarEntry Redirection { get; }

        /// <summary>
        /// IMiniHarEntry.RequestHeaders
        /// </summary>

        [SourceEntityMapping(typeof(IMiniHarEntry), PropertyName = "RequestHeaders")]
        string RequestHeaders { get; }

        /// <summary>
        /// IMiniHarEntry.Url
        /// </summary>

        [SourceEntityMapping(typeof(IMiniHarEntry), PropertyName = "Url")]
        Uri Url { get; }
    }

    /// <summary>
    /// Setter counterpart of ITestHarEntry: PostData keeps its CpValueType marker and becomes an
    /// IList.
    /// </summary>
    public interface ITestHarEntryMutable
    {
        MiniHarEntryFlags Flags { get; set; }

        [CpValueType("EncodedDataBuffer")]
        IList<byte> PostData { get; set; }

        ITestHarEntry Redirection { get; set; }

        string RequestHeaders { get; set; }

        Uri Url { get; set; }
    }

    /// <summary>
    /// ErrorCode stays a plain int here, and the CpEnum marker is kept from the read-only form.
    /// </summary>
    public interface ITestHarMutable
    {
        [CpEnum("WinHttpErrorCode???")]
        int ErrorCode { get; set; }

        /// <summary>
        /// Used to expose access to ListEntries
        /// </summary>
        IList<ITestHarEntry> Entries { get; set; }

        /// <summary>
        /// Used to expose access to NextStep
        /// </summary>
        ITestHar NextStep { get; set; }
    }
}
