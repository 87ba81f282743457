/*
 * Holds one alert template message (numeric id, alert message type, language and text) as
 * versioned data. It can be built from an AlertTemplateMessage entity or copied from another
 * instance. It converts to and from a keyed JSON dictionary, a positional JSON array and a binary
 * stream, where the binary layout depends on Version. It also renders HTML monitor tables and can
 * fill itself with random values taken from parameters keyed by the Randomize constants. Defining
 * CODE_ANALYSIS is what makes the SuppressMessage attribute below take effect.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [DataContract]
    [SuppressMessage("Microsoft.Design", "CA1036")]
    public class FeederAlertTemplateMessage : BaseVersionedData, IDataValidator, IEquatable<FeederAlertTemplateMessage>, IComparable<FeederAlertTemplateMessage>, IJsonReaderWriter, IKey, IMonitorHeaderContentFooterPivoted, IName, IRandomize
    {
        /// <summary>
        /// Short keys for the dictionary form of Write and Read. Changing one stops stored
        /// dictionaries from reading back, and JsonKeyId is also used as a column label in the
        /// monitor output.
        /// </summary>
        private const string JsonKeyAlertMessageTypeId = "AM";
        private const string JsonKeyLanguageId = "LI";
        private const string JsonKeyId = "ID";
        private const string JsonKeyMessage = "M";

        /// <summary>
        /// Used as the Version default when randomizing. The binary Write and Read use an explicit
        /// field layout only for Version 1 and the BSON route for any other value.
        /// </summary>
        public const byte CurrentVersionValue = 2;
        public const string ClassName = "FeederAlertTemplateMessage";
        /// <summary>
        /// Callers can override the default random ranges by passing parameters under these keys.
        /// RandomizeMessageKey is also handed to ConfigParameter.SetMember in the Message setter.
        /// </summary>
        public const string RandomizeVersionKey = "FeederAlertTemplateMessage.Version";
        public const string RandomizeAlertMessageTypeIdKey = "FeederAlertTemplateMessage.AlertMessageTypeId";
        public const string RandomizeIdKey = "FeederAlertTemplateMessage.Id";
        public const string RandomizeLanguageIdKey = "FeederAlertTemplateMessage.LanguageId";
        public const string RandomizeMessageKey = "FeederAlertTemplateMessage.Message";

        private byte _alertMessageTypeId;
        private byte _languageId;
        private int _id;
        private string _message;

        [DataMember]
        public byte AlertMessageTypeId
        {
            get { return _alertMessageTypeId; }
            set { _alertMessageTypeId = value; }
        }

        [DataMember]
        public byte LanguageId
        {
            get { return _languageId; }
            set { _languageId = value; }
        }

        [DataMember]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        public string Message
        {
            get { return _message; }
            // The setter goes through ConfigParameter.SetMember with a limit of 65535 and the
            // message's randomize key. The constructors, the dictionary Read and the version 1
            // binary Read assign _message directly and skip this call.
            set { ConfigParameter.SetMember(ref _message, value, 65535, RandomizeMessageKey); }
        }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public override int DictionaryCapacity
        {
            get { return 11; }
        }

        public FeederAlertTemplateMessage()
        {
        }

        /// <summary>
        /// A null LanguageId on the entity becomes language 0. Base state is left at its defaults
        /// because no base constructor receives the entity.
        /// </summary>
        public FeederAlertTemplateMessage(AlertTemplateMessage data)
        {
            _id = data.Id;
            _alertMessageTypeId = data.AlertMessageTypeId;
            _languageId = data.LanguageId ?? 0;
            _message = data.Message;
        }

        /// <summary>
        /// Copies the base state through base(data), then the four fields. The message string
        /// reference is shared, which is harmless because strings are immutable.
        /// </summary>
        public FeederAlertTemplateMessage(FeederAlertTemplateMessage data)
            : base(data)
        {
            _id = data.Id;
            _alertMessageTypeId = data._alertMessageTypeId;
            _languageId = data._languageId;
            _message = data._message;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #region IDataValidator Members

        /// <summary>
        /// Only the id and message are checked, so an id of 0 or an empty message fails. Any alert
        /// type or language value, including 0, passes.
        /// </summary>
        public bool IsDataValid()
        {
            return 0 < _id &&
                !string.IsNullOrEmpty(_message);
        }

        #endregion

        /// <summary>
        /// Returns the id boxed, the same field that CompareTo orders by.
        /// </summary>
        public object Key
        {
            get { return _id; }
        }

        public string Name
        {
            get { return _message; }
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);

            // Entry order here is type, language, id, message. Read looks values up by key, so
            // this order differs from the array and binary forms without harm.
            builder.AddEntry(JsonKeyAlertMessageTypeId, _alertMessageTypeId)
                .AddEntry(JsonKeyLanguageId, _languageId)
                .AddEntry(JsonKeyId, _id)
                .AddEntry(JsonKeyMessage, _message);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            JsonDeserializer deserializer = new JsonDeserializer(reader);

            _alertMessageTypeId = deserializer.GetByte(JsonKeyAlertMessageTypeId);
            _languageId = deserializer.GetByte(JsonKeyLanguageId);
            _id = deserializer.GetInt(JsonKeyId);
            _message = deserializer.GetString(JsonKeyMessage);
        }

        #region IComparable<FeederAlertTemplateMessage> Members

        /// <summary>
        /// Orders by id alone, so two messages with equal ids compare as 0 even when Equals is
        /// false because their text or base state differs.
        /// </summary>
        public int CompareTo(FeederAlertTemplateMessage other)
        {
            return _id.CompareTo(other._id);
        }

        #endregion

        #region BaseVersionedData Overrides

        public override void Write(BinaryWriter writer)
        {
            // Base fields are written first and base.Read reads them back first. That sets Version
            // before the switch in Read picks the matching layout.
            base.Write(writer);
            switch (Version)
            {
                default:
                    JsonObject.WriteBson(this, writer);
                    break;
                case 1:
                    // The version 1 layout is a 4-byte id, a type byte, a language byte, a
                    // length-prefixed string and an end-of-record marker. Read must consume the
                    // fields in this exact order.
                    writer.Write(_id);
                    writer.Write(_alertMessageTypeId);
                    writer.Write(_languageId);
                    writer.WriteVarString2(_message);
                    writer.WriteEndOfRecord();
                    break;
            }
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            switch (Version)
            {
                default:
                    JsonObject.ReadBson(this, reader);
                    break;
                case 1:
                    _id = reader.ReadInt32();
                    _alertMessageTypeId = reader.ReadByte();
                    _languageId = reader.ReadByte();
                    reader.ReadVarString2(ref _message);
                    reader.ReadEndOfRecord();
                    break;
            }
        }

        #endregion

        #region IJsonReaderWriter Members

        public void Write(out JsonObject writer)
        {
            // The positional order id, type, language, message is what Read indexes into.
            // Reordering one side without the other swaps fields silently.
            List<JsonObject> rootElements = new List<JsonObject>(4);
            rootElements.Add(new JsonObject(_id));
            rootElements.Add(new JsonObject(_alertMessageTypeId));
            rootElements.Add(new JsonObject(_languageId));
            rootElements.Add(new JsonObject(_message));
            writer = new JsonObject(rootElements);
        }

        public void Read(JsonObject reader)
        {
            IList<JsonObject> elements = reader.ArrayObject;
            if (elements == null)
                throw new JsonObjectException(JsonObjectException.ErrorType.ProtocolViolation);
            // Fewer than four elements is reported as a missing value. Any elements past the
            // fourth are ignored.
            if (4 > elements.Count)
                throw new JsonObjectException(JsonObjectException.ErrorType.ValueMissing);
            int iElements = 0;
            // Values are narrowed by cast. In an unchecked context an integer of 300 becomes 44
            // for a byte field instead of failing.
            _id = (int)elements[iElements++].IntegerObject;
            _alertMessageTypeId = (byte)elements[iElements++].IntegerObject;
            _languageId = (byte)elements[iElements++].IntegerObject;
            // This is the only read path that goes through the Message setter, and so through
            // SetMember.
            Message = elements[iElements++].StringObject;
        }

        #endregion

        #region IMonitorHeaderContentFooterPivoted Members

        /// <summary>
        /// Opens a table and writes only the header row. GetMonitorContentPivoted writes data rows
        /// with columns in the same order, so the two must change together.
        /// </summary>
        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Table()
                .Tr()
                    .Th(JsonKeyId)
                    .Th("Alert-Message-Type")
                    .Th("Language-ID")
                    .Th("Message")
                .TrEnd();
            return writer.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            // The non-pivoted view lists one key/value row per field and includes Version, which
            // the pivoted row leaves out.
            writer.TableKeyValueRecord("Version", Version)
                .TableKeyValueRecord(JsonKeyId, _id)
                .TableKeyValueRecord("Alert-Message-Type", (AvailableAlertMessageType)_alertMessageTypeId)
                .TableKeyValueRecord("Language-ID", _languageId)
                .TableKeyValueRecord("Message", _message);
            return writer.ToString();
        }

        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Tr()
                .Td(_id)
                .Td((AvailableAlertMessageType)_alertMessageTypeId)
                .Td(_languageId)
                .Td(_message)
                .TrEnd();
            return writer.ToString();
        }

        #endregion

        #region IEquatable<FeederAlertTemplateMessage> Members

        public bool Equals(FeederAlertTemplateMessage other)
        {
            // Base state is compared first, so records with the same fields but different base
            // data are unequal.
            bool isEqual = base.Equals(other) &&
                   _alertMessageTypeId.Equals(other._alertMessageTypeId) &&
                   _languageId.Equals(other._languageId) &&
                   _id.Equals(other._id) &&
                   String.Equals(_message, other._message);
            return isEqual;
        }

        #endregion

        #region IRandomize Members

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// The type id is drawn between 1 and 3, the id between 1 and 10, and the language is fixed
        /// at 0. The message is built from bounds 64 and 255, so default random objects pass
        /// IsDataValid.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAlertMessageTypeId = new RandomizeParameter(RandomizeAlertMessageTypeIdKey, 1U, 3U);
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 10);
        private static readonly RandomizeParameter RandomizeLanguageId = new RandomizeParameter(RandomizeLanguageIdKey, 0);
        private static readonly RandomizeParameter RandomizeMessage = new EnglishStringRandomizeParameter(RandomizeMessageKey, 64, 255);

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version is set first and defaults to CurrentVersionValue, so a randomized object
            // takes the BSON binary route unless the parameters ask for version 1.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _alertMessageTypeId = RandomizeUtility.RandomByte(parameters, RandomizeAlertMessageTypeId);
            _languageId = RandomizeUtility.RandomByte(parameters, RandomizeLanguageId);
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            Message = RandomizeUtility.RandomString(parameters, RandomizeMessage);
        }

        #endregion
    }
}
