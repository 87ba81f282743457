/*
 * Data contract for a test handed over from a legacy agent: runtime and timestamp strings, the
 * monitor set id, test and workflow ids, and the agent's serialized message as raw bytes.
 */
using System;
using System.Runtime.Serialization;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using Newtonsoft.Json;

namespace MivoRia.Hawk.Synthetic.Library.BusinessObjects
{
    [Serializable]
    [DataContract]
    internal class LegacyTestPayload
    {
        [DataMember]
        public string ExpectedRuntime { get; set; }

        [DataMember]
        public string MessageTimeStamp { get; set; }

        [DataMember]
        public int MonitorSetId { get; set; }

        /// <summary>
        /// Newtonsoft writes a byte array as a base64 string.
        /// </summary>
        [DataMember]
        public byte[] Payload { get; set; } // serialized msg from legacy agent

        [DataMember]
        public string TestId { get; set; }

        [DataMember]
        public string WorkFlowId { get; set; }
    }
}
