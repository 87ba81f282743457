/*
 * Carries a synthetic location id and a test key for one WebPageTest request. It can be serialized
 * as protobuf or, for a scheduler, as a JSON array of objects. SerializeForScheduler and
 * DeserializeForScheduler turn whole lists into and out of that array text, one item at a time
 * through WriteJsonForScheduler and ReadJsonForScheduler. CreateTime lives only in memory: it is
 * set by the two-argument constructor and left out of protobuf.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using ProtoBuf;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Web;

namespace MivoRia.Hawk.Common.BackEndDataObjects.WebPageTest
{
    [CPDataContract(ProtoContractContext = "Internal", AllowSchemaGeneration = false)]
    [ProtoContract]
    public class WebPageTestResponseData : BaseVersionedDataAutoMember, IEquatable<WebPageTestResponseData>
    {
        public const byte CurrentVersionValue = 1;

        public override byte CurrentVersion => CurrentVersionValue;
        public override bool SerializeUsingProtobuf => true;

        /// <summary>
        /// Protobuf field numbers identify the members on the wire, so changing them breaks data
        /// already serialized.
        /// </summary>
        [AutoMember, ProtoMember(1)]
        public int SyntheticLocationId { get; set; }
        [AutoMember, ProtoMember(2)]
        public string TestKey { get; set; }
        /// <summary>
        /// Not an AutoMember, so it takes no part in Equals.
        /// </summary>
        [ProtoIgnore]
        public DateTime CreateTime { get; set; }

        #region Constructor

        public WebPageTestResponseData()
        {
        }

        public WebPageTestResponseData(int syntheticLocationId, string testKey)
        {
            // Creation time is recorded in UTC.
            CreateTime = DateTime.UtcNow;
            SyntheticLocationId = syntheticLocationId;
            TestKey = testKey;
        }

        public WebPageTestResponseData(WebPageTestResponseData other)
            : base(other)
        {
        }

        #endregion

        #region Serialize / Deserialize for Scheduler

        private const string JsonKeySyntheticLocationId = @"node";
        private const string JsonKeyTestKey = @"test";
        private const string JsonKeyUpdateCode = @"update";

        /// <summary>
        /// Returns "[]" for a null or empty list. One dictionary, wrapped by one JsonObject, is
        /// reused for every item: it is cleared, refilled and turned into text before the next
        /// item, so two items yield "[{…},{…}]".
        /// </summary>
        public static string SerializeForScheduler(List<WebPageTestResponseData> list)
        {
            if ((list?.Count ?? 0) == 0)
            {
                return @"[]";
            }

            var writer = new Dictionary<string, JsonObject>();
            var json = new JsonObject(writer);

            return '[' + String.Join(@",", list.Select(item =>
            {
                writer.Clear();
                item.WriteJsonForScheduler(writer);
                return json.ToString();
            })) + ']';
        }

        /// <summary>
        /// Returns null when the text is not a JSON array. Array elements that are not objects are
        /// skipped, so the list may be shorter than the array.
        /// </summary>
        public static List<WebPageTestResponseData> DeserializeForScheduler(string content)
        {
            var json = new JsonObject();
            json.Parse(content);
            if (!json.IsArray)
            {
                return null;
            }
            var items = json.ArrayObject;
            var list = new List<WebPageTestResponseData>(items.Count);
            foreach (var item in items)
            {
                if (item.IsDictionary)
                {
                    var data = new WebPageTestResponseData();
                    data.ReadJsonForScheduler(item.DictionaryObject);
                    list.Add(data);
                }
            }
            return list;
        }

        public bool Equals(WebPageTestResponseData other)
        {
            // Compares only the AutoMember properties: location id and test key.
            return ObjectUtility.AutoMemberEquals(this, other);
        }

        /// <summary>
        /// Base fields are written first, then the short scheduler keys. The update code is always
        /// forced to 0.
        /// </summary>
        public void WriteJsonForScheduler(IDictionary<string, JsonObject> writer)
        {
            Write(writer);
            var builder = new JsonSerializationBuilder(writer);
            builder.AddEntry(JsonKeySyntheticLocationId, SyntheticLocationId)
                .AddEntry(JsonKeyTestKey, TestKey)
                .AddEntryForce(JsonKeyUpdateCode, 0);
        }

        /// <summary>
        /// Reads the base fields, then the location id and test key from the scheduler keys. The
        /// update code is not read.
        /// </summary>
        public void ReadJsonForScheduler(IDictionary<string, JsonObject> reader)
        {
            Read(reader);
            var deserializer = new JsonDeserializer(reader);
            SyntheticLocationId = deserializer.GetInt(JsonKeySyntheticLocationId);
            TestKey = deserializer.GetString(JsonKeyTestKey);
        }

        #endregion
    }
}
