using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.IO
    {
    /// <summary>
    ///     Base file information stored as a header to a file.
    /// </summary>
    [Serializable]
    public class BaseFileHeader : BaseVersionedData, IBinaryReaderWriter, ITextReaderWriter, IEquatable<BaseFileHeader>, IRandomize, ICloneable
        {
        /// <summary>The current version value.</summary>
        public const byte CurrentVersionValue = 2;

        /// <summary>The name of this class, "BaseFileHeader".</summary>
        public const string ClassName = "BaseFileHeader";

        /// <summary>The tag name used when randomizing <see cref="Count" />, <see cref="Id" />, <see cref="TimestampUtc" />, and/or <see cref="BaseVersionedData.Version" /> with <see cref="Randomize" />.</summary>
        public const string RandomizeCountKey = "BaseFileHeader.Count";

        /// <summary>The tag name used when randomizing <see cref="Count" />, <see cref="Id" />, <see cref="TimestampUtc" />, and/or <see cref="BaseVersionedData.Version" /> with <see cref="Randomize" />.</summary>
        public const string RandomizeIdKey = "BaseFileHeader.Id";

        /// <summary>The tag name used when randomizing <see cref="Count" />, <see cref="Id" />, <see cref="TimestampUtc" />, and/or <see cref="BaseVersionedData.Version" /> with <see cref="Randomize" />.</summary>
        public const string RandomizeTimestampUtcKey = "BaseFileHeader.TimestampUtc";

        /// <summary>The tag name used when randomizing <see cref="Count" />, <see cref="Id" />, <see cref="TimestampUtc" />, and/or <see cref="BaseVersionedData.Version" /> with <see cref="Randomize" />.</summary>
        public const string RandomizeVersionKey = "BaseFileHeader.Version";

        /// <summary>The randomizards used by <see cref="Randomize(IDictionary{System.String,RandomizeParameter})" /> when parameters are not used for <see cref="Count" />.</summary>
        private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 1, 10);

        /// <summary>The randomizards used by <see cref="Randomize(IDictionary{System.String,RandomizeParameter})" /> when parameters are not used for <see cref="Id" />.</summary>
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 100);

        /// <summary>The randomizards used by <see cref="Randomize(IDictionary{System.String,RandomizeParameter})" /> when parameters are not used for <see cref="TimestampUtc" />.</summary>
        private static readonly RandomizeParameter RandomizeTimestampUtc = new RandomizeParameter(RandomizeTimestampUtcKey, 1, 100);

        /// <summary>The randomizards used by <see cref="Randomize(IDictionary{System.String,RandomizeParameter})" /> when parameters are not used for <see cref="BaseVersionedData.Version" />.</summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 1, 10);

        /// <summary>The length, in bytes, of the machine header read and written.</summary>
        private const int MachineLength = 32;

        /// <summary>The timestamp, UTC date-time, of the device the file was written to.</summary>
        private DateTime _timestampUtc;
        
        /// <summary>The value to use for the <see cref="Count" /> property.</summary>
        private long _count;

        /// <summary>The value to use for the <see cref="Id" /> property.</summary>
        private long _id;
        
        /// <summary>The name of the device the data is being written from; or read into.</summary>
        private string _machine;

        /// <summary>The value to use for the <see cref="DataVersion"/> property, provided by a derived class.</summary>
        private byte _dataVersion;

        /// <summary>Gets the count of data records in the file.</summary>
        /// <value>The count of data records in the file.</value>
        public long Count
            {
            get { return _count; }
            set { _count = value; }
            }

        /// <summary>Gets the unique identifier of data records in the file.</summary>
        /// <value>The unique identifier of data records in the file.</value>
        public long Id
            {
            get { return _id; }
            set { _id = value; }
            }

        /// <summary>Gets the name of the device the data is being written from; or read into.</summary>
        /// <value>Determined by the Environment.MachineName property.</value>
        public string Machine
            {
            get { return _machine; }
            }

        /// <summary>Gets the time of the device the file was written to.</summary>
        /// <value>DateTime.UtcNow of the device writing the data, or read from the data being read.</value>
        /// <remarks>Read-only, so there is no set method.</remarks>
        public DateTime TimestampUtc
            {
            get { return _timestampUtc; }
            }

        /// <summary>Gets the current version used when saving this instance.</summary>
        /// <value>The current version property is assumed to be constant for each subclass.</value>
        /// <remarks>
        ///     <see cref="BaseVersionedData.CurrentVersion" />
        ///     is inherited from the base class, and is expected to be modified in sub-classes (real,
        ///     not as a new-property hack) to: <c>public const byte CurrentVersion = 5; // this class's current
        ///         version. public override byte CurrentVersion { get { return CurrentVersion; } }.</c>
        /// </remarks>
        public override byte CurrentVersion
            {
            get { return CurrentVersionValue; }
            }

        /// <summary>Gets the length, in bytes, of this file's headers header excluding the data fields.</summary>
        /// <value>The length of the data fields, in bytes.</value>
        /// <remarks>
        ///     <see cref="DataSize" />
        ///     is used when calculating the data length to write to the header file of a mainframe extract.
        /// </remarks>
        public virtual long DataSize
            {
            // The fixed size is 58 bytes: 32 for the machine name plus 8 each for id and count;
            // the other 10 bytes hold the version and timestamp fields written by other helpers.
            get { return 58; }
            }

        /// <summary>Gets or sets a derived class-owned value to read or write as the version.</summary>
        /// <value>The data version.</value>
        /// <remarks>
        ///     This property is used independent of the <see cref="CurrentVersion"/> to give derived classes a means of reading and/or writing one or more versions
        ///     of the data file.
        /// </remarks>
        public byte DataVersion
            {
            get { return _dataVersion; }

            set { _dataVersion = value; }
            }

        /// <summary>Gets a translation of Environment.MachineName as a new value to use for <see cref="Machine"/>.</summary>
        /// <value>The <see cref="Machine" /> property has a length limit, which results in data being truncated; this method returns the <c>Environment.MachineName</c>as a string expanded or truncated as appropriate.</value>
        public static string MachineNameFixedLength
            {
            // The name is padded or cut to exactly 32 characters, so the binary header keeps a
            // fixed layout.
            get { return StringUtility.GetFixedLengthString(Environment.MachineName, MachineLength); }
            }

        /// <summary>Initializes a new instance of the <see cref="BaseFileHeader" /> class.</summary>
        public BaseFileHeader()
            {
            }

        /// <summary>Initializes a new instance of the <see cref="BaseFileHeader" /> class with the DataVersion property..</summary>
        /// <param name="dataVersion">The initial value to use for the <see cref="BaseFileHeader.DataVersion"/> property.</param>
        public BaseFileHeader(byte dataVersion)
            : this(dataVersion, 0)
            {
            }

        /// <summary>Initializes a new instance of the <see cref="BaseFileHeader" /> class with the DataVersion and Id properties..</summary>
        /// <param name="dataVersion">The initial value to use for the <see cref="BaseFileHeader.DataVersion"/> property.</param>
        /// <param name="id">The initial value to use for the <see cref="BaseFileHeader.Id" /> property.</param>
        public BaseFileHeader(byte dataVersion, long id)
            : base(CurrentVersionValue)
            {
            _dataVersion = dataVersion;
            Id = id;
            }

        /// <summary>Initializes a new instance of the <see cref="BaseFileHeader" /> class.</summary>
        /// <param name="copyFrom">A source object from which to clone the given instance.</param>
        public BaseFileHeader(BaseFileHeader copyFrom)
            : base(copyFrom)
            {
            // The data version is not copied, so a clone has the default data version.
            _count = copyFrom._count;
            _id = copyFrom._id;
            _machine = copyFrom._machine;
            _timestampUtc = copyFrom._timestampUtc;
            }

        /// <summary>
        /// Gets a dictionary of randomize parameters (<see cref="RandomizeParameter"/>) that may support randomizing <see cref="BaseFileHeader"/> from a specific version, by starting with parameters beginning with <see cref="ClassName"/> and including version-specific segments.
        /// </summary>
        /// <param name="version">The <see cref="BaseVersionedData.Version"/> value to append to the version property key.</param>
        /// <param name="parameters">An optional <see cref="RandomizeParameter"/> objects, where the keys begin with <see cref="ClassName"/>.</param>
        /// <returns>The updated dictionary of randomize parameters.</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
            {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
            }

        /// <summary>
        /// Returns a new <see cref="BaseFileHeader" /> object as a copy of the value of the current instance.
        /// </summary>
        /// <returns>A new <see cref="BaseFileHeader" /> object.</returns>
        public virtual object Clone()
            {
            // Every field copied here is a value type or an immutable string, so this shallow copy
            // shares no mutable state.
            return new BaseFileHeader(this); // shallow copy
            }

        /// <summary>Reads the <see cref="BaseFileHeader" /> object from the instance.</summary>
        /// <param name="reader">The I/O <see cref="BinaryReader" /> object from which to read the data.</param>
        /// <exception cref="ArgumentNullException">Thrown when parameter value reader is null.</exception>
        public override void Read(BinaryReader reader)
            {
            // header fields
            ReadNoEndOfHeader(reader);

            // read the end-of-header from the file
            BinaryFileUtility.ReadEndOfHeader(reader);
            }

        /// <summary>
        /// Reads the <see cref="BaseFileHeader" /> object from the instance.
        /// </summary>
        /// <param name="reader">The I/O <see cref="TextFile" /> object from which to read the data.</param>
        public virtual void Read(TextFile reader)
            {
            // header version
            Version = byte.Parse(reader.ReadNextField(0, 5), NumberFormatInfo.InvariantInfo);

            // header machine
            _machine = reader.ReadNextField(1, 5);

            // header timestamp
            _timestampUtc = DateTimeUtility.ConvertStringToDateTimeUtc(reader.ReadNextField(2, 5), false);

            // header id
            _id = long.Parse(reader.ReadNextField(3, 5), NumberFormatInfo.InvariantInfo);

            // header count
            _count = long.Parse(reader.ReadNextField(4, 5), NumberFormatInfo.InvariantInfo);
            }

        /// <summary>Writes all the data for this object instance to the given (API I/O) <see cref="BinaryWriter" /> object.</summary>
        /// <param name="writer">The writer.</param>
        /// <exception cref="ArgumentNullException">Thrown when parameter value writer is null.</exception>
        public override void Write(BinaryWriter writer)
            {
            // header fields
            WriteNoEndOfHeader(writer);

            // write the end-of-header to the file
            BinaryFileUtility.WriteEndOfHeader(writer);
            }

        /// <summary>
        /// Writes the header fields to the given <see cref="TextFile"/> object.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <exception cref="ArgumentNullException">Thrown when parameter value writer is null.</exception>
        public virtual void Write(TextFile writer)
            {
            // header version
            byte version = Version;
            // The text header has five fields, in the same order as the binary one: version,
            // machine, timestamp, id and count.
            writer.WriteNextField(version.ToString(NumberFormatInfo.InvariantInfo));

            // header machine
            _machine = Environment.MachineName;
            // The text form writes the full machine name, while the binary form pads or cuts it to
            // 32 characters.
            writer.WriteNextField(_machine);

            // header timestamp
            _timestampUtc = DateTime.UtcNow;
            writer.WriteNextField(DateTimeUtility.GetString(_timestampUtc, DateTimeUtility.Format.YYYYMMDDHHMISSMSC));

            // header id
            writer.WriteNextField(_id.ToString(NumberFormatInfo.InvariantInfo));

            // header count
            writer.WriteNextField(_count.ToString(NumberFormatInfo.InvariantInfo), true);
            }

        /// <summary>
        ///     Tests if this <see cref="BaseFileHeader"/> is considered equal to another.
        /// </summary>
        /// <param name="other">The <see cref="BaseFileHeader"/> for comparison.</param>
        /// <returns><c>true</c> if the objects are considered equal; otherwise <c>false</c>. If <paramref name="other"/>
        ///     is <c>null</c>, the method returns <c>false</c>.</returns>
        public bool Equals(BaseFileHeader other)
            {
            // The data version is not compared, so two headers that differ only in data version
            // are equal; a null other throws here unless the base check stops first.
            var assignedEqual = base.Equals(other) && _timestampUtc.Equals(other._timestampUtc) && _count.Equals(other._count) && _id.Equals(other._id) && string.Equals(_machine, other._machine);
            return assignedEqual;
            }

        /// <summary>
        /// Randomizes the property values of this <see cref="BaseFileHeader" />.
        /// </summary>
        /// <param name="parameters">
        /// The <see cref="RandomizeParameter" /> objects, dictionary key value <see cref="RandomizeCountKey" />, <see cref="RandomizeIdKey" />, <see cref="RandomizeTimestampUtcKey" />, and <see cref="RandomizeVersionKey" />,
        /// and value to limit the upper or lower boundaries of the randomization done for associated property <see cref="Count" />, <see cref="Id" />, <see cref="TimestampUtc" />, or <see cref="BaseVersionedData.Version" />.
        /// </param>
        public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
            {
            // Any key missing from the parameters uses the class defaults, for example a count
            // between 1 and 10.
            Version = RandomizeUtility.RandomByte(RandomizeUtility.TryGetValue(RandomizeVersionKey, parameters, RandomizeVersion));
            _timestampUtc = RandomizeUtility.RandomDateTime(RandomizeUtility.TryGetValue(RandomizeTimestampUtcKey, parameters, RandomizeTimestampUtc));
            _count = RandomizeUtility.RandomLong(RandomizeUtility.TryGetValue(RandomizeCountKey, parameters, RandomizeCount));
            _id = RandomizeUtility.RandomLong(RandomizeUtility.TryGetValue(RandomizeIdKey, parameters, RandomizeId));
            }

        /// <summary>Reads the <see cref="BaseFileHeader" /> object from the instance without the end-of-header indicator, which is expected to be read by a derived class.</summary>
        /// <param name="reader">The I/O <see cref="BinaryReader" /> object from which to read the data.</param>
        /// <exception cref="ArgumentNullException">Thrown when parameter value reader is null.</exception>
        protected virtual void ReadNoEndOfHeader(BinaryReader reader)
            {
            // header version
            base.Read(reader);

            // limit the version to 1 when read back
            if (Version > 2)
                Version = 1;

            // header machine
            _machine = Encoding.UTF8.GetString(reader.ReadBytes(MachineLength));

            // header timestamp
            BinaryFileUtility.ReadDateTime(reader, ref _timestampUtc);

            // header id
            _id = reader.ReadInt64();

            // header count
            _count = reader.ReadInt64();
            }

        /// <summary>Writes all the data for this object instance to the given (API I/O) <see cref="BinaryWriter"/> object without the end-of-header indicator, which is expected to be written by a derived class.</summary>
        /// <param name="writer">The writer.</param>
        /// <exception cref="ArgumentNullException">Thrown when parameter value writer is null.</exception>
        protected virtual void WriteNoEndOfHeader(BinaryWriter writer)
            {
            // header version
            base.Write(writer);

            // header machine
            _machine = MachineNameFixedLength;
            byte[] machineBytes = new byte[MachineLength];
            byte[] encodedMachine = Encoding.UTF8.GetBytes(_machine);
            Array.Copy(encodedMachine, machineBytes, Math.Min(encodedMachine.Length, MachineLength));
            _machine = Encoding.UTF8.GetString(machineBytes);
            writer.Write(machineBytes);

            // header timestamp
            _timestampUtc = DateTime.UtcNow;
            BinaryFileUtility.WriteDateTime(writer, _timestampUtc);

            // header id
            writer.Write(_id);

            // header count
            writer.Write(_count);
            }
        }
    }
