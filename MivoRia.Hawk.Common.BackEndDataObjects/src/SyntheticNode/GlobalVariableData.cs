#region Using Statements

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.IO.DataContract;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

#endregion Using Statements

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// A keyname value pair of global variables available for IDE user tests
    /// </summary>
    [DataContract]
    [Serializable]
    public class GlobalVariableData : BaseVersionedData, ICloneable, IEquatable<GlobalVariableData>, IKey, IJsonReaderWriter, IJsonReaderWriterDictionary, IDataContractBackingType, IRandomize
    {
        #region Constants

        /// <summary>
        /// The current <see cref="BaseVersionedData.Version" /> number for <see cref="GlobalVariableData" />
        /// </summary>
        public const byte CurrentVersionValue = 5;

        /// <summary>
        /// The name of this class
        /// </summary>
        public const string ClassName = "GlobalVariableData";

        /// <summary>
        /// The Randomize Key for the "Version"
        /// </summary>
        public const string RandomizeVersionKey = "GlobalVariableData.Version";

        /// <summary>
        /// The Randomize Key for the "ChangeDateUtc"
        /// </summary>
        public const string RandomizeChangeDateUtcKey = "GlobalVariableData.ChangeDateUtc";

        /// <summary>
        /// The Randomize Key for the "CreateDateUtc"
        /// </summary>
        public const string RandomizeCreateDateUtcKey = "GlobalVariableData.CreateDateUtc";

        /// <summary>
        /// The Randomize Key for the "HasDate"
        /// </summary>
        public const string RandomizeHasDateKey = "GlobalVariableData.HasDate";

        /// <summary>
        /// The Randomize Key for the "HasNextData"
        /// </summary>
        public const string RandomizeHasNextDataKey = "GlobalVariableData.HasNextData";

        /// <summary>
        /// The Randomize Key for the "Id"
        /// </summary>
        public const string RandomizeIdKey = "GlobalVariableData.Id";

        /// <summary>
        /// The Randomize Key for the "IsInstantaneous"
        /// </summary>
        public const string RandomizeIsInstantaneousKey = "GlobalVariableData.IsInstantaneous";

        /// <summary>
        /// The Randomize Key for the "KeyName"
        /// </summary>
        public const string RandomizeKeyNameKey = "GlobalVariableData.Key";

        /// <summary>
        /// The Randomize Key for the "MachineId"
        /// </summary>
        public const string RandomizeMachineIdKey = "GlobalVariableData.MachineId";

        /// <summary>
        /// The Randomize Key for the "SyntheticPopulationId"
        /// </summary>
        public const string RandomizeSyntheticPopulationIdKey = "GlobalVariableData.SyntheticPopulationId";

        /// <summary>
        /// The Randomize Key for the "Value"
        /// </summary>
        public const string RandomizeValueKey = "GlobalVariableData.Value";

        /// <summary>
        /// The Randomize Key for the "CountNextData"
        /// </summary>
        public const string RandomizeCountNextDataKey = "GlobalVariableData.CountNextData";

        /// <summary>
        /// The Randomize Key for the "IsFullRead"
        /// </summary>
        public const string RandomizeIsFullReadKey = "GlobalVariableData.IsFullRead";

        /// <summary>
        /// The maximum length of the <see cref="KeyName" />
        /// </summary>
        public const int MaxKeyNameLength = 32;

        /// <summary>
        /// The maximum length of the <see cref="Value" />
        /// </summary>
        public const int MaxValueLength = 1024;

        /// <summary>
        /// The number of parameters used in the JSON stream output in Version 1
        /// </summary>
        private const int JsonSizeV1 = 5;

        /// <summary>
        /// The number of parameters used in the JSON stream output in Version 2
        /// </summary>
        private const int JsonSizeV2 = 8;

        /// <summary>
        /// The number of parameters used in the JSON stream output in Version 3
        /// </summary>
        private const int JsonSizeV3 = 9;

        /// <summary>
        /// The number of parameters used in the JSON stream output in Version 4
        /// </summary>
        private const int JsonSizeV4 = 10;

        /// <summary>
        /// The maximum number of next data allowed (includes the front of the line)
        /// </summary>
        private const int MaxNextData = 5;

        #region JSON Keys

        /// <summary>
        /// The JSON key for <see cref="_isInstantaneous" />
        /// </summary>
        private const string JsonKeyIsInstantaneous = "IN";

        /// <summary>
        /// The JSON key for <see cref="_changeDateUtc" />
        /// </summary>
        private const string JsonKeyChangeDate = "CHD";

        /// <summary>
        /// The JSON key for <see cref="_createDateUtc" />
        /// </summary>
        private const string JsonKeyCreateDate = "CRD";

        /// <summary>
        /// The JSON key for <see cref="_nextData" />
        /// </summary>
        private const string JsonKeyNextData = "ND";

        /// <summary>
        /// The JSON key for <see cref="_machineId" />
        /// </summary>
        private const string JsonKeyMachineId = "MI";

        /// <summary>
        /// The JSON key for <see cref="_id" />
        /// </summary>
        private const string JsonKeyId = "ID";

        /// <summary>
        /// The JSON key for <see cref="_syntheticPopulationId" />
        /// </summary>
        private const string JsonKeySyntheticPopulationId = "SPI";

        /// <summary>
        /// The JSON key for <see cref="_keyName" />
        /// </summary>
        private const string JsonKeyKeyName = "K";

        /// <summary>
        /// The JSON key for <see cref="_value" />
        /// </summary>
        private const string JsonKeyValue = "VA";

        #endregion

        #endregion

        #region Randomize Parameters

        /// <summary>
        /// The <see cref="RandomizeParameter" /> for the version
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });

        /// <summary>
        /// The <see cref="RandomizeParameter" /> for the change date
        /// </summary>
        private static readonly RandomizeParameter RandomizeChangeDateUtc = new RandomizeParameter(RandomizeChangeDateUtcKey, 0L, 100L);

        /// <summary>
        /// The <see cref="RandomizeParameter" /> for the create date
        /// </summary>
        private static readonly RandomizeParameter RandomizeCreateDateUtc = new RandomizeParameter(RandomizeCreateDateUtcKey, 0L, 100L);

        /// <summary>
        /// The <see cref="RandomizeParameter" /> deciding whether dates are set
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasDate = new BooleanRandomizeParameter(RandomizeHasDateKey);

        /// <summary>
        /// The <see cref="RandomizeParameter" /> deciding whether next data is set
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasNextData = new RandomizeParameter(RandomizeHasNextDataKey, new long[] { 0L, 0L, 1L });

        /// <summary>
        /// The <see cref="RandomizeParameter" /> for the identifier
        /// </summary>
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 10000L, 99999L);

        /// <summary>
        /// The <see cref="RandomizeParameter" /> for the instantaneous flag
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsInstantaneous = new RandomizeParameter(RandomizeIsInstantaneousKey, new long[] { 0L, 0L, 0L, 0L, 1L });

        /// <summary>
        /// The <see cref="RandomizeParameter" /> for the key-name
        /// </summary>
        private static readonly RandomizeParameter RandomizeKeyNameName = new EnglishStringRandomizeParameter(RandomizeKeyNameKey, RandomizeStringCase.Lower, 4, 8);

        /// <summary>
        /// The <see cref="RandomizeParameter" /> for the machine identifier
        /// </summary>
        private static readonly RandomizeParameter RandomizeMachineId = new RandomizeParameter(RandomizeMachineIdKey, new long[] { 0L, 0L, 0L, 0L, 1L, 2L, 3L, 4L });

        /// <summary>
        /// The <see cref="RandomizeParameter" /> for the synthetic population identifier
        /// </summary>
        private static readonly RandomizeParameter RandomizeSyntheticPopulationId = new RandomizeParameter(RandomizeSyntheticPopulationIdKey, new long[] { 0L, 0L, 0L, 0L, 1L, 2L, 3L, 4L });

        /// <summary>
        /// The <see cref="RandomizeParameter" /> for the value
        /// </summary>
        private static readonly RandomizeParameter RandomizeValue = new EnglishStringRandomizeParameter(RandomizeValueKey, RandomizeStringCase.Mixed, 4, 16);

        /// <summary>
        /// The <see cref="RandomizeParameter" /> for the full read flag
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsFullRead = new BooleanRandomizeParameter(RandomizeIsFullReadKey, 0);

        #endregion

        #region Fields

        /// <summary>
        /// The value for <see cref="IsInstantaneous" />
        /// </summary>
        private bool _isInstantaneous;

        /// <summary>
        /// The value for <see cref="ChangeDateUtc" />
        /// </summary>
        private DateTime? _changeDateUtc;

        /// <summary>
        /// The value for <see cref="CreateDateUtc" />
        /// </summary>
        private DateTime? _createDateUtc;

        /// <summary>
        /// The value for <see cref="NextData" />
        /// </summary>
        private GlobalVariableData _nextData;

        /// <summary>
        /// The value for <see cref="MachineId" />
        /// </summary>
        private int? _machineId;

        /// <summary>
        /// The value for <see cref="Id" />
        /// </summary>
        private long _id;

        /// <summary>
        /// The value for <see cref="SyntheticPopulationId" />
        /// </summary>
        private short? _syntheticPopulationId;

        /// <summary>
        /// The value for <see cref="KeyName" />
        /// </summary>
        private string _keyName;

        /// <summary>
        /// The value for <see cref="Value" />
        /// </summary>
        private string _value;

        /// <summary>
        /// The was read via data contract.
        /// </summary>
        private bool _wasSerializedViaDataContract;

        /// <summary>
        /// The value for <see cref="PreviousData" />
        /// </summary>
        private GlobalVariableData _previousData;

        /// <summary>
        /// <value><c>true</c> if the last read was a full read (not a light-weight read),
        /// otherwise <c>false</c>.
        /// </value>
        /// <remarks>This is used to indicated that not all of the values have been loaded (where that gets relevant)</remarks>
        private bool _isFullRead;

        #endregion

        #region Attributes

        /// <summary>
        /// Gets or sets a value indicating whether this instance was read via data contract.
        /// </summary>
        /// <value><c>true</c> if this instance was read via data contract; otherwise, <c>false</c>.</value>
        /// <remarks>
        /// <para>
        /// Use this only durring reading. This becomes
        /// invalid when using anykind of copies! Also note that
        /// touching of an item in a array or list will be touching
        /// it (despite no modification.)
        /// </para>
        /// </remarks>
        [IgnoreDataMember]
        public bool WasReadViaDataContract
        {
            get => _wasSerializedViaDataContract;
            set => _wasSerializedViaDataContract = value;
        }

        /// <summary>
        /// Gets or sets the UTC date for the change date value.
        /// </summary>
        /// <value>The UTC date and time in local coordinated time when the value was modified for the first time, otherwise <c>null</c> when there is no information.</value>
        [IgnoreDataMember]
        public DateTime? ChangeDateUtc
        {
            get => _changeDateUtc;
            set => _changeDateUtc = value;
        }

        /// <summary>
        /// Gets or sets the UTC date for the create date value.
        /// </summary>
        /// <value>The UTC date and time in local coordinated time when the value was modified for the first time, otherwise <c>null</c> when there is no information.</value>
        [IgnoreDataMember]
        public DateTime? CreateDateUtc
        {
            get => _createDateUtc;
            set => _createDateUtc = value;
        }

        /// <summary>
        /// Gets the count of all <see cref="NextData" />.
        /// </summary>
        /// <value>The count.</value>
        public int CountNextData
        {
            get
            {
                var count = 0;
                if (_nextData != null)
                {
                    // The count is recursive, one call per item; for example, a chain of this
                    // instance plus three next items gives 3.
                    count = 1 + _nextData.CountNextData;
                }
                return count;
            }
        }

        /// <summary>
        /// Gets the count of all <see cref="PreviousData" />.
        /// </summary>
        /// <value>The count.</value>
        public int CountPreviousData
        {
            get
            {
                var count = 0;
                if (_previousData != null)
                {
                    // The walk follows _previousData, which is set only through the NextData
                    // setter; chains built by the copy constructor or by Read do not set it.
                    count = 1 + _previousData.CountPreviousData;
                }
                return count;
            }
        }

        /// <summary>
        /// Gets or sets the identifier for this job.
        /// </summary>
        /// <value>The identifier.</value>
        [IgnoreDataMember]
        public long Id
        {
            get => _id;
            set => _id = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is instantaneous.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is instantaneous; otherwise, <c>false</c>.
        /// </value>
        [IgnoreDataMember]
        public bool IsInstantaneous
        {
            get => _isInstantaneous;
            set => _isInstantaneous = value;
        }

        /// <summary>
        /// Gets or sets the key-name (Case-Insensitive)
        /// </summary>
        /// <value>The key-name (Case-Insensitive)</value>
        /// <remarks>This is the alias name that the user test would use (e.g. DownloadUrl)</remarks>
        [DataMember]
        public string KeyName
        {
            get => _keyName;
            // The key name is trimmed and held to MaxKeyNameLength (32) characters by
            // ConfigParameter.SetMember.
            set => ConfigParameter.SetMember(ref _keyName, value, MaxKeyNameLength, "GlobalVariableData.KeyName", ConfigParameter.SetMemberOptions.Trim);
        }

        /// <summary>
        /// Gets or sets the machine identifier.
        /// </summary>
        /// <value>The machine identifier.</value>
        [IgnoreDataMember]
        public int? MachineId
        {
            get => _machineId;
            set => _machineId = value;
        }

        /// <summary>
        /// Gets or sets the next data <see cref="GlobalVariableData"/>
        /// </summary>
        /// <value>The next synthetic population.</value>
        [IgnoreDataMember]
        public GlobalVariableData NextData
        {
            get => _nextData;
            set
            {
                // Assigning an instance to itself is ignored, so an item can never be its own next
                // item; longer cycles are not checked.
                if (!ReferenceEquals(value, this))
                {
                    _nextData = value;
                    if (_nextData != null)
                    {
                        // Every assignment sets the back link on the new next item, which keeps
                        // PreviousData consistent. The back link of the item that was replaced is
                        // left as it was.
                        _nextData._previousData = this;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the oldest data - which will be "null" if this instance is the only global variable (or the last one).
        /// </summary>
        /// <value>The "next" data is non-<see langword="null"/> if this instance isn't the last one.</value>
        internal GlobalVariableData OldestData
        {
            get
            {
                // The walk starts at the next item, so the result is null when this instance has
                // no next data; otherwise it is the last item in the chain.
                GlobalVariableData old = _nextData;
                for (GlobalVariableData item; old != null; old = item)
                {
                    item = old._nextData;
                    if (item == null)
                    {
                        break;
                    }
                }
                return old;
            }
        }

        /// <summary>
        /// Gets got previous data - which will be "null" if this instance is the only global variable (or the first one).
        /// </summary>
        /// <value>The "previous" data is non-<see langword="null"/> if this instance isn't the first one.</value>
        internal GlobalVariableData PreviousData => _previousData;

        /// <summary>
        /// Gets or sets the synthetic population identifier.
        /// </summary>
        /// <value>The synthetic population identifier.</value>
        [IgnoreDataMember]
        public short? SyntheticPopulationId
        {
            get => _syntheticPopulationId;
            set => _syntheticPopulationId = value;
        }

        /// <summary>
        /// Gets or sets the value (Case-Insensitive)
        /// </summary>
        /// <value>The value (Case-Insensitive)</value>
        /// <remarks>This is the string value</remarks>
        [DataMember]
        public string Value
        {
            get => _value;
            set
            {
                // The length limit depends on Version, so Version has to be set before Value;
                // versions 4 and below keep the older limit of 255 characters.
                var maxLength = Version > 4 ? MaxValueLength : 255;
                ConfigParameter.SetMember(ref _value, value, maxLength, RandomizeValueKey, ConfigParameter.SetMemberOptions.Trim);
            }
        }

        /// <summary>
        /// Gets the <see cref="BaseVersionedData.Version" /> number
        /// </summary>
        /// <value>The <see cref="BaseVersionedData.Version" /> number.</value>
        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// Gets the JSON size
        /// </summary>
        /// <value>The size of the JSON.</value>
        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public virtual int JsonSize
        {
            get
            {
                // Versions 0 and 1 hold 5 elements, version 2 holds 8, and every later version is
                // checked against 9.
                switch (Version)
                {
                    case 0:
                    case 1: return JsonSizeV1;
                    case 2: return JsonSizeV2;
                    default: return JsonSizeV3;
                }
            }
        }

        /// <summary>
        /// Gets an instance of the <see cref="IDataBaseSaveObject.Key" /> that is unique (Case-Insensitive)
        /// </summary>
        /// <value>The <see cref="IDataBaseSaveObject.Key" />.</value>
        public object Key => _keyName;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GlobalVariableData" /> class.
        /// </summary>
        public GlobalVariableData()
        {
            // Nothing to do.
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GlobalVariableData" /> class.
        /// </summary>
        /// <param name="keyName">The key-name (Case-Insensitive).</param>
        /// <param name="value">The value.</param>
        /// <param name="createTimeUtc">The create time in local coordinated time.</param>
        /// <param name="isInstantaneous">if set to <c>true</c> this is instantaneous (<see cref="IsInstantaneous"/>).</param>
        /// <param name="id">The identifier for this job.</param>
        /// <param name="machineId">The machine identifier.</param>
        /// <param name="syntheticPopullationId">The synthetic population identifier.</param>
        public GlobalVariableData(string keyName, string value, DateTime? createTimeUtc = null, bool isInstantaneous = false, long id = 0, int? machineId = null, short? syntheticPopullationId = null)
        {
            KeyName = keyName;
            Value = value;
            _isInstantaneous = isInstantaneous;
            _id = id;
            _machineId = machineId;
            _syntheticPopulationId = syntheticPopullationId;
            // When a create time is given it also becomes the change time, so a new value starts
            // with equal dates; without one, both stay null.
            if (createTimeUtc.HasValue)
            {
                _createDateUtc = createTimeUtc;
                _changeDateUtc = createTimeUtc;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GlobalVariableData" /> class.
        /// </summary>
        /// <param name="copyFrom">The copy from.</param>
        /// <param name="copyLight">if set to <c>true</c> then perform a light copy, otherwise perform a nomral copy (default).</param>
        public GlobalVariableData(GlobalVariableData copyFrom, bool copyLight = false)
            : base(copyFrom)
        {
            _changeDateUtc = copyFrom._changeDateUtc;
            _createDateUtc = copyFrom._createDateUtc;
            _id = copyFrom._id;
            _isInstantaneous = copyFrom._isInstantaneous;
            _keyName = copyFrom._keyName;
            _value = copyFrom._value;
            _machineId = copyFrom._machineId;
            _syntheticPopulationId = copyFrom._syntheticPopulationId;
            // A normal copy clones the whole next chain recursively; a light copy leaves NextData
            // null. PreviousData is never copied, so a copy always starts unlinked.
            if (!copyLight && copyFrom._nextData != null)
            {
                // The cloned next item is assigned to the field directly, so its _previousData is
                // not set to this copy.
                _nextData = new GlobalVariableData(copyFrom._nextData, false);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the <see cref="RandomizeParameter" />s for the specified <paramref name="version" />
        /// </summary>
        /// <param name="version">The version of the randomize parameters to use.</param>
        /// <param name="parameters">The <see cref="RandomizeParameter" />s to use as a base.</param>
        /// <returns>
        /// The <see cref="RandomizeParameter" />s for the specified <paramref name="version" />
        /// </returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Returns a string that represents the current <see cref="GlobalVariableData"/>.
        /// </summary>
        /// <returns>A string that represents the current <see cref="GlobalVariableData"/> in the form KeyName=Value.</returns>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}={1}", _keyName, _value);
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            return new GlobalVariableData(this);
        }

        /// <summary>
        /// Clone this instance with a lighter memory footprint.
        /// </summary>
        /// <returns>GlobalVariableData.</returns>
        /// <remarks>
        /// This doesn't copy the bulk of the <see cref="NextData" />.
        /// </remarks>
        public GlobalVariableData CloneLight()
        {
            return new GlobalVariableData(this, true);
        }

        /// <summary>
        /// Writes the contents of the object to the specified binary writer (for encodeing)
        /// </summary>
        /// <param name="writer"><see cref="BinaryWriter" /></param>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            var version = Version;
            // From version 5 on the value is written with WriteVarString2, which goes with the
            // larger 1024-character value limit; versions 4 and below keep WriteVarString1 for
            // both strings.
            if (version > 4)
            {
                // The version is not repeated here because base.Write has already written it.
                WriteLightNew(writer, false);
            }
            else
            {
                WriteLightOld(writer);
            }
            BinaryFileUtility.WriteNullable(writer, _createDateUtc);
            BinaryFileUtility.WriteNullable(writer, _changeDateUtc);
            // Each field group below is written only for the versions that have it, so Read has to
            // test the same version thresholds in the same order to stay aligned with the stream.
            if (version > 1)
            {
                writer.Write(_isInstantaneous);
                writer.Write(_id);
                if (version > 2)
                {
                    BinaryFileUtility.WriteNullable(writer, _machineId);
                    if (version > 3)
                    {
                        BinaryFileUtility.WriteNullable(writer, _syntheticPopulationId);
                    }
                }
                // The next item is written for every version above 1, after any machine and
                // population identifiers, and it is written recursively with its own version
                // header.
                BinaryFileUtility.WriteObject(writer, _nextData);
            }

            // The end-of-record marker comes after the nested next data, so ReadEndOfRecord in
            // Read checks the whole record, chain included.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Writes the contents of the object with a light (very small) memory footprint to the specified binary writer (for encodeing).
        /// </summary>
        /// <param name="writer">The <see cref="BinaryWriter" />.</param>
        /// <param name="includeVersion">if set to <c>true</c>: Include the background version (background version is unused afterwards).</param>
        /// <remarks>
        /// This only writes the <see cref="KeyName"/> and <see cref="Value"/> and nothing else
        /// </remarks>
        public void WriteLightNew(BinaryWriter writer, bool includeVersion = true)
        {
            var version = Version;
            if (includeVersion)
            {
                writer.Write(version);
            }
            BinaryFileUtility.WriteVarString1(writer, _keyName);
            BinaryFileUtility.WriteVarString2(writer, _value);
        }

        /// <summary>
        ///  Writes the contents of the object with a light (very small) memory footprint to the specified binary writer (for encodeing).
        /// </summary>
        /// <param name="writer">The <see cref="BinaryWriter" />.</param>
        /// <remarks>
        /// This only writes the <see cref="KeyName"/> and <see cref="Value"/> and nothing else
        /// </remarks>
        public void WriteLightOld(BinaryWriter writer)
        {
            BinaryFileUtility.WriteVarString1(writer, _keyName);
            BinaryFileUtility.WriteVarString1(writer, _value);
        }

        /// <summary>
        /// Reads the contents of the object from the specified binary reader (for decodeing)
        /// </summary>
        /// <param name="reader"><see cref="BinaryReader" /></param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            var version = Version;
            if (version > 4)
            {
                // isFullRead is true and expectingVersionNumber is false because base.Read has
                // already consumed the version byte.
                ReadLightNew(reader, true, false);
            }
            else
            {
                ReadLightOld(reader, true);
            }
            BinaryFileUtility.ReadNullable(reader, out _createDateUtc);
            BinaryFileUtility.ReadNullable(reader, out _changeDateUtc);
            // Fields that older versions do not store are reset to their defaults first, so a
            // reused instance keeps nothing from an earlier read.
            _isInstantaneous = false;
            _id = 0;
            _machineId = null;
            _nextData = null;
            _syntheticPopulationId = null;
            if (version > 1)
            {
                _isInstantaneous = reader.ReadBoolean();
                _id = reader.ReadInt64();
                if (version > 2)
                {
                    BinaryFileUtility.ReadNullable(reader, out _machineId);
                    if (version > 3)
                    {
                        BinaryFileUtility.ReadNullable(reader, out _syntheticPopulationId);
                    }
                }
                // The next data is read recursively, and its _previousData is not set by this
                // call.
                BinaryFileUtility.ReadObject(reader, ref _nextData, false);
            }

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Reads the contents of this instance from the specified binary reader (for decodeing) with a light (very small) memory footprint.
        /// </summary>
        /// <param name="reader">The <see cref="BinaryReader"/>.</param>
        /// <param name="isFullRead">if set to <c>true</c> is NOT a light-weight-copy style read. Performing operations with a partial read can lead to unpredictable results.</param>
        /// <param name="expectingVersionNumber">if set to <c>true</c> then expect the stream to contain the version number as the first field.</param>
        /// <remarks>
        /// This only reads the <see cref="KeyName"/> and <see cref="Value"/> and nothing else
        /// </remarks>
        public void ReadLightNew(BinaryReader reader, bool isFullRead = false, bool expectingVersionNumber = true)
        {
            if (expectingVersionNumber)
            {
                var buildVersion = reader.ReadByte();
                Version = buildVersion;
            }
            _isFullRead = isFullRead;
            BinaryFileUtility.ReadVarString1(reader, ref _keyName);
            BinaryFileUtility.ReadVarString2(reader, ref _value);
        }

        /// <summary>
        /// Reads the contents of this instance from the specified binary reader (for decodeing) with a light (very small) memory footprint.
        /// </summary>
        /// <param name="reader">The <see cref="BinaryReader"/>.</param>
        /// <param name="isFullRead">if set to <c>true</c> is NOT a light-weight-copy style read. Performing operations with a partial read can lead to unpredictable results.</param>
        /// <remarks>
        /// This only reads the <see cref="KeyName"/> and <see cref="Value"/> and nothing else.
        /// Furthermore, this is a version 4 and below read.
        /// </remarks>
        public void ReadLightOld(BinaryReader reader, bool isFullRead = false)
        {
            _isFullRead = isFullRead;
            BinaryFileUtility.ReadVarString1(reader, ref _keyName);
            BinaryFileUtility.ReadVarString1(reader, ref _value);
        }

        /// <summary>
        /// Writes the contents of the object to the specified JSON object (for encodeing)
        /// </summary>
        /// <param name="writer">JSON object writer</param>
        /// <remarks>Please maintain in sync with <see cref="JsonSize"/></remarks>
        public void Write(out JsonObject writer)
        {
            // JsonSize is only the initial capacity here; for versions 4 and 5 the list grows past
            // it.
            var list = new List<JsonObject>(JsonSize);
            var version = Version;
            list.Add(new JsonObject(version));
            if (version > 4)
            {
                WriteLightNew(list, false);
            }
            else
            {
                WriteLightOld(list);
            }
            list.Add(_createDateUtc.HasValue ? new JsonObject(_createDateUtc.Value) : JsonObject.Null);
            list.Add(_changeDateUtc.HasValue ? new JsonObject(_changeDateUtc.Value) : JsonObject.Null);
            if (version > 1)
            {
                list.Add(new JsonObject(_isInstantaneous));
                list.Add(new JsonObject(_id));
                if (version > 2)
                {
                    // Null identifiers are written as 0 because a positional JSON array cannot
                    // leave a slot out; the reader turns 0 and below back into null.
                    list.Add(new JsonObject(_machineId ?? 0L));
                    if (version > 3)
                    {
                        list.Add(new JsonObject(_syntheticPopulationId ?? 0L));
                    }
                }
                // NextData is written for every version above 1, so the chain is always the last
                // element of the array.
                list.Add(JsonObject.ConvertObjectToJsonObject(_nextData));
            }
            writer = new JsonObject(list);
        }

        /// <summary>
        /// Writes the contents of the object to the specified JSON object (for encodeing) with a light (very small) memory footprint.
        /// </summary>
        /// <param name="writer">JSON object writer</param>
        /// <param name="includeVersion">if set to <c>true</c>: Include the background version (background version is unused afterwards).</param>
        /// <remarks>
        /// This doesn't write the <see cref="MachineId"/> / <see cref="SyntheticPopulationId"/> / <see cref="NextData"/>
        /// and <see cref="CountNextData"/> from the 1st <see cref="NextData"/> that heads the link-list
        /// </remarks>
        public void WriteLightNew(out JsonObject writer, bool includeVersion = true)
        {
            var list = new List<JsonObject>(2);
            WriteLightNew(list, includeVersion);
            writer = new JsonObject(list);
        }

        /// <summary>
        /// Writes the light.
        /// </summary>
        /// <param name="list">The <see cref="List{T}"/>.</param>
        /// <param name="includeVersion">if set to <c>true</c>: Include the background version (background version is unused afterwards).</param>
        /// <remarks>
        /// This doesn't write the <see cref="MachineId"/> / <see cref="SyntheticPopulationId"/> / <see cref="NextData"/>
        /// and <see cref="CountNextData"/> from the 1st <see cref="NextData"/> that heads the link-list
        /// </remarks>
        public void WriteLightNew(IList<JsonObject> list, bool includeVersion = true)
        {
            if (includeVersion)
            {
                list.Add(new JsonObject(Version));
            }
            list.Add(new JsonObject(_keyName));
            list.Add(new JsonObject(_value));
        }

        /// <summary>
        /// Writes the contents of the object to the specified JSON object (for encodeing) with a light (very small) memory footprint.
        /// </summary>
        /// <param name="writer">JSON object writer</param>
        /// <remarks>
        /// Note this this is a version 4 and below write.  Changes the <see cref="Version" />.
        /// </remarks>
        public void WriteLightOld(out JsonObject writer)
        {
            // Make sure we fit in version 4 layout no-matter-what.
            Version = (byte) Math.Min((byte)4, Version);

            var list = new List<JsonObject>(2);
            WriteLightOld(list);
            writer = new JsonObject(list);
        }

        /// <summary>
        /// Writes the contents of the object to the <paramref name="list" /> (for encodeing) with a light (very small) memory footprint.
        /// </summary>
        /// <param name="list">The <see cref="List{T}"/>.</param>
        /// <remarks>
        /// Note this this is a version 4 and below write.  Changes the <see cref="Version" />.
        /// </remarks>
        public void WriteLightOld(IList<JsonObject> list)
        {
            // Make sure we fit in version 4 layout no-matter-what.
            Version = (byte) Math.Min((byte)4, Version);
            list.Add(new JsonObject(_keyName));
            list.Add(new JsonObject(_value));
        }

        /// <summary>
        /// Initializes this instance using the specified JSON object (for decodeing)
        /// </summary>
        /// <param name="reader">JSON object reader</param>
        /// <remarks>
        /// Sets the version from the first element of the JSON array.
        /// </remarks>
        public void Read(JsonObject reader)
        {
            reader.ValidateArray(JsonSizeV1);
            var list = reader.ArrayObject;
            var index = 0;
            // The version is read from the first element before the full size is checked, because
            // JsonSize depends on Version; the first ValidateArray only makes sure that element
            // exists.
            Version = (byte) list[index++].IntegerObject;
            // JsonSize returns JsonSizeV3 for every version above 2, so the check stays at 9 even
            // when versions 4 and 5 write more elements.
            reader.ValidateArray(JsonSize);
            var version = Version;
            if (version > 4)
            {
                ReadLightNew(list, ref index, true, false);
            }
            else
            {
                ReadLightOld(list, ref index, true);
            }
            var temp = list[index++];
            if (!temp.IsNull)
            {
                _createDateUtc = temp.DateTimeObject;
            }
            else
            {
                _createDateUtc = null;
            }
            temp = list[index++];
            if (!temp.IsNull)
            {
                _changeDateUtc = temp.DateTimeObject;
            }
            else
            {
                _changeDateUtc = null;
            }
            _id = 0;
            _isInstantaneous = false;
            _machineId = null;
            _nextData = null;
            _syntheticPopulationId = null;
            if (version > 1)
            {
                _isInstantaneous = list[index++].BooleanObject;
                _id = list[index++].IntegerObject;
                if (version > 2)
                {
                    // A machine identifier of zero or less is read back as null, which mirrors the
                    // write side that emits 0 for null.
                    _machineId = (int) list[index++].IntegerObject;
                    if (_machineId <= 0)
                    {
                        _machineId = null;
                    }
                    if (version > 3)
                    {
                        // A synthetic population identifier of zero or less is read back as null,
                        // matching the 0 written for null.
                        _syntheticPopulationId = (short) list[index++].IntegerObject;
                        if (_syntheticPopulationId <= 0)
                        {
                            _syntheticPopulationId = null;
                        }
                    }
                }
                // The next item is read as a nested object, so the whole history chain is rebuilt
                // one level at a time; _previousData is not set on the nested item here.
                JsonObject.ConvertJsonObjectToObject(list[index++], ref _nextData, true);
            }
        }

        /// <summary>
        /// Initializes this instance using the specified JSON object (for decodeing) with a light (very small) memory footprint.
        /// </summary>
        /// <param name="reader">JSON object reader</param>
        /// <param name="expectingVersionNumber">if set to <c>true</c> then expect the stream to contain the version number as the first field.</param>
        /// <remarks>
        /// This only reads the <see cref="KeyName"/> and <see cref="Value"/> and nothing else
        /// </remarks>
        public void ReadLightNew(JsonObject reader, bool expectingVersionNumber = true)
        {
            // The array must hold 3 elements when the version comes first, and 2 when it does not.
            reader.ValidateArray(expectingVersionNumber ? 3 : 2);
            var list = reader.ArrayObject;
            var index = 0;
            ReadLightNew(list, ref index, false, expectingVersionNumber);
        }

        /// <summary>
        /// Reads the light new.
        /// </summary>
        /// <param name="list">The <see cref="List{T}"/>.</param>
        /// <param name="index">The index.</param>
        /// <param name="isFullRead">if set to <c>true</c> is NOT a light-weight-copy style read. Performing operations with a partial read can lead to unpredictable results.</param>
        /// <param name="expectingVersionNumber">if set to <c>true</c> then expect the stream to contain the version number as the first field.</param>
        /// <remarks>
        /// This only reads the <see cref="KeyName"/> and <see cref="Value"/> as well as optionally the version (if <paramref name="expectingVersionNumber"/> is <c>true</c>) and nothing else.
        /// </remarks>
        public void ReadLightNew(IList<JsonObject> list, ref int index, bool isFullRead = false, bool expectingVersionNumber = true)
        {
            if (expectingVersionNumber)
            {
                Version = (byte) list[index++].IntegerObject;
            }
            _isFullRead = isFullRead;
            // These go through the property setters, unlike the binary read, so trimming and the
            // length limits apply; Value's limit depends on the Version read just before.
            KeyName = list[index++].StringObject;
            Value = list[index++].StringObject;
        }

        /// <summary>
        /// Initializes this instance using the specified JSON object (for decodeing) with a light (very small) memory footprint.
        /// </summary>
        /// <param name="reader">JSON object reader</param>
        /// <remarks>
        /// This only reads the <see cref="KeyName"/> and <see cref="Value"/> and nothing else
        /// Changes <see cref="Version"/> to 4 or less.
        /// </remarks>
        public void ReadLightOld(JsonObject reader)
        {
            // The version is capped before the strings are read because the Value setter picks its
            // length limit from Version.
            if (Version > 4)
            {
                Version = 4;
            }
            reader.ValidateArray(2);
            var list = reader.ArrayObject;
            var index = 0;
            ReadLightOld(list, ref index);
        }

        /// <summary>
        /// Reads the light old.
        /// </summary>
        /// <param name="list">The <see cref="List{T}"/>.</param>
        /// <param name="index">The index.</param>
        /// <param name="isFullRead">if set to <c>true</c> is NOT a light-weight-copy style read. Performing operations with a partial read can lead to unpredictable results.</param>
        /// <remarks>
        /// This only reads the <see cref="KeyName"/> and <see cref="Value"/> and nothing else
        /// Changes <see cref="Version"/> to 4 or less.
        /// </remarks>
        public void ReadLightOld(IList<JsonObject> list, ref int index, bool isFullRead = false)
        {
            if (Version > 4)
            {
                Version = 4;
            }
            _isFullRead = isFullRead;
            KeyName = list[index++].StringObject;
            Value = list[index++].StringObject;
        }

        /// <summary>
        /// Writes the contents of the object to the specified JSON dictionary (for encodeing)
        /// </summary>
        /// <param name="writer">JSON dictionary writer</param>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            base.Write(writer);
            var json = new JsonSerializationBuilder(writer);
            // The dictionary form writes every field no matter what the version is, unlike the
            // positional array form.
            json.AddEntry(JsonKeyChangeDate, _changeDateUtc)
                .AddEntry(JsonKeyCreateDate, _createDateUtc)
                .AddEntry(JsonKeyId, _id)
                .AddEntry(JsonKeyIsInstantaneous, _isInstantaneous)
                .AddEntry(JsonKeyKeyName, _keyName)
                .AddEntry(JsonKeyMachineId, _machineId)
                .AddEntry(JsonKeyNextData, _nextData)
                .AddEntry(JsonKeySyntheticPopulationId, _syntheticPopulationId)
                .AddEntry(JsonKeyValue, _value)
                ;
        }

        /// <summary>
        /// Writes the contents of the object to the specified JSON dictionary (for encodeing) with a light (very small) memory footprint.
        /// </summary>
        /// <param name="writer">JSON dictionary writer</param>
        /// <remarks>
        /// This only writes the <see cref="KeyName"/> and <see cref="Value"/> and nothing else
        /// </remarks>
        public void WriteLight(IDictionary<string, JsonObject> writer)
        {
            var json = new JsonSerializationBuilder(writer);
            json.AddEntry(JsonKeyKeyName, _keyName).AddEntry(JsonKeyValue, _value);
        }

        /// <summary>
        /// Initializes this instance using the specified JSON dictionary (for decodeing)
        /// </summary>
        /// <param name="reader">JSON dictionary reader</param>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            base.Read(reader);
            var json = new JsonDeserializer(reader);
            _changeDateUtc = json.GetDateTimeNullable(JsonKeyChangeDate);
            _createDateUtc = json.GetDateTimeNullable(JsonKeyCreateDate);
            _id = json.GetLong(JsonKeyId);
            _isInstantaneous = json.GetBool(JsonKeyIsInstantaneous);
            // The fields are assigned directly, so trimming and length limits are skipped, and
            // _previousData is not set on the nested next data.
            _keyName = json.GetString(JsonKeyKeyName);
            _machineId = json.GetIntNullable(JsonKeyMachineId);
            _syntheticPopulationId = json.GetShortNullable(JsonKeySyntheticPopulationId);
            _value = json.GetString(JsonKeyValue);
            _nextData = json.Get<GlobalVariableData>(JsonKeyNextData);
        }

        /// <summary>
        /// Initializes this instance using the specified JSON dictionary (for decodeing) with a light (very small) memory footprint.
        /// </summary>
        /// <param name="reader">JSON dictionary reader</param>
        /// <remarks>
        /// This only reads the <see cref="KeyName"/> and <see cref="Value"/> and nothing else
        /// </remarks>
        public void ReadLight(IDictionary<string, JsonObject> reader)
        {
            var json = new JsonDeserializer(reader);
            _keyName = json.GetString(JsonKeyKeyName);
            _value = json.GetString(JsonKeyValue);
        }

        /// <summary>
        /// Gets the monitor header HTML
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns>System.String.</returns>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Table()
                .Tr()
                .Th("Key-Name")
                .Append(GetMonitorHeaderPartial(format))
                .Th("Create-Date (UTC)")
                .Th("Machine-ID")
                .Th("Synthetic-Population-ID")
                .Th("Next-Data")
                .TrEnd()
                ;
            return writer.ToString();
        }

        /// <summary>
        /// Gets the <see cref="BaseMonitoring.GetMonitorHeader" /> HTML for the first row.
        /// </summary>
        /// <param name="format">The <see cref="MonitorFormat" />.</param>
        /// <returns>Table Row HTML</returns>
        private static string GetMonitorHeaderPartial(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Th("Value")
                .Th("Test")
                .Th("Change-Date (UTC)")
                ;
            return writer.ToString();
        }

        /// <summary>
        /// Gets the monitor header HTML for a lightweight representation
        /// </summary>
        /// <param name="format">The <see cref="MonitorFormat" />.</param>
        /// <returns>System.String.</returns>
        public static string GetMonitorHeaderLight(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Table()
                .Tr()
                .Th("Key-Name")
                .Th("Value")
                .TrEnd()
                ;
            return writer.ToString();
        }

        /// <summary>
        /// Gets the monitor content for <paramref name="format" />
        /// </summary>
        /// <param name="format">The <see cref="MonitorFormat" />.</param>
        /// <returns>System.String.</returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Tr().Td(_keyName)
                .Append(GetMonitorContentPartial(format, this))
                .Td(_createDateUtc.HasValue ? DateTimeUtility.GetString(_createDateUtc.Value, DateTimeUtility.Format.MonitorShort) : "&nbsp;")
                .Td(_machineId == null ? "&nbsp;" : MonitorQuerySingleton.GetMonitorAnchor(FeederMachineJob.Instance, _machineId.Value))
                .Td(_syntheticPopulationId == null ? "&nbsp;" : MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticPopulationJob.Instance, _syntheticPopulationId.Value))
                .Td();
            // Next Data
            if (_nextData == null)
            {
                writer.Space();
            }
            else
            {
                // Make a list from the front of the line
                var data = new List<GlobalVariableData>(CountNextData);
                // Only the items after this instance are listed; this instance's own value, test
                // and change date are shown in the outer row.
                for (var item = _nextData; item != null; item = item._nextData)
                {
                    data.Add(item);
                }

                // Display the Next
                writer.Table().Tr().Append(GetMonitorHeaderPartial(format)).TrEnd();
                foreach (var item in data)
                {
                    writer.Tr().Append(GetMonitorContentPartial(format, item)).TrEnd();
                }
                writer.TableEnd();
            }

            // Table End
            writer.TdEnd().TrEnd();
            return writer.ToString();
        }

        /// <summary>
        /// Gets the content of the monitor.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="data">The data.</param>
        /// <returns>System.String.</returns>
        private static string GetMonitorContentPartial(MonitorFormat format, GlobalVariableData data)
        {
            return string.Concat(
                new HtmlWriter().Td(data._value)
                    .Td(String.Format(CultureInfo.InvariantCulture, "{0}-#{1}", data._isInstantaneous ? "instantaneous" : "scheduled", data._id))
                    .Td(data._changeDateUtc.HasValue ? DateTimeUtility.GetString(data._changeDateUtc.Value, DateTimeUtility.Format.MonitorShort) : "&nbsp;")
            );
        }

        /// <summary>
        /// Gets the monitor content for <paramref name="format" /> for a light representation
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="data">The data.</param>
        /// <returns>System.String.</returns>
        public static string GetMonitorContentLight(MonitorFormat format, GlobalVariableData data)
        {
            var writer = new HtmlWriter();
            writer.Tr().Td(data._keyName).Td(data._value).TrEnd();
            return writer.ToString();
        }

        /// <summary>
        /// Determines whether the specified <paramref name="other" /> is equals to this instance.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns><c>true</c> if the specified <paramref name="other" /> is equals to this instance; otherwise, <c>false</c>.</returns>
        /// <remarks>Unless either instance was fully read (<see cref="_isFullRead"/>), only the <see cref="KeyName"/> and <see cref="Value"/> are compared.</remarks>
        public bool Equals(GlobalVariableData other)
        {
            // If either side came from a full read, the comparison covers every field and the
            // whole next chain; two light reads compare only the key-name and the value.
            var isFullRead = _isFullRead || other._isFullRead;
            return  Equals(other, isFullRead);
        }

        /// <summary>
        /// Determines whether the specified <paramref name="other" /> is equals to this instance.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <param name="isFullRead">if set to <c>true</c> is NOT a light-weight-copy style read. Performing operations with a partial read can lead to unpredictable results.</param>
        /// <returns><c>true</c> if the specified <paramref name="other" /> is equals to this instance; otherwise, <c>false</c>.</returns>
        private bool Equals(GlobalVariableData other, bool isFullRead)
        {
            // Null dates and null identifiers compare equal to their default values, so a null
            // MachineId matches a MachineId of 0 and a null date matches DateTime.MinValue.
            return base.Equals(other) &&
                   string.Equals(_keyName, other._keyName) &&
                   string.Equals(_value, other._value) &&
                   !(isFullRead && (
                       !(_createDateUtc ?? default).Equals(other._createDateUtc ?? default) ||
                       !(_changeDateUtc ?? default).Equals(other._changeDateUtc ?? default) ||
                       !_isInstantaneous.Equals(other._isInstantaneous) ||
                       !_id.Equals(other._id) ||
                       !(_machineId ?? default).Equals(other._machineId ?? default) ||
                       !(_syntheticPopulationId ?? default).Equals(other._syntheticPopulationId ?? default) ||
                       !ObjectUtility.Equals(_nextData, other._nextData)));
        }

        /// <summary>
        /// Equalses the light.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns><c>true</c> if the specified <paramref name="other" /> is equals to this instance; otherwise, <c>false</c>.</returns>
        /// <remarks>Only the <see cref="KeyName"/> and <see cref="Value"/> are compared (this method doesn't honor <see cref="_isFullRead"/>)</remarks>
        public bool EqualsLight(GlobalVariableData other)
        {
            return string.Equals(_keyName, other._keyName) &&
                   string.Equals(_value, other._value);
        }

        /// <summary>
        /// Randomizes the contents of this instance.
        /// </summary>
        /// <param name="parameters"><see cref="RandomizeParameter" />s</param>
        [SuppressMessage("Microsoft.Usage", "CA1806")]
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear also drops NextData and PreviousData, so a randomized instance always starts
            // outside any chain.
            Clear();
            // Version is set before KeyName and Value so that the Value length limit and the
            // version-dependent branches below match it.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasDate))
            {
                _changeDateUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDateUtc);
                _createDateUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeCreateDateUtc);
            }
            KeyName = RandomizeUtility.RandomString(parameters, RandomizeKeyNameName);
            Value = RandomizeUtility.RandomString(parameters, RandomizeValue);
            var version = Version;
            if (version > 1)
            {
                _isInstantaneous = RandomizeUtility.RandomBoolean(parameters, RandomizeIsInstantaneous);
                _id = RandomizeUtility.RandomLong(parameters, RandomizeId);
                if (version > 2)
                {
                    // The choice list weights 0 at 4 out of 8, and every result of zero or less
                    // turns into null, so about half of the random values have no machine
                    // identifier.
                    _machineId = RandomizeUtility.RandomInt(parameters, RandomizeMachineId);
                    if (_machineId <= 0)
                    {
                        _machineId = null;
                    }
                    if (version > 3)
                    {
                        _syntheticPopulationId = RandomizeUtility.RandomShort(parameters, RandomizeSyntheticPopulationId);
                        if (_syntheticPopulationId <= 0)
                        {
                            _syntheticPopulationId = null;
                        }
                    }
                }
                // Nesting stops once the chain behind this instance reaches MaxNextData items;
                // RandomizeHasNextData weights the choice 1 in 3, so chains usually stay short.
                if (CountPreviousData < MaxNextData && RandomizeUtility.RandomBoolean(parameters, RandomizeHasNextData))
                {
                    // The NextData setter links the new item back to this one, so the
                    // CountPreviousData check can work one level down during the nested randomize.
                    NextData = RandomizeUtility.RandomizeObject<GlobalVariableData>(parameters);
                }
            }
        }

        /// <summary>
        /// Randomizes the light.
        /// </summary>
        /// <param name="parameters">The <see cref="RandomizeParameter" />s.</param>
        /// <remarks>Doesn't alter <see cref="Version"/>.</remarks>
        public void RandomizeLight(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear drops both chain links and every field, while Version keeps its current value.
            Clear();
            KeyName = RandomizeUtility.RandomString(parameters, RandomizeKeyNameName);
            Value = RandomizeUtility.RandomString(parameters, RandomizeValue);
        }

        /// <summary>
        /// Validates the versioned class
        /// </summary>
        public override void ValidateVersion()
        {
            base.ValidateVersion();
            // The version check goes recursively down the whole next chain.
            _nextData?.ValidateVersion();
        }

        /// <summary>
        /// Clears subset of properties and fields back to a post-constructor state.
        /// </summary>
        /// <remarks>
        /// Only effect infromation <i>within</i> this instance of <see cref="GlobalVariableData" />. Meaning,
        /// other overlaying <see cref="GlobalVariableData"/>s that are related via the <see cref="PreviousData"/>
        /// and <see cref="NextData"/> will remain intact.
        /// <para>
        /// Unlike <see cref="BaseData.Reset" />, semantics are not to clear out all properties.
        /// Cleared out properties include <see cref="CreateDateUtc"/>, <see cref="ChangeDateUtc"/>,
        /// <see cref="Id"/>, <see cref="IsInstantaneous"/>, <see cref="KeyName"/>, <see cref="MachineId"/>,
        /// <see cref="NextData"/>, <see cref="PreviousData"/>, <see cref="SyntheticPopulationId"/>, and <see cref="Value"/>.
        /// </para>
        /// </remarks>
        public void Clear()
        {
            _createDateUtc = null;
            _changeDateUtc = null;
            _id = 0;
            _isInstantaneous = false;
            _keyName = null;
            _machineId = null;
            _nextData = null;
            // Only this instance's links are cleared; the former neighbours still hold their
            // references to it.
            _previousData = null;
            _syntheticPopulationId = null;
            _value = null;
        }

        /// <summary>
        /// Removes the next data beyond the maximum number of next data allowed.
        /// </summary>
        /// <returns>
        /// <c>true</c> if oldest data was removed, <c>false</c> otherwise.
        /// </returns>
        public bool RemoveOldestData()
        {
            var hasChanged = false;
            var count = 0;
            var previous = this;
            // The count starts at the first next item, so this instance is not counted; with
            // MaxNextData at 5, the chain is cut when the sixth next item is reached and five are
            // kept behind this instance.
            for (var current = _nextData; current != null; previous = current, current = current._nextData)
            {
                if (++count > MaxNextData)
                {
                    hasChanged = true;
                    // Stepping back to the predecessor of the first surplus item lets the NextData
                    // setter cut the chain there, which drops the surplus item and everything
                    // after it in one step.
                    current = previous;
                    // This should NEVER get here
                    if (current == null)
                    {
                        break;
                    }
                    // Only the forward link is cut; the dropped item keeps its own _previousData
                    // reference, so it must not be used as if it were still detached.
                    current.NextData = null;
                    // The chain is cut at most once per call, so a single call always leaves at
                    // most MaxNextData next items.
                    break;
                }
            }
            return hasChanged;
        }

        #endregion
    }
}
