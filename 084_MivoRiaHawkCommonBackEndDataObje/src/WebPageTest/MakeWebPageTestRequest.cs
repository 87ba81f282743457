/*
 * Holds one instant web page test request: a test key, division and instantaneous ids, a synthetic
 * location, a priority and posted configuration. ReadRequest fills it from a JSON dictionary after
 * resetting every field through Clear. The three monitor methods render it for a monitor page as a
 * header, a key/value table and a footer.
 */
using System.Text;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

#nullable enable

namespace MivoRia.Hawk.Common.BackEndDataObjects.WebPageTest
{
    /// <summary>
    /// Only the four members marked DataMember take part in data contract serialization, so
    /// DivisionId and InstantaneousId are left out of it and are set through ReadRequest or
    /// directly.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class MakeWebPageTestRequest :
                            IInstantTestDefinition,
                            IJsonRequestReader
    {
        public const string ClassName = "MakeWebPageTestRequest";

        public int DivisionId { get; set; }

        public long InstantaneousId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string? PostData { get; set; }

        [System.Runtime.Serialization.DataMember]
        public byte Priority { get; set; }

        [System.Runtime.Serialization.DataMember]
        public short SyntheticLocationId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string? TestKey { get; set; }

        public virtual string GetMonitorHeader(MonitorFormat format)
        {
            return MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
        }

        public virtual string GetMonitorContent(MonitorFormat format)
        {
            var htmlWriter = new HtmlWriter();
            // Each property becomes one table row, and SyntheticLocationId appears under the
            // "Node-Id" label.
            htmlWriter.TableKeyValueRecord("Key", TestKey)
                      .TableKeyValueRecord("Division-ID", DivisionId)
                      .TableKeyValueRecord("Instantaneous-ID", InstantaneousId)
                      .TableKeyValueRecord("Node-Id", SyntheticLocationId)
                      .TableKeyValueRecord("Priority", Priority)
                      .TableKeyValueRecord("Configuration", PostData);
            // The interpolation returns the writer's string form, which holds the rows added
            // above.
            return $"{htmlWriter}";
        }

        public virtual string GetMonitorFooter(MonitorFormat format)
        {
            return MonitorQuerySingleton.GetMonitorFooter(format);
        }

        public void ReadRequest(JsonObject? reader)
        {
            // Clearing first means a null or non-dictionary reader leaves every field at null or
            // zero instead of keeping values from an earlier read.
            Clear();
            if (reader?.IsDictionary != true)
            {
                return;
            }

            var deserializer = new JsonDeserializer(reader.DictionaryObject);
            TestKey = deserializer.GetString("TestKey");
            DivisionId = deserializer.GetInt("DivisionId");
            InstantaneousId = deserializer.GetLong("InstantaneousId");
            SyntheticLocationId = deserializer.GetShort("SyntheticLocationId");
            Priority = deserializer.GetByte("Priority");
            PostData = deserializer.GetString("PostData");
        }

        public void Clear()
        {
            TestKey = null;
            DivisionId = 0;
            InstantaneousId = 0;
            SyntheticLocationId = 0;
            Priority = 0;
            PostData = null;
        }
    }
}
