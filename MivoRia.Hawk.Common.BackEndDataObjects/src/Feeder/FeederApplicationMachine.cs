using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
#pragma warning disable 0618
#pragma warning restore 0618
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [Serializable]
    [DataContract]
	[SuppressMessage("Microsoft.Design", "CA1036")]
    public class FeederApplicationMachine : BaseVersionedData, ICloneable, IComparable<FeederApplicationMachine>, IDataValidator,
                                            IEquatable<FeederApplicationMachine>, IKey, IRandomize
    {
        /// <summary>
        /// Raising this changes what Write and Read produce for new records; the version checks in
        /// Write, Read and Randomize rely on the old numbers staying meaningful.
        /// </summary>
        public const byte CurrentVersionValue = 4;
        public const string ClassName = "FeederApplicationMachine";
        public const string RandomizeApplicationTypeKey = "FeederApplicationMachine.ApplicationType";
        public const string RandomizeChangeDateKey = "FeederApplicationMachine.ChangeDate";
        public const string RandomizeCountParametersKey = "FeederApplicationMachine.CountParameters";
        public const string RandomizeHasRootDirectoryDriveLetterKey = "FeederApplicationMachine.HasRootDirectoryDriveLetter";
        public const string RandomizeIdKey = "FeederApplicationMachine.Id";
        public const string RandomizeMachineIdKey = "FeederApplicationMachine.MachineId";
        public const string RandomizePartitionTypeBitFlagsKey = "FeederApplicationMachine.PartitionTypeBitFlags";
        public const string RandomizeRootDirectoryDriveLetterKey = "FeederApplicationMachine.RootDirectoryDriveLetter";
        public const string RandomizeVersionKey = "FeederApplicationMachine.Version";
        private const int DefaultCapacity = 17;
        private const short MaxParameters = 500;

        // Do not modify any of the following "JsonKey" values.
        private const string JsonKeyApplicationType = "AT";
        private const string JsonKeyChangeDate = "CD";
        private const string JsonKeyId = "ID";
        private const string JsonKeyListParameters = "LP";
        private const string JsonKeyMachineId = "MI";
        private const string JsonKeyPartitionTypeBitFlags = "PT";
        private const string JsonKeyRootDirectoryDriveLetter = "RD";

        // Backing Data.
        private AvailableApplicationType _applicationType;
        private char? _rootDirectoryDriveLetter;
        private DateTime _changeDate;
        private int _id;
        private int _machineId;
        private List<FeederApplicationMachineParameter> _listParameters;
        private Dictionary<string, FeederApplicationMachineParameter> _dictionaryParameters;

        [DataMember]
        public AvailableApplicationType ApplicationType
        {
            get
            {
                return (_applicationType);
            }
            set
            {
                _applicationType = value;
            }
        }

        [DataMember]
        public DateTime ChangeDate
        {
            get
            {
                return (_changeDate);
            }
            set
            {
                _changeDate = value;
            }
        }

        public short CountParameters
        {
            get
            {
                // Returns 0 for a null list; a count above short.MaxValue would wrap, though
                // AddParameter caps the list at 500.
                return (((0 < _listParameters.SafeCount())) ? (short)(_listParameters.Count) : (short)0);
            }
        }

        [DataMember]
        public IList<FeederApplicationMachineParameter> ListParameters
        {
            get
            {
                return _listParameters;
            }
            set
            {
                return;
            }
        }

        [DataMember]
        public int Id
        {
            get
            {
                return (_id);
            }
            set
            {
                _id = value;
            }
        }

        public bool IsEnabledForRealUser
        {
            get
            {
                // Reads the partition flags through FeederMachine's shared check, so both classes
                // decode them the same way.
                return (FeederMachine.IsEnabledForPartitionType(AvailablePartitionType.Realuser, PartitionTypeBitFlags));
            }
        }

        public bool IsEnabledForSynthetic
        {
            get
            {
                return (FeederMachine.IsEnabledForPartitionType(AvailablePartitionType.Synthetic, PartitionTypeBitFlags));
            }
        }

        [DataMember]
        public int MachineId
        {
            get
            {
                return (_machineId);
            }
            set
            {
                _machineId = value;
            }
        }

        [DataMember]
        public short PartitionTypeBitFlags { get; set; }

        [DataMember]
        public char? RootDirectoryDriveLetter
        {
            get
            {
                return (_rootDirectoryDriveLetter);
            }
            set
            {
                _rootDirectoryDriveLetter = value;
            }
        }

        /// <summary>
        ///     Gets the current version of the class. This value is copied to the binary file and compared to a current version
        ///     when reading the information.
        /// </summary>
        /// <remarks>
        ///     This property only returns the supported version for read/write, NOT the ability to read a specific version of
        ///     the randomized class.
        /// </remarks>
        /// <value>The current version.</value>
        public override byte CurrentVersion
        {
            get
            {
                return (CurrentVersionValue);
            }
        }

        public override int DictionaryCapacity
        {
            get
            {
                // Passed to the base class as the dictionary capacity; it is separate from the 17
                // used for the parameter list.
                return (13);
            }
        }

        /// <overloads>
        ///     Constructors
        /// </overloads>
        ///  <summary>
        ///     Initializes a new instance of the ApplicationMachine class.
        ///     -
        /// </summary>
        /// <remarks>
        ///     This constructor is only used for testing.
        /// </remarks>
        public FeederApplicationMachine()
        {
        }

        public object Key
        {
            get
            {
                // Keyed by id alone, the same field CompareTo uses.
                return (_id);
            }
        }

        ///  <summary>
        ///     Initializes a new instance of the FeederApplicationMachine class.
        ///     -
        /// </summary>
        /// <param name="data"> The application machine. </param>
		[SuppressMessage("Microsoft.Globalization", "CA1308")]
        public FeederApplicationMachine(MivoRia.Hawk.Common.DataObjectsEF.ApplicationMachine data)
        {
            _id = data.Id;
            // The type id is narrowed to a byte before the enum cast, so ids above 255 wrap.
            _applicationType = (AvailableApplicationType)((byte)(data.ApplicationTypeId));
            _machineId = data.MachineId;
            _changeDate = data.ChangeDate;
            // A null partition value becomes 0, which the monitor reports as all partitions.
            PartitionTypeBitFlags = data.PartitionTypeBitFlags.GetValueOrDefault();
            _rootDirectoryDriveLetter = data.RootDirectoryDriveLetter;
        }

        /// <summary>
        ///     Initializes a new instance of the FeederApplicationMachine class.
        ///     Copies an existing application machine (See: Clone).
        /// </summary>
        /// <param name="copyFrom"> -the existing FeederApplicationMachine that will be copied. </param>
        public FeederApplicationMachine(FeederApplicationMachine copyFrom)
            : base(copyFrom)
        {
            _applicationType = copyFrom._applicationType;
            _changeDate = copyFrom._changeDate;
            _id = copyFrom._id;

            // A source with no parameters leaves this list null rather than empty, which
            // CountParameters and Equals both treat as zero.
            int count = copyFrom.ListParameters.SafeCount();

            if (0 < count)
            {
                _listParameters = new List<FeederApplicationMachineParameter>(count);

                foreach (var parameter in copyFrom._listParameters)
                {
                    // Each parameter is copied through its own copy constructor so the clone does
                    // not share parameter objects.
                    _listParameters.Add(new FeederApplicationMachineParameter(parameter));
                }
            }

            _machineId = copyFrom._machineId;
            PartitionTypeBitFlags = copyFrom.PartitionTypeBitFlags;
            _rootDirectoryDriveLetter = copyFrom._rootDirectoryDriveLetter;
        }

        [SuppressMessage("Microsoft.Security", "CA2104")]
        public static readonly RandomizeParameter RandomizeApplicationType = new RandomizeParameter(
            RandomizeApplicationTypeKey,
            1,
            15);

        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 1, 100);

        /// <summary>
        /// Zero is listed twice, so an empty parameter list is drawn more often than any single
        /// non-zero count.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountParameters = new RandomizeParameter(RandomizeCountParametersKey, 0, 0, 1, 2, 3);

        private static readonly RandomizeParameter RandomizeHasRootDirectoryDriveLetter = new BooleanRandomizeParameter(RandomizeHasRootDirectoryDriveLetterKey);

        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 50);

        private static readonly RandomizeParameter RandomizeMachineId = new RandomizeParameter(RandomizeMachineIdKey, 1, 10);

        /// <summary>
        /// Partition flags are drawn from 0 to 3.
        /// </summary>
        private static readonly RandomizeParameter RandomizePartitionTypeBitFlags = new RandomizeParameter(RandomizePartitionTypeBitFlagsKey, 0, 3);

        private static readonly RandomizeParameter RandomizeRootDirectoryDriveLetter = new EnglishStringRandomizeParameter(RandomizeRootDirectoryDriveLetterKey,
                                                                                                                           RandomizeStringCase.Upper,
                                                                                                                           1);

        /// <summary>
        /// Fixed at the current version unless callers supply their own parameters.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Returns the randomize parameters adjusted for the requested version, with the
            // current version as the reference.
            return (RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey));
        }

        public bool IsDataValid()
        {
            // Valid only when id, type and machine are positive and the change date has been set;
            // a default constructed instance fails.
            return ((0 < _id) && (0 < (int)_applicationType) && (0 < _machineId) && (!(_changeDate.Equals(DateTime.MinValue))));
        }

        public object Clone()
        {
            return (new FeederApplicationMachine(this));
        }

        /// <summary>
        /// Implementation of <see cref="IJsonSerialization.Write"/>.
        /// </summary>
        /// <param name="writer">The writer to add serialization information.</param>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            new JsonSerializationBuilder(writer)
                .AddEntry(JsonKeyApplicationType, (byte) _applicationType)
                .AddEntry(JsonKeyChangeDate, _changeDate)
                .AddEntry(JsonKeyId, _id)
                .AddEntry(JsonKeyListParameters, _listParameters)
                .AddEntry(JsonKeyMachineId, _machineId)
                .AddEntry(JsonKeyPartitionTypeBitFlags, PartitionTypeBitFlags)
                .AddEntry(JsonKeyRootDirectoryDriveLetter, (ushort?) _rootDirectoryDriveLetter);
        }

        /// <summary>
        /// Implementation of <see cref="IJsonSerialization.Read"/>.
        /// </summary>
        /// <param name="reader">The reader to find serialization information.</param>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var serializer = new JsonDeserializer(reader);
            _applicationType = (AvailableApplicationType) serializer.GetByte(JsonKeyApplicationType);
            _changeDate = serializer.GetDateTime(JsonKeyChangeDate);
            _id = serializer.GetInt(JsonKeyId);
            serializer.GetListWithObjects(JsonKeyListParameters, out _listParameters);
            _machineId = serializer.GetInt(JsonKeyMachineId);
            PartitionTypeBitFlags = serializer.GetShort(JsonKeyPartitionTypeBitFlags);
            // Read back as a code unit and cast to char, the reverse of the ushort written by
            // Write.
            _rootDirectoryDriveLetter = (char?)serializer.GetUShortNullable(JsonKeyRootDirectoryDriveLetter);
        }

        ///  <summary>
        ///     Compares the current instance with another object of the same type.
        /// </summary>
        /// -
        /// <returns>
        ///     An integer that indicates whether this instance is greater than, less than, or equal to the specified object.
        /// </returns>
        /// <remarks>
        ///     Per MSDN the following bullets describe the return value:
        ///     Less than zero: This instance is less than obj.
        ///     Zero: This instance is equal to obj.
        ///     Greater than zero: This instance is greater than obj.
        /// </remarks>
        /// <param name="other"> -an object to compare with this instance. </param>
        ///  <exception cref="T:System.ArgumentException">
        ///     obj is not the same type as this instance.
        /// </exception>
        public int CompareTo(FeederApplicationMachine other)
        {
            // Ordering uses only the id, so two records can compare as 0 while Equals reports them
            // different.
            return ((_id.CompareTo((other._id))));
        }

        /// <overloads>
        ///     Read/Write Methods
        /// </overloads>
        ///  <summary>
        ///     Writes the object to the file - Do NOT modify this code to accommodate data changes. Instead make
        ///     updates to "Randomize", as the project can't, and shouldn't, rely on versioning to facilitate changes.
        /// </summary>
        /// <remarks>
        ///     This code serves as a sample to an end-developer, in order to show how to implement versioning.
        ///     Randomize already works with multiple versions, and is never responsible for processing the current version.
        /// </remarks>
        /// -
        /// <param name="writer"> -An open writer to a file in binary. </param>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            byte version = Version;
            // Must mirror Read: versions 3 and up go to BSON and return, while versions 1 and 2
            // keep the positional layout byte for byte.
            if (2 < version)
            {
                JsonObject.WriteBson(this, writer);
                return;
            }

            // Do Not Write Anything between these comments -->

            writer.Write(_id);
            writer.Write((ushort)_applicationType);
            writer.Write(_machineId);
            // Only version 2 writes the drive letter here, matching the read side's version check.
            if (1 < version)
            {
                writer.WriteNullable((ushort?) _rootDirectoryDriveLetter);
            }

            // <-- Do Not Write Anything between these comments
            
            writer.WriteDateTime(_changeDate);
            writer.WriteCollection2(_listParameters);
            writer.WriteEndOfRecord();
        }

        ///  <summary>
        ///     Reads the object from the file - Do NOT modify this code to accommodate data changes. Instead make
        ///     updates to "Randomize", as the project can't, and shouldn't, rely on versioning to facilitate changes.
        /// </summary>
        /// <remarks>
        ///     This code serves as a sample to an end-developer, in order to show how to implement versioning.
        ///     Randomize already works with multiple versions, and is never responsible for processing the current version.
        /// </remarks>
        /// -
        /// <param name="reader"> -an open reader to a file in binary. </param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            byte version = Version;
            // Versions above 2 are stored as BSON through the JSON Read/Write keys, so the
            // positional fields below are only read for versions 1 and 2.
            if (2 < version)
            {
                JsonObject.ReadBson(this, reader);
                return;
            }

            // Do Not Make Changes between these comments -->

            _rootDirectoryDriveLetter = null;
            _id = reader.ReadInt32();
            // The type is stored as a ushort in the positional layout but as a byte in JSON, so
            // only values up to 255 survive a round trip through both.
            _applicationType = (AvailableApplicationType) reader.ReadUInt16();
            _machineId = reader.ReadInt32();
            // The nullable drive letter was added in version 2; reading it for version 1 would
            // shift every later field.
            if (1 < version)
            {
                ushort? temp;
                reader.ReadNullable(out temp);

                if (temp.HasValue)
                {
                    _rootDirectoryDriveLetter = (char) temp.Value;
                }
            }

            // <-- Do Not Make Changes between these comments
            
            reader.ReadDateTime(ref _changeDate);
            reader.ReadList2(ref _listParameters);
            reader.ReadEndOfRecord();
        }

        ///  <summary>
        ///     Gets the monitor header data for the class.
        /// </summary>
        /// <param name="format"> -Describes the format for writing the HTML. Defaults to -1. </param>
        ///  <returns>
        ///     A string containing the HTML.
        /// </returns>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var writer = new HtmlWriter(128);

            // The main header and header.
            writer.Table()
                .Tr()
                .Td(JsonKeyId)
                .Td("Application-Type")
                .Td("Machine-ID")
                .Td("Partition-Type<br/>Bit-Flags")
                .Td("Root-Directory<br/>Drive-Letter")
                .Td("Change-Date")
                .Td("Parameters")
                .TrEnd();

            return (writer.ToString());
        }
        
        ///  <summary>
        ///     Gets the monitor content for the data.
        /// </summary>
        /// <param name="format"> -Describes the manner in which to format the html. Defaults to -1. </param>
        ///  <returns>
        ///     A string containing the HTML.
        /// </returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            writer.Tr()
                .Td(_id)
                .Td(_applicationType)
                .Td(_machineId)
                .Td((0 < PartitionTypeBitFlags) ? ((long)PartitionTypeBitFlags).GetBitFlagsString<AvailablePartitionType>() : "0x0 (ALL)")
                .Td(_rootDirectoryDriveLetter.HasValue ? _rootDirectoryDriveLetter.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
                .Td(_changeDate.GetString(DateTimeUtility.Format.DateTimeFile))
                .Td((_listParameters != null) ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listParameters) : "&nbsp;")
                .TrEnd();

            return (writer.ToString());
        }

        /// <summary>
        ///     Compares another object, of the same type, to the existing object.
        /// </summary>
        /// <param name="other"> -an object of the same type. </param>
        /// -
        /// <returns>
        ///     True if the objects are equal.
        /// </returns>
        public bool Equals(FeederApplicationMachine other)
        {
            bool equals = ((base.Equals(other))
                           && (_id.Equals((other._id)))
                           && (_applicationType.Equals((other._applicationType)))
                           && (_machineId.Equals((other._machineId)))
                           && (_changeDate.Equals((other._changeDate)))
                           && (CountParameters.Equals((other.CountParameters)))
                           && (PartitionTypeBitFlags.Equals(other.PartitionTypeBitFlags))
                           && (_rootDirectoryDriveLetter.GetValueOrDefault().Equals(other._rootDirectoryDriveLetter.GetValueOrDefault())));

            // Both lists are sorted in place before comparison so parameter order does not affect
            // equality; this reorders the caller's lists as a side effect.
            if (equals && (0 < CountParameters))
            {
                int count = CountParameters;
                _listParameters.Sort();
                other._listParameters.Sort();

                for (int index = 0; index < count; index++)
                {
                    // Counts were already checked above, so indexing the other list with this
                    // count stays in range.
                    equals = ((_listParameters[index].Equals((other._listParameters[index]))));

                    if (!(equals))
                    {
                        break;
                    }
                }
            }

            return (equals);
        }

        /// <summary>
        ///     Randomizes the object according to the parameters.
        /// </summary>
        /// <param name="parameters"> -Options for controlling the operation. </param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version is drawn before any other value because the fields filled below depend on
            // it, letting tests produce records in older layouts.
            Version = (RandomizeUtility.RandomByte(parameters, RandomizeVersion)); // <-- Do not put anything here.
            byte version = Version;
            // <--- Do not modify the above. Versioning must ALWAYS be read first.

            _rootDirectoryDriveLetter = null;
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            _applicationType = (AvailableApplicationType) (RandomizeUtility.RandomUShort(parameters, RandomizeApplicationType));
            _machineId = RandomizeUtility.RandomInt(parameters, RandomizeMachineId);
            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            RandomizeUtility.RandomizeList<FeederApplicationMachineParameter>(ref _listParameters,
                                                                              RandomizeUtility.RandomByte(parameters, RandomizeCountParameters));
            // Partition flags exist only from version 4, so older randomized records keep 0, which
            // the monitor shows as "0x0 (ALL)".
            PartitionTypeBitFlags = 0;
            if (1 < version)
            {
                // The drive letter is randomized only from version 2, matching the binary layout
                // that first stores it.
                if (parameters.RandomBoolean(RandomizeHasRootDirectoryDriveLetter))
                {
                    string temp = parameters.RandomString(RandomizeRootDirectoryDriveLetter);
                    if (!(String.IsNullOrEmpty(temp)))
                    {
                        // The string parameter is created with a length of 1 and upper case, so
                        // the first character is the whole letter.
                        _rootDirectoryDriveLetter = temp[0];
                    }
                }

                if (3 < version)
                {
                    PartitionTypeBitFlags = (RandomizeUtility.RandomShort(parameters, RandomizePartitionTypeBitFlags));
                }
            }
        }

        public bool AddParameter(FeederApplicationMachineParameter parameter)
        {
            // Capacity starts at 17 and the list is capped at 500 entries; the name dictionary
            // kept beside the list is not filled by the copy constructor or by Read.
            return (BaseAppParamData.AddParameter(parameter, ref _listParameters, ref _dictionaryParameters, DefaultCapacity, MaxParameters));
        }

        public void UpdateConfiguration(ConfigParameterContainer parameters)
        {
            int countParameters = CountParameters;
            // With no parameters the configuration is left untouched rather than updated with an
            // empty set.
            if (countParameters == 0)
            {
                return;
            }

            // Sized with one spare slot beyond the parameter count.
            IDictionary<string, string> updateParameters = new Dictionary<string, string>(1 + countParameters);

            // Types of object
            FeederApplicationMachineParameter parameterEntity;
            IConfigParameter checkEntity;

            for (int i = 0; i < countParameters; i++)
            {
                parameterEntity = _listParameters[i];

                // A reset parameter takes the configuration's original value, but only if the
                // container knows the name; otherwise the stored value is used.
                if (parameterEntity.HasResetToOriginalValue)
                {
                    checkEntity = parameters.GetParameter(parameterEntity.Name);
                    if (checkEntity != null)
                    {
                        updateParameters.Add(parameterEntity.Name, checkEntity.ValueOriginalString);
                        continue;
                    }
                }

                // Names are added with Dictionary.Add, so two parameters with the same name throw
                // ArgumentException.
                updateParameters.Add(parameterEntity.Name, parameterEntity.Value);
            }

            // All values are applied in one call after the loop, so a duplicate name aborts the
            // whole update before anything changes.
            parameters.UpdateValues(updateParameters);
        }
    }
}
