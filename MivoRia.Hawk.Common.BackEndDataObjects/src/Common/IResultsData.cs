/*
 * Root contract for result payloads, combining binary and dictionary-JSON reading and writing,
 * monitor content, cloning, randomizing and version validation with a settable Results object and
 * Clear.
 */
using System;
using System.Xml.Serialization;

using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    /// <summary>
    /// ProtoInclude registers PrimaryBaseSyntheticNodeTestResultsData as a protobuf-net subtype
    /// under field number 39; that number is part of the serialized format, so changing it leaves
    /// earlier data unreadable as that subtype.
    /// </summary>
    [CPDataContract(73)]
    [ProtoInclude(39, typeof(PrimaryBaseSyntheticNodeTestResultsData))]
    public interface IResultsData : IBinaryReaderWriter, IJsonReaderWriterDictionary, IMonitorContent, ICloneable, IRandomize, IVersionValidator
    {
        Results ResultsObject { get; set; }

        void Clear();
    }
}
