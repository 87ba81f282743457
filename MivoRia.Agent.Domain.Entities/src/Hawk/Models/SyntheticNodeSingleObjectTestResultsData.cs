/*
 * Gathers the results of one single-object test: client and wire times in milliseconds, an
 * optional content hash, an optional run time, a version byte, and two nested containers, the
 * content-zone dictionary and the per-host timing dictionary. _Base refers to separately held base
 * test-results data. As in the other models, a read-only and a mutable interface are both
 * implemented explicitly over the same auto-properties, so one object serves both readers and the
 * code that fills it.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class SyntheticNodeSingleObjectTestResultsData : ISyntheticNodeSingleObjectTestResultsData, ISyntheticNodeSingleObjectTestResultsDataMutable
    {

        #region Default Constructor

        public SyntheticNodeSingleObjectTestResultsData()
        {
        }

        #endregion


        #region ISyntheticNodeSingleObjectTestResultsData

        /// <summary>
        /// Stores a reference, not a copy; it is null until set, and nothing here requires it to be
        /// set.
        /// </summary>
        public IBaseSyntheticNodeTestResultsData _Base { get; set; }

        /// <summary>
        /// Nullable, so null stays distinct from default(DateTime), and no UTC conversion is
        /// applied when it is set.
        /// </summary>
        public DateTime? ActualRuntimeForSNAPIRT { get; set; }

        public int ClientTimeMSec { get; set; }

        /// <summary>
        /// Only the stored hash is kept, since nothing in this class computes it from content; null
        /// means no hash was set, while 0 is an ordinary ulong value.
        /// </summary>
        public ulong? ContentHashCodeDJB2 { get; set; }

        /// <summary>
        /// Both nested dictionaries are held by reference, so filling them through their own
        /// mutable views after assignment changes what readers of this object see.
        /// </summary>
        public ISyntheticNodeContentZoneDictionary ContentZoneDictionary { get; set; }

        public ISyntheticNodeHostCollectionDictionary HostCollectionDictionary { get; set; }

        public byte VersionSNO { get; set; }

        public int WireTimeMSec { get; set; }

        IBaseSyntheticNodeTestResultsData ISyntheticNodeSingleObjectTestResultsData._Base => _Base;

        IBaseSyntheticNodeTestResultsData ISyntheticNodeSingleObjectTestResultsDataMutable._Base { get => _Base; set => _Base = value; }

        DateTime? ISyntheticNodeSingleObjectTestResultsData.ActualRuntimeForSNAPIRT => ActualRuntimeForSNAPIRT;

        DateTime? ISyntheticNodeSingleObjectTestResultsDataMutable.ActualRuntimeForSNAPIRT { get => ActualRuntimeForSNAPIRT; set => ActualRuntimeForSNAPIRT = value; }

        int ISyntheticNodeSingleObjectTestResultsData.ClientTimeMSec => ClientTimeMSec;

        int ISyntheticNodeSingleObjectTestResultsDataMutable.ClientTimeMSec { get => ClientTimeMSec; set => ClientTimeMSec = value; }

        ulong? ISyntheticNodeSingleObjectTestResultsData.ContentHashCodeDJB2 => ContentHashCodeDJB2;

        ulong? ISyntheticNodeSingleObjectTestResultsDataMutable.ContentHashCodeDJB2 { get => ContentHashCodeDJB2; set => ContentHashCodeDJB2 = value; }

        ISyntheticNodeContentZoneDictionary ISyntheticNodeSingleObjectTestResultsData.ContentZoneDictionary => ContentZoneDictionary;

        ISyntheticNodeContentZoneDictionary ISyntheticNodeSingleObjectTestResultsDataMutable.ContentZoneDictionary { get => ContentZoneDictionary; set => ContentZoneDictionary = value; }

        ISyntheticNodeHostCollectionDictionary ISyntheticNodeSingleObjectTestResultsData.HostCollectionDictionary => HostCollectionDictionary;

        ISyntheticNodeHostCollectionDictionary ISyntheticNodeSingleObjectTestResultsDataMutable.HostCollectionDictionary { get => HostCollectionDictionary; set => HostCollectionDictionary = value; }

        byte ISyntheticNodeSingleObjectTestResultsData.VersionSNO => VersionSNO;

        byte ISyntheticNodeSingleObjectTestResultsDataMutable.VersionSNO { get => VersionSNO; set => VersionSNO = value; }

        int ISyntheticNodeSingleObjectTestResultsData.WireTimeMSec => WireTimeMSec;

        int ISyntheticNodeSingleObjectTestResultsDataMutable.WireTimeMSec { get => WireTimeMSec; set => WireTimeMSec = value; }

        #endregion

    }
}
