/*
 * Describes one single-object synthetic test result: a base results record, two int millisecond
 * timings, a nullable runtime and content hash, content-zone and host-collection dictionaries, and
 * a version byte. The read-only interface and its mutable twin list the same eight members. The
 * mutable one only adds setters and does not inherit the read-only one.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces {
    public interface ISyntheticNodeSingleObjectTestResultsData {
        IBaseSyntheticNodeTestResultsData _Base { get; }
        DateTime? ActualRuntimeForSNAPIRT { get; }
        int ClientTimeMSec { get; }
        ulong? ContentHashCodeDJB2 { get; }
        ISyntheticNodeContentZoneDictionary ContentZoneDictionary { get; }
        ISyntheticNodeHostCollectionDictionary HostCollectionDictionary { get; }
        byte VersionSNO { get; }
        int WireTimeMSec { get; }
    }

    public interface ISyntheticNodeSingleObjectTestResultsDataMutable {
        IBaseSyntheticNodeTestResultsData _Base { get; set; }
        DateTime? ActualRuntimeForSNAPIRT { get; set; }
        int ClientTimeMSec { get; set; }
        ulong? ContentHashCodeDJB2 { get; set; }
        ISyntheticNodeContentZoneDictionary ContentZoneDictionary { get; set; }
        ISyntheticNodeHostCollectionDictionary HostCollectionDictionary { get; set; }
        byte VersionSNO { get; set; }
        int WireTimeMSec { get; set; }
    }
}
