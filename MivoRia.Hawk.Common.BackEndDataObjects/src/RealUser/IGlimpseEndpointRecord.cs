/*
 * Contract for one real-user endpoint record, combining binary and dictionary-JSON I/O, ordering,
 * equality with other records, cloning, invalid-input reporting, monitor content, randomizing and
 * report aggregation. It exposes an address and final address, host, URL with its DJB2 hash, web
 * URL, error code and type, monitor type, an instantaneous id and a settable details record; Read
 * takes a doClear flag, and Clear and PrepareForCache are separate calls.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    public interface IGlimpseEndpointRecord : IBinaryReaderWriter, IComparable, ICloneable, IEquatable<IGlimpseEndpointRecord>, IInvalidInput, IJsonReaderWriterDictionary, IMonitorContent, IRandomize, IReportAggregationData
    {
        IPAddressStruct? Address { get; }

        GlimpseDetailsRecord DetailsRecord { get; set; }

        int ErrorCodeValue { get; }

        AvailableSyntheticErrorType ErrorType { get; }

        IPAddressStruct? FinalAddress { get; }

        string Host { get; }

        long InstantaneousId { get; }

        AvailableMonitorType MonitorType { get; }

        ulong UrlHashDJB2 { get; }

        string Url { get; }

        string WebUrl { get; }

        void Clear();

        void PrepareForCache();

        void Read(IDictionary<string, JsonObject> reader, bool doClear);
    }
}
