using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>
    /// Contains the HistogramDataItem class
    /// </summary>
    [Serializable, DataContract]
    public class HistogramDataItem : BaseVersionedData, IBinaryReaderWriterNoEndOfRecord, IEquatable<HistogramDataItem>, IJsonReader, IJsonWriter, IRandomize
    {
        #region constants
        /// <summary>
        /// Gets the current version for this class
        /// </summary>
        public const Byte CurrentVersionValue = 0x02;

        /// <summary>
        /// The class name for serialization
        /// </summary>
        public const String ClassName = "HistogramDataItem";

        /// <summary>
        /// The version randomization key
        /// </summary>
        public const String RandomizeVersionKey = "HistogramDataItem.Version";

        /// <summary>
        /// The count randomization key
        /// </summary>
        public const String RandomizeCountKey = "HistogramDataItem.Count";

        /// <summary>
        /// The max randomization key
        /// </summary>
        public const String RandomizeMaxKey = "HistogramDataItem.Max";

        /// <summary>
        /// The initial size for the ArrayObject
        /// </summary>
        private const Int32 JsonSizeV1 = 3;
        #endregion

        #region private members
        /// <summary>
        /// The count
        /// </summary>
        private Int64 _count;

        /// <summary>
        /// The max
        /// </summary>
        private Double _max;

        /// <summary>
        /// The randomize
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, new[] { (Int64)CurrentVersionValue });

        /// <summary>
        /// The randomize count
        /// </summary>
        private static readonly RandomizeParameter RandomizeCount =
            new RandomizeParameter(RandomizeCountKey, new[]
                                                  {
                                                      (Int64)0,
                                                      (Int64)127,
                                                      (Int64)255,
                                                      (Int64)32767,
                                                      (Int64)65535,
                                                      (Int64)2147483647,
                                                      (Int64)4294967295,
                                                      Int64.MaxValue,
                                                  });

        /// <summary>
        /// The randomize max
        /// </summary>
        private static readonly RandomizeParameter RandomizeMax = new RandomizeParameter(RandomizeMaxKey, 1, Int32.MaxValue);
        #endregion

        #region public properties
        #region Count
        /// <summary>
        /// Gets or sets the count.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        [DataMember]
        public Int64 Count
        {
            get { return _count; }
            set { _count = value; }
        }
        #endregion

        #region Max
        /// <summary>
        /// Gets or sets the max.
        /// </summary>
        /// <value>
        /// The max.
        /// </value>
        [DataMember]
        public Double Max
        {
            get { return _max; }
            set { _max = value; }
        }
        #endregion

        #region CurrentVersion
        /// <summary>
        /// Gets a value indicating the current version used for this object
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public override Byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }
        #endregion

        #region JsonSize
        /// <summary>
        /// Gets the size as written in JsonFormat
        /// </summary>
        /// <value>
        /// The size of the json.
        /// </value>
        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public virtual int JsonSize
        {
            get { return JsonSizeV1; }
        }
        #endregion
        #endregion

        #region constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="HistogramDataItem" /> class.
        /// </summary>
        public HistogramDataItem()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HistogramDataItem"/> class.
        /// </summary>
        /// <param name="max">The max.</param>
        public HistogramDataItem(Double max)
        {
            _max = max;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HistogramDataItem"/> class.
        /// </summary>
        /// <param name="count">The count.</param>
        /// <param name="max">The max.</param>
        public HistogramDataItem(Int64 count, Double max)
            : this(max)
        {
            _count = count;
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="copyFrom">Object to copy from</param>
        public HistogramDataItem(HistogramDataItem copyFrom)
            : base(copyFrom)
        {
            _count = copyFrom._count;
            _max = copyFrom._max;
        }
        #endregion

        #region public static methods
        /// <summary>
        /// Gets the version parameters.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns>The version parameters</returns>
        public static IDictionary<String, RandomizeParameter> GetVersionParameters(Byte version,
                                                                                   IDictionary<String, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        #endregion

        #region public methods
        /// <summary>
        /// Clone this object
        /// </summary>
        /// <returns>The new object</returns>
        public virtual Object Clone()
        {
            return new HistogramDataItem(this);
        }
        #region methods pertaining to files and serialization
        /// <summary>
        /// Get the monitor header.
        /// </summary>
        /// <param name="format">The monitoring format.</param>
        /// <returns>The monitoring header content</returns>
        public override String GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter content = new HtmlWriter();
            content.Table().Tr().
                Th("Count").
                Th("Max").TrEnd();

            return content.ToString();
        }

        /// <summary>
        /// Write object to html table element
        /// </summary>
        /// <param name="format">The monitoring format.</param>
        /// <returns>The monitor content html</returns>
        public override String GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter content = new HtmlWriter();

            // The max is rendered with one decimal using the invariant culture. For example, 2.75
            // displays as "2.8" whatever the server locale is.
            content.Tr().Td(_count, "right").
                Td(_max.ToString("n1", CultureInfo.InvariantCulture), "right").TrEnd();

            return content.ToString();
        }

        /// <summary>
        /// Write the object state to the specified writer
        /// </summary>
        /// <param name="writer">Writer to write to</param>
        public override void Write(BinaryWriter writer)
        {
            WriteNoEndOfRecord(writer);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Write without writing the end of record delimiter
        /// </summary>
        /// <param name="writer">Where to write to</param>
        public virtual void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.Write(writer);

            // Version 2 and any unknown higher version write the max first and then the count
            // through the counter writer. Versions 0 and 1 write a fixed Int64 count followed by
            // the max. Any change here must be mirrored in ReadNoEndOfRecord.
            switch (Version)
            {
                // The default branch handles the current version and any version above it, so a
                // new version needs its own case here if its layout differs.
                default:
                    writer.Write(_max);
                    BinaryFileUtility.WriteCounter(writer, _count);
                    break;
                case 0x00:
                case 0x01:
                    writer.Write(_count);
                    writer.Write(_max);
                    break;
            }
        }

        /// <summary>
        /// Write this object in Json format
        /// </summary>
        /// <param name="writer">Where to write to.</param>
        public virtual void Write(out JsonObject writer)
        {
            List<JsonObject> array = new List<JsonObject>(JsonSize);
            array.Add(new JsonObject(Version));
            array.Add(new JsonObject(_count));
            array.Add(new JsonObject(_max));

            writer = new JsonObject(array);
        }

        /// <summary>
        /// Read the object state from the specified reader
        /// </summary>
        /// <param name="reader">Reader to read from</param>
        public override void Read(BinaryReader reader)
        {
            ReadNoEndOfRecord(reader);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Read without reader end of record delimiter
        /// </summary>
        /// <param name="reader">Object to read from</param>
        public virtual void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.Read(reader);

            // The branches must match WriteNoEndOfRecord exactly, with the same field order per
            // version. Otherwise the count and the max are read from each other's bytes.
            switch (Version)
            {
                default:
                    _max = reader.ReadDouble();
                    _count = BinaryFileUtility.ReadCounter(reader);
                    break;
                case 0x00:
                case 0x01:
                    _count = reader.ReadInt64();
                    _max = reader.ReadDouble();
                    break;
            }
        }

        /// <summary>
        /// Read in json format
        /// </summary>
        /// <param name="reader">Object to read from.</param>
        public virtual void Read([NotNull] JsonObject reader)
        {
            // The minimum size is checked before the version is read. The check is repeated with
            // JsonSize afterwards, because a derived class can report a larger size that is only
            // trustworthy once Version is known.
            reader.ValidateArray(JsonSizeV1);

            IList<JsonObject> array = reader.ArrayObject;
            int index = 0;
            Version = (Byte)array[index++].IntegerObject;
            reader.ValidateArray(JsonSize);

            _count = array[index++].IntegerObject;
            _max = array[index++].FloatObject;
        }
        #endregion
        /// <summary>
        /// Test this object for equality against other
        /// </summary>
        /// <param name="other">Other object to test against</param>
        /// <returns>True if equals</returns>
        public bool Equals(HistogramDataItem other)
        {
            // The max is compared after rounding to 3 decimals, so bounds such as 1.0004 and
            // 1.0001 count as equal. This lets values that went through JSON or double rounding
            // still compare equal.
            Boolean result = _count.Equals(other._count)
                && Math.Round(_max, 3).Equals(Math.Round(other._max, 3));
            return result;
        }

        /// <summary>
        /// Randomize all the fields in this object
        /// </summary>
        /// <param name="parameters">Parameters to help the randomization operation</param>
        public virtual void Randomize(IDictionary<String, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _count = RandomizeUtility.RandomLong(parameters, RandomizeCount);
            _max = RandomizeUtility.RandomDouble(parameters, RandomizeMax);
        }

        /// <summary>
        /// Adds the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>true if it was added otherwise false</returns>
        public Boolean Add(double value)
        {
            // A bucket accepts every value at or below its upper bound, including values that
            // belong to lower buckets. A caller must therefore offer a value to the buckets in
            // ascending order of max and stop at the first true. Otherwise the value is counted
            // more than once.
            Boolean result = value <= _max;
            if (result == true)
            {
                _count++;
            }

            return result;
        }

        /// <summary>
        /// Subtracts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>true if it was subtracted otherwise false</returns>
        public Boolean Subtract(double value)
        {
            // The acceptance rule is the same as in Add, so a value added to this bucket can be
            // removed here. The count is not checked against zero and can go negative.
            Boolean result = value <= _max;
            if (result == true)
            {
                Int64 old = Count;
                Count = old - 1;
            }

            return result;
        }

        /// <summary>
        /// Increments the count.
        /// </summary>
        /// <param name="increment">The increment.</param>
        public void IncrementCount(Int32 increment)
        {
            // The count is Int64 while the increment is Int32, so a negative increment lowers the
            // count. No overflow check is made.
            _count += increment;
        }
        #endregion
    }
}
