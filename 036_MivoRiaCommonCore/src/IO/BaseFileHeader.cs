/*
 * Holds a file header with a format version, machine name, UTC timestamp, id, count and data
 * version, and moves it to and from binary streams and five-field text records. The binary Write
 * runs WriteNoEndOfHeader and then writes an end-of-header marker. Read follows the same order, so
 * a subclass can override the NoEndOfHeader pair to add fields before the marker. Both write paths
 * replace the machine and timestamp with the current machine name and UTC time, so a saved header
 * records where and when it was written. Randomize fills the fields from named ranges, and the
 * copy constructor backs Clone.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MivoRia.Common.Core.IO
{
    [Serializable]
    public class BaseFileHeader : BaseVersionedData, Interfaces.Core.IBinaryReaderWriter, ITextReaderWriter, IEquatable<BaseFileHeader>, Randomize.IRandomize, ICloneable
    {
        public const byte CurrentVersionValue = 2;
        public const string ClassName = nameof(BaseFileHeader);
        public const string RandomizeCountKey = ClassName + ".Count";
        public const string RandomizeIdKey = ClassName + ".Id";
        public const string RandomizeTimestampUtcKey = ClassName + ".TimestampUtc";
        public const string RandomizeVersionKey = ClassName + ".Version";

        /// <summary>
        /// Width in bytes of the binary machine field. The writer and the reader must agree on this
        /// value.
        /// </summary>
        private const int MachineLength = 32;

        /// <summary>
        /// Default ranges that Randomize uses when the caller's dictionary has no entry for the
        /// matching key.
        /// </summary>
        private static readonly Randomize.RandomizeParameter RandomizeCount = new Randomize.RandomizeParameter(RandomizeCountKey, 1L, 10L);
        private static readonly Randomize.RandomizeParameter RandomizeId = new Randomize.RandomizeParameter(RandomizeIdKey, 1L, 100L);
        private static readonly Randomize.RandomizeParameter RandomizeTimestampUtc = new Randomize.RandomizeParameter(RandomizeTimestampUtcKey, 1L, 100L);
        private static readonly Randomize.RandomizeParameter RandomizeVersion = new Randomize.RandomizeParameter(RandomizeVersionKey, 1L, 10L);

        private DateTime _timestampUtc;
        private long _count;
        private long _id;
        private string _machine;
        private byte _dataVersion;

        public long Count
        {
            get { return _count; }
            set { _count = value; }
        }
        public long Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public string Machine
        {
            get { return _machine; }
        }
        public DateTime TimestampUtc
        {
            get { return _timestampUtc; }
        }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }
        public virtual long DataSize
        {
            // A fixed value. A subclass that writes more fields can override it.
            get { return 58L; }
        }
        public byte DataVersion
        {
            get { return _dataVersion; }
            set { _dataVersion = value; }
        }

        public static string MachineNameFixedLength
        {
            get { return Utility.StringUtility.GetFixedLengthString(Environment.MachineName, MachineLength); }
        }

        public BaseFileHeader()
        {
            return;
        }
        /// <summary>
        /// Delegates with an id of 0.
        /// </summary>
        public BaseFileHeader(byte dataVersion)
            : this(dataVersion, 0)
        {
            return;
        }

        /// <summary>
        /// Kinds of data a header announces; stored as its DataVersion.
        /// </summary>
        public enum VariableFlag : byte
        {
            None = 0,
            IsIPData = 1,
        }

        public BaseFileHeader(VariableFlag flag)
            : this((byte)flag)
        {
        }
        /// <summary>
        /// Passes CurrentVersionValue to the base, so a new header starts at version 2.
        /// </summary>
        public BaseFileHeader(byte dataVersion, long id)
            : base(CurrentVersionValue)
        {
            _dataVersion = dataVersion;
            Id = id;
        }
        public BaseFileHeader(BaseFileHeader copyFrom)
            : base(copyFrom)
        {
            _count = copyFrom._count;
            _id = copyFrom._id;
            _machine = copyFrom._machine;
            _timestampUtc = copyFrom._timestampUtc;
        }

        public static IDictionary<string, Randomize.RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, Randomize.RandomizeParameter> parameters)
        {
            // Supplies this class's current version and version key to the shared helper.
            return MivoRia.Common.Core.Randomize.RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public virtual object Clone()
        {
            return new BaseFileHeader(this);
        }

        public override void Read(BinaryReader reader)
        {
            // The end-of-header marker is read only after the fields, which mirrors Write. Any
            // subclass fields must be read inside ReadNoEndOfHeader to stay before it.
            ReadNoEndOfHeader(reader);
            BinaryFileUtility.ReadEndOfHeader(reader);
            return;
        }
        public virtual void Read(TextFile reader)
        {
            // Fields are read by index 0 to 4 out of 5, in the order Write emits them. Numbers use
            // the invariant culture, so a file reads the same under any locale.
            Version = Byte.Parse(reader.ReadNextField(0, 5), System.Globalization.CultureInfo.InvariantCulture);
            _machine = reader.ReadNextField(1, 5);
            _timestampUtc = Utility.DateTimeUtility.ConvertStringToDateTimeUtc(reader.ReadNextField(2, 5), false);
            _id = Int64.Parse(reader.ReadNextField(3, 5), System.Globalization.CultureInfo.InvariantCulture);
            _count = Int64.Parse(reader.ReadNextField(4, 5), System.Globalization.CultureInfo.InvariantCulture);
        }

        public override void Write(BinaryWriter writer)
        {
            WriteNoEndOfHeader(writer);
            BinaryFileUtility.WriteEndOfHeader(writer);
        }
        /// <summary>
        /// Writes version, machine, timestamp, id and count as text fields, in that order.
        /// </summary>
        public virtual void Write(TextFile writer)
        {
            writer.WriteNextField(Version.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // Writing replaces the stored machine name, so after this call the object matches what
            // was written.
            _machine = Environment.MachineName;
            writer.WriteNextField(_machine);

            _timestampUtc = DateTime.UtcNow;
            writer.WriteNextField(Utility.DateTimeUtility.GetString(_timestampUtc, Utility.DateTimeUtility.Format.YYYYMMDDHHMISSMSC));

            writer.WriteNextField(_id.ToString(System.Globalization.CultureInfo.InvariantCulture));

            // Passes true only on the last of the five fields.
            writer.WriteNextField(_count.ToString(System.Globalization.CultureInfo.InvariantCulture), true);
            return;
        }

        public bool Equals(BaseFileHeader other)
        {
            // Compares the base data, timestamp, count, id and machine name.
            bool isEqual = base.Equals(other)
                && _timestampUtc.Equals(other._timestampUtc)
                && _count.Equals(other._count)
                && _id.Equals(other._id)
                && String.Equals(_machine, other._machine);
            return isEqual;
        }

        public virtual void Randomize(IDictionary<string, Randomize.RandomizeParameter> parameters)
        {
            // Each lookup falls back to the static default parameter when the key is missing from
            // the dictionary.
            Version = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomByte(MivoRia.Common.Core.Randomize.RandomizeUtility.TryGetValue(RandomizeVersionKey, parameters, RandomizeVersion));
            _timestampUtc = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomDateTime(MivoRia.Common.Core.Randomize.RandomizeUtility.TryGetValue(RandomizeTimestampUtcKey, parameters, RandomizeTimestampUtc));
            _count = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomLong(MivoRia.Common.Core.Randomize.RandomizeUtility.TryGetValue(RandomizeCountKey, parameters, RandomizeCount));
            _id = MivoRia.Common.Core.Randomize.RandomizeUtility.RandomLong(MivoRia.Common.Core.Randomize.RandomizeUtility.TryGetValue(RandomizeIdKey, parameters, RandomizeId));
        }

        #region Protected

        protected virtual void ReadNoEndOfHeader(BinaryReader reader)
        {
            base.Read(reader);
            // A stored version above 2 is reset to 1. For example, a stored 3 becomes 1, and the
            // fields that follow are still read the same way.
            if (Version > CurrentVersionValue)
            {
                Version = 1;
            }
            // Reads exactly MachineLength bytes, matching the writer, which pads or cuts the
            // UTF-8 encoded name to MachineLength bytes.
            _machine = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(MachineLength));
            // Fills _timestampUtc in place through the ref argument.
            BinaryFileUtility.ReadDateTime(reader, ref _timestampUtc);
            // Id and count are read as two 8-byte integers in the same order WriteNoEndOfHeader
            // writes them.
            _id = reader.ReadInt64();
            _count = reader.ReadInt64();
            return;
        }

        protected virtual void WriteNoEndOfHeader(BinaryWriter writer)
        {
            base.Write(writer);
            // Writing replaces the machine name with the local one. The stored timestamp is
            // likewise replaced with the current UTC time further down.
            _machine = MachineNameFixedLength;
            byte[] machineBytes = System.Text.Encoding.UTF8.GetBytes(_machine);
            // UTF-8 can take several bytes per character, so a 32-character name may exceed 32
            // bytes. Resize cuts the extra bytes or pads with zero bytes, so the field is always
            // exactly MachineLength bytes. For example, a 20-byte ASCII name gains 12 zero bytes.
            Array.Resize(ref machineBytes, MachineLength);
            // Decodes the resized bytes back into a string, so _machine matches what a reader of
            // the field will get, padding included.
            _machine = System.Text.Encoding.UTF8.GetString(machineBytes);
            writer.Write(machineBytes);
            _timestampUtc = System.DateTime.UtcNow;
            BinaryFileUtility.WriteDateTime(writer, _timestampUtc);
            writer.Write(_id);
            // The id and count are written last, after the timestamp. The base Write then adds the
            // end marker after this method returns.
            writer.Write(_count);
        }

        #endregion Protected
    }
}
