using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using static MivoRia.Common.Core.Configuration.ConfigParameter;

namespace MivoRia.Common.Server.Monitor
{
    /// <summary>
    /// This is a data-structure class for drive information, such as <i>used disk space</i>.<br />
    ///
    /// NOTE: This should be serialized/deserialized via 'MivoRia.Common.Core.IO.FileVersionedData' methods, since it has versioning.
    /// </summary>
    public class MonitorDriveDeviceData : BaseVersionedData, ICloneable, IComparable<MonitorDriveDeviceData>, IEquatable<MonitorDriveDeviceData>, IJsonReaderWriter, IRandomize
    {
        #region Randomize Stuff

        /// <summary>
        /// Free space and size are both drawn independently from 1 to 10, so random data may have
        /// free space greater than size and a negative used space.
        /// </summary>
        private static readonly RandomizeParameter
            RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, RandomizeStringCase.MixedCase, 8, 24),
            RandomizeTotalFreeSpace = new RandomizeParameter(RandomizeTotalFreeSpaceKey, 1, 10),
            RandomizeTotalSize = new RandomizeParameter(RandomizeTotalSizeKey, 1, 10),
            RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 1);

        /// <summary>
        /// These keys name the entries in a randomize parameter dictionary; renaming them orphans
        /// stored parameter sets.
        /// </summary>
        public const string
            ClassName = "MonitorDriveDeviceData",
            RandomizeNameKey = "MonitorDriveDeviceData.Name",
            RandomizeTotalFreeSpaceKey = "MonitorDriveDeviceData.TotalFreeSpace",
            RandomizeTotalSizeKey = "MonitorDriveDeviceData.TotalSize",
            RandomizeVersionKey = "MonitorDriveDeviceData.Version";

        /// <summary>
        /// Written as the first element of the JSON array and by the base class in binary form;
        /// bump it when the layout changes.
        /// </summary>
        public const byte CurrentVersionValue = 1;
        /// <summary>
        /// The number of JSON array entries: version, name, free space and size, in that order.
        /// </summary>
        private const int JsonSizeV1 = 4;

        #endregion Randomize Stuff

        #region Data Storage

        private long _totalFreeSpace;
        private long _totalSize;
        private string _name;

        #endregion Data Storage

        #region Properties

        /// <remarks>
        /// The percentage returned to consumers is the percentage <i>available</i>, not used.
        /// </remarks>
        public double AvailPercentage
        {
            get
            {
                // Computed from the stored raw values; both stay 0 until the drive has been read
                // while ready.
                return MathUtility.GetPercentage(_totalFreeSpace, _totalSize);
            }
        }

        public double UsedPercentage
        {
            get
            {
                // Uses size minus free space, so this and AvailPercentage describe the same two
                // byte counts.
                return MathUtility.GetPercentage(TotalUsedSpace, _totalSize);
            }
        }

        public long TotalFreeSpace
        {
            get
            {
                return _totalFreeSpace;
            }
            set
            {
                _totalFreeSpace = value;
            }
        }

        /// <summary>
        /// This property is computed via 'TotalSize - TotalFreeSpace'.
        /// </summary>
        public long TotalUsedSpace
        {
            get
            {
                // With size 500 and free space 120, used space is 380.
                return _totalSize - _totalFreeSpace;
            }
        }

        /// <remarks>
        /// This value is used to determine the percentage of
        /// disk space (e.g. = TotalFreeSpace / TotalSize).
        /// </remarks>
        public long TotalSize
        {
            get
            {
                return _totalSize;
            }
            set
            {
                _totalSize = value;
            }
        }

        /// <remarks>
        /// Something like 'C:\' or '/usr/'.
        /// </remarks>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Unlike Update, Read and the copy constructor, which assign _name directly, this
                // setter goes through SetMember, with no practical length limit.
                SetMember(ref _name, value, maxLength: int.MaxValue, RandomizeNameKey);
            }
        }

        /// <summary>
        /// This property is computed via 'GetDriveNameToDisplay'.
        /// </summary>
        public string NameToDisplay
        {
            get
            {
                return GetDriveNameToDisplay(_name);
            }
        }

        /// <summary>
        /// This property is computed via <i>Name[0]</i>.
        /// </summary>
        public char NameLetter
        {
            get
            {
                // Throws if the name is null or empty.
                return _name[0];
            }
        }

        /// <summary>
        /// Get the current version used by this container class.<br />
        /// Each time that this container format is changed, increment this value - and be sure to test reading/writing with 'Read'/'Write' methods properly!
        /// </summary>
        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        #endregion Properties

        /// <summary>
        /// Default constructor with no initial parameters.
        /// </summary>
        public MonitorDriveDeviceData()
        { }

        /// <remarks>
        /// Calls 'Update'.
        /// </remarks>
        public MonitorDriveDeviceData(DriveInfo drive)
        {
            // If the drive is not ready, only the name is set and both sizes stay 0.
            Update(drive);
        }

        /// <summary>
        /// Copy constructor from existing data.
        /// </summary>
        public MonitorDriveDeviceData(MonitorDriveDeviceData copyFrom)
            : base(copyFrom)
        {
            // Copies the fields directly, so the name is not checked against the setter's length
            // limit.
            _name = copyFrom._name;
            _totalFreeSpace = copyFrom._totalFreeSpace;
            _totalSize = copyFrom._totalSize;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public static string GetDriveNameToDisplay(string name)
        {
            var ret = name;
            // For example, "C:\" becomes "C"; "/usr/" and names shorter than two characters are
            // returned unchanged.
            if (1 < (ret?.Length ?? 0) && ret[1].Equals(':')) ret = $"{name[0]}";
            return ret;
        }

        #region Interface Methods (ICloneable, ISerializable, IComparable, IEquatable)

        public object Clone()
        {
            return new MonitorDriveDeviceData(this);
        }

        /// <summary>
        /// Compares the values of this object with other 'MonitorDriveDeviceData' of this instance and returns an
        /// integer that indicates whether the value has precedes, occurs in the same position, or follows the other
        /// object in the sort order.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public int CompareTo(MonitorDriveDeviceData other)
        {
            // Sorts by name without regard to case, so "c:\" and "C:\" compare as equal here,
            // while Equals compares names with case.
            var ret = string.Compare(_name, other._name, StringComparison.OrdinalIgnoreCase);
            return ret;
        }

        #endregion Interface Methods (ICloneable, ISerializable, IComparable, IEquatable)

        #region Reader/Writer Methods

        /// <summary>
        /// Write this class to the data stream.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // The field order here (name, free space, size) must match Read exactly.
            BinaryFileUtility.WriteVarString1(writer, _name);

            writer.Write(_totalFreeSpace);
            writer.Write(_totalSize);
        }

        /// <summary>
        /// Read this class from the data stream.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            BinaryFileUtility.ReadVarString1(reader, ref _name);

            // Read back in the same order they were written: free space first, then size.
            _totalFreeSpace = reader.ReadInt64();
            _totalSize = reader.ReadInt64();
        }

        /// <summary>
        /// Write this class to the data stream.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            var listArray = new List<JsonObject>(JsonSizeV1);

            // The version is stored as a long, because JSON integer entries are 64-bit.
            listArray.Add(new JsonObject((long)Version));

            listArray.Add(new JsonObject(_name));
            listArray.Add(new JsonObject(_totalFreeSpace));
            listArray.Add(new JsonObject(_totalSize));

            writer = new JsonObject(listArray);
        }

        /// <summary>
        /// Read this class from the data stream.
        /// </summary>
        public void Read(JsonObject reader)
        {
            // Rejects an array that does not have exactly the expected number of entries before
            // anything is assigned.
            reader.ValidateArray(JsonSizeV1);
            var listArray = reader.ArrayObject;
            var i = 0;

            // The cast keeps only the low byte, so the version must be 0 to 255.
            Version = (byte)listArray[i++].IntegerObject;
            // Assigned through the setter, unlike the binary Read.
            Name = listArray[i++].StringObject;

            _totalFreeSpace = listArray[i++].IntegerObject;
            _totalSize = listArray[i++].IntegerObject;
        }

        #endregion Reader/Writer Methods

        public override string GetMonitorHeader(MonitorFormat format)
        {
            var ret = new HtmlWriter(128);
            ret.Th("Drive")
               .Th("Available Disk Space")
               .Th("Used Disk Space");
            return ret.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var ret = new HtmlWriter(128);
            // Three cells, which must match the three header cells from GetMonitorHeader.
            ret.Td(_name)
               .Td()
               .Nobr(string.Format(CultureInfo.InvariantCulture, "{0:n0} ({1:f2}% available)", _totalFreeSpace, AvailPercentage))
               .TdEnd()
               .Td()
               .Nobr(string.Format(CultureInfo.InvariantCulture, "{0:n0} ({1:f2}% used)", TotalUsedSpace, UsedPercentage))
               .TdEnd();

            return ret.ToString();
        }

        public bool Equals(MonitorDriveDeviceData other)
        {
            var ret = base.Equals(other)
                      && _totalFreeSpace.Equals(other._totalFreeSpace)
                      && _totalSize.Equals(other._totalSize)
                      && string.Equals(_name, other._name);

            return ret;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            _totalFreeSpace = RandomizeUtility.RandomLong(parameters, RandomizeTotalFreeSpace);
            _totalSize = RandomizeUtility.RandomLong(parameters, RandomizeTotalSize);

            Name = RandomizeUtility.RandomString(parameters, RandomizeName);
        }

        public void Update(DriveInfo drive)
        // Only populate the size info if the drive is ready (otherwise it is not valid); the name is always copied.
        {
            // A drive that is not ready keeps its previous sizes (0 for a new object) while its
            // name is updated.
            if (drive.IsReady)
            {
                _totalSize = drive.TotalSize;
                _totalFreeSpace = drive.TotalFreeSpace;
            }

            _name = drive.Name;
        }
    }
}
