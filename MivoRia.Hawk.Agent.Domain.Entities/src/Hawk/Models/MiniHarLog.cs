/*
 * Holds a list of entries, three string-to-string lookup tables, an error code and a reference to
 * another log, behind a read-only view and a mutable view. The mutable view gets and sets the
 * public auto-properties directly. The read-only view returns the same collections cast to their
 * read-only interfaces, so it adds no copy and shows later changes made through the mutable side.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;


namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Models
{
    /// <summary>
    /// A simple minimum-memory data structure to contain one or more pair-wise time measurements, with an array of (warm) entries referenced by an internal cache of unique entries (host and request headers).
    /// </summary>
    internal class MiniHarLog : IMiniHarLog, IMiniHarLogMutable
    {

        #region State

        public IDictionary<string, string> DictionaryIndexedHostsForSerialization {get; set;}
        public IDictionary<string, string> DictionaryIndexedRequestHeaderLinesForSerialization {get; set;}
        public IDictionary<string, string> DictionaryIndexedRequestHeadersForSerialization {get; set;}
        /// <summary>
        /// A plain int with no meaning attached here; a log that is never assigned one reads 0.
        /// </summary>
        public int ErrorCode {get; set;}
        public IList<IMiniHarEntry> ListEntries {get; set;}
        public IMiniHarLog NextStep {get; set;}

        #endregion State


        #region StateChange

        #region InterfaceImplementation_IMiniHarLog

        IReadOnlyDictionary<string, string> IMiniHarLog.DictionaryIndexedHostsForSerialization
        {
            // A direct cast, not a wrapper. It works when the stored object also implements
            // IReadOnlyDictionary, as Dictionary and ConcurrentDictionary do, and returns null
            // when nothing is assigned. An IDictionary that lacks that interface throws
            // InvalidCastException here.
            get { return (IReadOnlyDictionary<string, string>) DictionaryIndexedHostsForSerialization; }
        }


        IReadOnlyDictionary<string, string> IMiniHarLog.DictionaryIndexedRequestHeaderLinesForSerialization
        {
            get { return (IReadOnlyDictionary<string, string>) DictionaryIndexedRequestHeaderLinesForSerialization; }
        }


        IReadOnlyDictionary<string, string> IMiniHarLog.DictionaryIndexedRequestHeadersForSerialization
        {
            get { return (IReadOnlyDictionary<string, string>) DictionaryIndexedRequestHeadersForSerialization; }
        }


        int IMiniHarLog.ErrorCode
        {
            get { return ErrorCode; }
        }


        IReadOnlyList<IMiniHarEntry> IMiniHarLog.ListEntries
        {
            // Follows the same cast rule as the dictionaries: List<T> and arrays implement
            // IReadOnlyList and pass, while other IList types can throw. The entries inside remain
            // the same objects the mutable view holds.
            get { return (IReadOnlyList<IMiniHarEntry>) ListEntries; }
        }


        IMiniHarLog IMiniHarLog.NextStep
        {
            get { return NextStep; }
        }


        #endregion InterfaceImplementation_IMiniHarLog


        #region InterfaceImplementation_IMiniHarLogMutable

        IDictionary<string, string> IMiniHarLogMutable.DictionaryIndexedHostsForSerialization
        {
            get { return DictionaryIndexedHostsForSerialization; }
            set { DictionaryIndexedHostsForSerialization = value; }
        }


        IDictionary<string, string> IMiniHarLogMutable.DictionaryIndexedRequestHeaderLinesForSerialization
        {
            get { return DictionaryIndexedRequestHeaderLinesForSerialization; }
            set { DictionaryIndexedRequestHeaderLinesForSerialization = value; }
        }


        IDictionary<string, string> IMiniHarLogMutable.DictionaryIndexedRequestHeadersForSerialization
        {
            get { return DictionaryIndexedRequestHeadersForSerialization; }
            set { DictionaryIndexedRequestHeadersForSerialization = value; }
        }


        int IMiniHarLogMutable.ErrorCode
        {
            get { return ErrorCode; }
            set { ErrorCode = value; }
        }


        IList<IMiniHarEntry> IMiniHarLogMutable.ListEntries
        {
            get { return ListEntries; }
            set { ListEntries = value; }
        }


        /// <summary>
        /// Accepts the read-only log type, so one log can refer to another without the referenced
        /// log having to be mutable.
        /// </summary>
        IMiniHarLog IMiniHarLogMutable.NextStep
        {
            get { return NextStep; }
            set { NextStep = value; }
        }


        #endregion InterfaceImplementation_IMiniHarLogMutable

        #endregion StateChange


    }
    /* End Of Class MiniHarLog */



}
/* End Of File */
