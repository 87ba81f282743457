using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// One host of a triggered alert's top bottlenecks: its name and how long it held up the page.
    /// </summary>
    public class SyntheticNodeTriggeredAlertBottleneckData : BaseVersionedData, IEquatable<SyntheticNodeTriggeredAlertBottleneckData>, IJsonReaderWriter, IRandomize
    {
        /// <summary>
        /// Bump when the binary or JSON layout changes; it is the version Randomize stamps on test
        /// data.
        /// </summary>
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "SyntheticNodeTriggeredAlertBottleneckData";
        public const string RandomizeHostKey = ClassName + ".Host";
        public const string RandomizeImpactTimeMSecKey = ClassName + ".ImpactTimeMSec";
        public const int HostMaxLength = 255;

        private static readonly RandomizeParameter RandomizeHost = new RandomizeParameter(RandomizeHostKey, 'a', 'z', 4, 24);
        private static readonly RandomizeParameter RandomizeImpactTimeMSec = new RandomizeParameter(RandomizeImpactTimeMSecKey, 1, 60000);

        public override byte CurrentVersion => CurrentVersionValue;
        public string Host { get; set; }
        public int ImpactTimeMSec { get; set; }

        public SyntheticNodeTriggeredAlertBottleneckData() { }

        public SyntheticNodeTriggeredAlertBottleneckData(SyntheticNodeHostCollectionData hostCollection)
        {
            Host = hostCollection.Name;
            // A host without an impact time becomes 0 ms.
            ImpactTimeMSec = hostCollection.ImpactTimeMSec.GetValueOrDefault();
        }

        public SyntheticNodeTriggeredAlertBottleneckData(SyntheticNodeTriggeredAlertBottleneckData copyFrom)
        {
            Version = copyFrom.Version;
            Host = copyFrom.Host;
            ImpactTimeMSec = copyFrom.ImpactTimeMSec;
        }

        public override void Write(BinaryWriter writer)
        {
            // The field order here (base, Host, ImpactTimeMSec) must match Read exactly, because
            // the stream carries no field names.
            base.Write(writer);
            BinaryFileUtility.WriteVarString1(writer, Host);
            writer.Write(ImpactTimeMSec);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // ReadVarString1 fills a ref argument, and a property cannot be passed by ref, so a
            // local is used.
            string host = null;
            BinaryFileUtility.ReadVarString1(reader, ref host);
            Host = host;
            ImpactTimeMSec = reader.ReadInt32();
        }

        public void Write(out JsonObject writer)
        {
            // The JSON form is a positional array [Version, Host, ImpactTimeMSec], and Read takes
            // the values by index, so the order here and there must stay in step.
            writer = new JsonObject(new List<JsonObject> { new JsonObject(Version), new JsonObject(Host), new JsonObject(ImpactTimeMSec) });
        }

        public void Read(JsonObject reader)
        {
            // Rejects input that is not an array of exactly three elements before any index is
            // used.
            reader.ValidateArray(3);
            var list = reader.ArrayObject;
            Version = (byte)list[0].IntegerObject;
            Host = list[1].StringObject;
            ImpactTimeMSec = (int)list[2].IntegerObject;
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            return new HtmlWriter().Tr().Td(Host).Td(ImpactTimeMSec).ToString();
        }

        public bool Equals(SyntheticNodeTriggeredAlertBottleneckData other)
        {
            // Version is part of equality, so the same host and time under different versions are
            // not equal.
            return other != null && Version == other.Version && Host == other.Host && ImpactTimeMSec == other.ImpactTimeMSec;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version is forced to the current one so that randomized data always writes in
            // the current layout.
            Version = CurrentVersionValue;
            Host = RandomizeUtility.RandomString(parameters, RandomizeHost);
            ImpactTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeImpactTimeMSec);
        }
    }
}
