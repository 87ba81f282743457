/*
 * Holds the savings figures of a page-speed result and carries them through a binary record and a
 * JSON array. Each figure is nullable and stays null when absent. The format has three versions:
 * version 1 holds six fields, version 2 adds ConnectionsSaved, and version 3 adds
 * RenderBlockingRoundTripsSaved. The writers, readers and Randomize all check Version to decide
 * how many fields to handle. Both formats use the same field order, which differs from the
 * declaration order, so Write and Read must change together.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed
{
    /// <summary>
    /// base.Write and base.Read run before this class's fields, so the base part always leads the
    /// binary record.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class PageSpeedSavings : BaseVersionedData, ICloneable, IEquatable<PageSpeedSavings>, IJsonReaderWriter, IRandomize
    {
        /// <summary>
        /// Highest format version. It is returned by CurrentVersion and passed to RandomizeVersion
        /// and GetVersionParameters.
        /// </summary>
        public const byte CurrentVersionValue = 3;

        /// <summary>
        /// JSON array lengths per version. One slot for Version plus six fields gives 7, and each
        /// later version adds one field, giving 8 and 9.
        /// </summary>
        private const int JsonSizeV1 = 7;
        private const int JsonSizeV2 = 8;
        private const int JsonSizeV3 = 9;

        /// <summary>
        /// Chooses the array length from the current Version: 3 or more gives 9, 2 gives 8, and 1
        /// or 0 gives 7.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704")]
        [SuppressMessage("Microsoft.Performance", "CA1822")]
        public int JsonSize
        {
            get
            {
                var ver = Version;
                if (ver > 2)
                {
                    return JsonSizeV3;
                }
                if (ver > 1)
                {
                    return JsonSizeV2;
                }
                return JsonSizeV1;
            }
        }

        /// <summary>
        /// Reports 3, the newest layout that Write and Read handle.
        /// </summary>
        public override byte CurrentVersion => CurrentVersionValue;

        #region Randomize

        /// <summary>
        /// One key per field plus one for Version. Randomize looks up a caller's dictionary with
        /// the parameters below, whose names come from these keys.
        /// </summary>
        public const string RandomizeVersionKey = "PageSpeedSavings.Version";
        public const string RandomizeConnectionsSavedKey = "PageSpeedSavings.ConnectionsSaved";
        public const string RandomizeCriticalPathLengthSavedKey = "PageSpeedSavings.CriticalPathLengthSaved";
        public const string RandomizeDnsRequestsSavedKey = "PageSpeedSavings.DnsRequestsSaved";
        public const string RandomizePageReflowsSavedKey = "PageSpeedSavings.PageReflowsSaved";
        public const string RandomizeRequestBytesSavedKey = "PageSpeedSavings.RequestBytesSaved";
        public const string RandomizeRequestsSavedKey = "PageSpeedSavings.RequestsSaved";
        public const string RandomizeResponseBytesSavedKey = "PageSpeedSavings.ResponseBytesSaved";
        public const string RandomizeRenderBlockingRoundTripsSavedKey = "PageSpeedSavings.RenderBlockingRoundTripsSaved";

        /// <summary>
        /// The version parameter carries CurrentVersionValue alone, while each field parameter
        /// carries two bounds.
        /// </summary>
        private static readonly RandomizeParameter
            RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        private static readonly RandomizeParameter
            RandomizeConnectionsSaved = new RandomizeParameter(RandomizeConnectionsSavedKey, 0, 10);

        private static readonly RandomizeParameter
            RandomizeCriticalPathLengthSaved = new RandomizeParameter(RandomizeCriticalPathLengthSavedKey, 0, 10);

        private static readonly RandomizeParameter RandomizeDnsRequestsSaved =
            new RandomizeParameter(RandomizeDnsRequestsSavedKey, 0, 10);

        private static readonly RandomizeParameter RandomizePageReflowsSaved =
            new RandomizeParameter(RandomizePageReflowsSavedKey, 0, 10);

        /// <summary>
        /// The byte figures use a third argument of 1000 here and 100000 for response bytes,
        /// against 10 for the count fields.
        /// </summary>
        private static readonly RandomizeParameter
            RandomizeRequestBytesSaved = new RandomizeParameter(RandomizeRequestBytesSavedKey, 0, 1000);

        private static readonly RandomizeParameter
            RandomizeRequestsSaved = new RandomizeParameter(RandomizeRequestsSavedKey, 0, 10);

        private static readonly RandomizeParameter RandomizeResponseBytesSaved =
            new RandomizeParameter(RandomizeResponseBytesSavedKey, 0, 100000);

        private static readonly RandomizeParameter RandomizeRenderBlockingRoundTripsSaved =
            new RandomizeParameter(RandomizeRenderBlockingRoundTripsSavedKey, 0, 10);

        #endregion

        /// <summary>
        /// Each figure is nullable so that an unreported value stays distinct from zero. Counts use
        /// ushort, while the byte and round-trip figures use int.
        /// </summary>
        private ushort? _connectionsSaved;
        [System.Runtime.Serialization.DataMember] public ushort? ConnectionsSaved { get { return _connectionsSaved; } set { _connectionsSaved = value; } }
        private ushort? _criticalPathLengthSaved;
        [System.Runtime.Serialization.DataMember] public ushort? CriticalPathLengthSaved { get { return _criticalPathLengthSaved; } set { _criticalPathLengthSaved = value; } }
        private ushort? _dnsRequestsSaved;
        [System.Runtime.Serialization.DataMember] public ushort? DnsRequestsSaved { get { return _dnsRequestsSaved; } set { _dnsRequestsSaved = value; } }
        private ushort? _pageReflowsSaved;
        [System.Runtime.Serialization.DataMember] public ushort? PageReflowsSaved { get { return _pageReflowsSaved; } set { _pageReflowsSaved = value; } }
        private int? _requestBytesSaved;
        [System.Runtime.Serialization.DataMember] public int? RequestBytesSaved { get { return _requestBytesSaved; } set { _requestBytesSaved = value; } }
        private ushort? _requestsSaved;
        [System.Runtime.Serialization.DataMember] public ushort? RequestsSaved { get { return _requestsSaved; } set { _requestsSaved = value; } }
        private int? _responseBytesSaved;
        [System.Runtime.Serialization.DataMember] public int? ResponseBytesSaved { get { return _responseBytesSaved; } set { _responseBytesSaved = value; } }
        private int? _renderBlockingRoundTripsSaved;
        [System.Runtime.Serialization.DataMember] public int? RenderBlockingRoundTripsSaved { get { return _renderBlockingRoundTripsSaved; } set { _renderBlockingRoundTripsSaved = value; } }

        public PageSpeedSavings()
        {
        }

        /// <summary>
        /// The fields are nullable value types copied by value, so the copy shares no state with
        /// copyFrom through them.
        /// </summary>
        public PageSpeedSavings(PageSpeedSavings copyFrom) : base(copyFrom)
        {
            _connectionsSaved = copyFrom._connectionsSaved;
            _criticalPathLengthSaved = copyFrom._criticalPathLengthSaved;
            _dnsRequestsSaved = copyFrom._dnsRequestsSaved;
            _pageReflowsSaved = copyFrom._pageReflowsSaved;
            _requestBytesSaved = copyFrom._requestBytesSaved;
            _requestsSaved = copyFrom._requestsSaved;
            _responseBytesSaved = copyFrom._responseBytesSaved;
            _renderBlockingRoundTripsSaved = copyFrom._renderBlockingRoundTripsSaved;
        }

        /// <summary>
        /// Passes the requested version and parameters to the shared helper, along with this
        /// class's current version and the key of its version parameter.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Builds the copy with the copy constructor and returns it as object, as ICloneable
        /// requires.
        /// </summary>
        public object Clone() => new PageSpeedSavings(this);

        /// <summary>
        /// Compares the base part first and then each of the eight fields through
        /// ObjectUtility.Equals, stopping at the first mismatch.
        /// </summary>
        public bool Equals(PageSpeedSavings other) =>
            base.Equals(other)
            && ObjectUtility.Equals(_connectionsSaved, other._connectionsSaved)
            && ObjectUtility.Equals(_criticalPathLengthSaved, other._criticalPathLengthSaved)
            && ObjectUtility.Equals(_dnsRequestsSaved, other._dnsRequestsSaved)
            && ObjectUtility.Equals(_pageReflowsSaved, other._pageReflowsSaved)
            && ObjectUtility.Equals(_requestBytesSaved, other._requestBytesSaved)
            && ObjectUtility.Equals(_requestsSaved, other._requestsSaved)
            && ObjectUtility.Equals(_responseBytesSaved, other._responseBytesSaved)
            && ObjectUtility.Equals(_renderBlockingRoundTripsSaved, other._renderBlockingRoundTripsSaved)
            ;

        /// <summary>
        /// Writes the base part, then the six version-1 fields, then the later fields that Version
        /// allows. It ends with an end-of-record marker, and Read must consume exactly the same
        /// sequence.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            // Version 1
            writer.WriteNullable(_criticalPathLengthSaved);
            writer.WriteNullable(_dnsRequestsSaved);
            writer.WriteNullable(_pageReflowsSaved);
            writer.WriteNullable(_requestBytesSaved);
            writer.WriteNullable(_requestsSaved);
            writer.WriteNullable(_responseBytesSaved);

            // The version 3 field is nested inside the version 2 check, so a record never holds it
            // without ConnectionsSaved before it.
            if (Version > 1)
            {
                writer.WriteNullable(_connectionsSaved);

                if (Version > 2)
                {
                    writer.WriteNullable(_renderBlockingRoundTripsSaved);
                }
            }

            writer.WriteEndOfRecord();
        }

        /// <summary>
        /// Builds an array with Version first and then one element per field, in the binary order,
        /// using JsonObject.Null for a missing value. At version 2 with only DnsRequestsSaved set
        /// to 4, the array is [2, null, 4, null, null, null, null, null]: eight elements, matching
        /// JsonSizeV2.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            // Sized by JsonSize, so the list holds exactly the elements added below for this
            // Version.
            var values = new List<JsonObject>(JsonSize) { new JsonObject(Version) };

            // Version 1
            if (_criticalPathLengthSaved.HasValue)
            {
                values.Add(new JsonObject(_criticalPathLengthSaved.Value));
            }
            else
            {
                values.Add(JsonObject.Null);
            }

            if (_dnsRequestsSaved.HasValue)
            {
                values.Add(new JsonObject(_dnsRequestsSaved.Value));
            }
            else
            {
                values.Add(JsonObject.Null);
            }

            if (_pageReflowsSaved.HasValue)
            {
                values.Add(new JsonObject(_pageReflowsSaved.Value));
            }
            else
            {
                values.Add(JsonObject.Null);
            }

            if (_requestBytesSaved.HasValue)
            {
                values.Add(new JsonObject(_requestBytesSaved.Value));
            }
            else
            {
                values.Add(JsonObject.Null);
            }

            if (_requestsSaved.HasValue)
            {
                values.Add(new JsonObject(_requestsSaved.Value));
            }
            else
            {
                values.Add(JsonObject.Null);
            }

            if (_responseBytesSaved.HasValue)
            {
                values.Add(new JsonObject(_responseBytesSaved.Value));
            }
            else
            {
                values.Add(JsonObject.Null);
            }


            // Later fields are appended only for the versions that define them, keeping the array
            // length equal to JsonSize.
            if (Version > 1)
            {
                // Version 2
                if (_connectionsSaved.HasValue)
                {
                    values.Add(new JsonObject(_connectionsSaved.Value));
                }
                else
                {
                    values.Add(JsonObject.Null);
                }

                if (Version > 2)
                {
                    // Version 3
                    if (_renderBlockingRoundTripsSaved.HasValue)
                    {
                        values.Add(new JsonObject(_renderBlockingRoundTripsSaved.Value));
                    }
                    else
                    {
                        values.Add(JsonObject.Null);
                    }
                }
            }

            writer = new JsonObject(values);
        }

        /// <summary>
        /// Mirrors the binary Write. Version is read only after base.Read has run, and it decides
        /// whether the version 2 and 3 fields are present.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            reader.ReadNullable(out _criticalPathLengthSaved);
            reader.ReadNullable(out _dnsRequestsSaved);
            reader.ReadNullable(out _pageReflowsSaved);
            reader.ReadNullable(out _requestBytesSaved);
            reader.ReadNullable(out _requestsSaved);
            reader.ReadNullable(out _responseBytesSaved);

            var ver = Version;
            // These are reset first so that an older record leaves them null instead of keeping
            // values from earlier use.
            _connectionsSaved = null;
            _renderBlockingRoundTripsSaved = null;
            if (ver > 1)
            {
                reader.ReadNullable(out _connectionsSaved);
                if (ver > 2)
                {
                    reader.ReadNullable(out _renderBlockingRoundTripsSaved);
                }
            }

            // Consumes the marker that Write appends after the last field.
            reader.ReadEndOfRecord();
        }

        /// <summary>
        /// Reads the array produced by the JSON Write, taking elements in the same order and
        /// skipping null elements.
        /// </summary>
        public void Read(JsonObject reader)
        {
            // The array is checked against the version-1 length before element 0 is read, and
            // again against JsonSize once Version is known, because the required length depends on
            // the version.
            reader.ValidateArray(JsonSizeV1);
            var objs = reader.ArrayObject;

            var curObj = 0;
            // Clear runs before any field is set, so a JSON null leaves its field null rather than
            // an earlier value. Version is not cleared; it is set from element 0.
            Clear();
            Version = (byte)objs[curObj++].IntegerObject;

            reader.ValidateArray(JsonSize);

            // Version 1
            var obj = objs[curObj++];
            if (!obj.IsNull)
            {
                // Each element's IntegerObject is cast to the field's own type, ushort or int.
                _criticalPathLengthSaved = (ushort)obj.IntegerObject;
            }

            obj = objs[curObj++];
            if (!obj.IsNull)
            {
                _dnsRequestsSaved = (ushort)obj.IntegerObject;
            }

            obj = objs[curObj++];
            if (!obj.IsNull)
            {
                _pageReflowsSaved = (ushort)obj.IntegerObject;
            }

            obj = objs[curObj++];
            if (!obj.IsNull)
            {
                _requestBytesSaved = (int)obj.IntegerObject;
            }

            obj = objs[curObj++];
            if (!obj.IsNull)
            {
                _requestsSaved = (ushort)obj.IntegerObject;
            }

            obj = objs[curObj++];
            if (!obj.IsNull)
            {
                _responseBytesSaved = (int)obj.IntegerObject;
            }

            // A version-1 array stops after the six fields above, leaving both later fields null
            // from Clear.
            if (Version > 1)
            {
                // Version 2
                obj = objs[curObj++];
                if (!obj.IsNull)
                {
                    _connectionsSaved = (ushort)obj.IntegerObject;
                }

                if (Version > 2)
                {
                    // Version 3
                    obj = objs[curObj++];
                    if (!obj.IsNull)
                    {
                        _renderBlockingRoundTripsSaved = (int)obj.IntegerObject;
                    }
                }
            }
        }

        /// <summary>
        /// Draws Version first, then each field within its parameter's bounds. A draw of 0 is
        /// stored as null, and so is any value of 0 or less for the two byte fields, so every
        /// non-null field ends up non-zero.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _criticalPathLengthSaved = RandomizeUtility.RandomUShort(parameters, RandomizeCriticalPathLengthSaved);
            if (0 == _criticalPathLengthSaved.GetValueOrDefaultStruct())
            {
                _criticalPathLengthSaved = null;
            }
            _dnsRequestsSaved = RandomizeUtility.RandomUShort(parameters, RandomizeDnsRequestsSaved);
            if (0 == _dnsRequestsSaved.GetValueOrDefaultStruct())
            {
                _dnsRequestsSaved = null;
            }
            _pageReflowsSaved = RandomizeUtility.RandomUShort(parameters, RandomizePageReflowsSaved);
            if (0 == _pageReflowsSaved.GetValueOrDefaultStruct())
            {
                _pageReflowsSaved = null;
            }
            _requestBytesSaved = RandomizeUtility.RandomInt(parameters, RandomizeRequestBytesSaved);
            if (0 >= _requestBytesSaved.GetValueOrDefaultStruct())
            {
                _requestBytesSaved = null;
            }
            _requestsSaved = RandomizeUtility.RandomUShort(parameters, RandomizeRequestsSaved);
            if (0 == _requestsSaved.GetValueOrDefaultStruct())
            {
                _requestsSaved = null;
            }
            _responseBytesSaved = RandomizeUtility.RandomInt(parameters, RandomizeResponseBytesSaved);
            if (0 >= _responseBytesSaved.GetValueOrDefaultStruct())
            {
                _responseBytesSaved = null;
            }

            // Fields newer than the drawn Version are set to null, matching what the binary Read
            // leaves for an older record.
            var ver = Version;
            _connectionsSaved = null;
            _renderBlockingRoundTripsSaved = null;
            if (ver > 1)
            {
                _connectionsSaved = RandomizeUtility.RandomUShort(parameters, RandomizeConnectionsSaved);
                if (0 == _connectionsSaved.GetValueOrDefaultStruct())
                {
                    _connectionsSaved = null;
                }
                if (ver > 2)
                {
                    // This field is int, like the byte figures, but only an exact 0 is turned into
                    // null here.
                    _renderBlockingRoundTripsSaved = RandomizeUtility.RandomInt(parameters, RandomizeRenderBlockingRoundTripsSaved);
                    if (0 == _renderBlockingRoundTripsSaved.GetValueOrDefaultStruct())
                    {
                        _renderBlockingRoundTripsSaved = null;
                    }
                }
            }
        }

        /// <summary>
        /// Nulls all eight fields but leaves Version and the base part untouched. The JSON Read
        /// relies on this before filling the fields.
        /// </summary>
        public void Clear()
        {
            _connectionsSaved = null;
            _criticalPathLengthSaved = null;
            _dnsRequestsSaved = null;
            _pageReflowsSaved = null;
            _requestBytesSaved = null;
            _requestsSaved = null;
            _responseBytesSaved = null;
            _renderBlockingRoundTripsSaved = null;
        }
    }
}
