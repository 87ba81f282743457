/*
 * Holds a compact, versioned snapshot of one drive: its letter, free bytes, total size and type.
 * It is filled from a DriveInfo through SetMembers, or generated by Randomize for tests. The
 * letter and the free and total byte counts travel both as data contract members and through the
 * binary Write/Read pair, which must keep the same field order after the base version data. An
 * HTML monitor view renders one table row per drive, with the percentage of free space derived
 * from the two byte counts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;

namespace MivoRia.Common.FileSystem {
    [DataContract(Namespace="mivoria.com")]
    public class FlyweightDriveInfo : MivoRia.Common.Core.IO.BaseVersionedData, IComparable<FlyweightDriveInfo>, 
            IEquatable<FlyweightDriveInfo>, IRandomize {
        
        public const byte CurrentVersionValue = 1;
        
        public const string ClassName = "FlyweightDriveInfo";
        
        public const string RandomizeAvailableBytesKey = "FlyweightDriveInfo.AvailableBytes";
        
        public const string RandomizeCapacityBytesKey = "FlyweightDriveInfo.CapacityBytes";
        
        public const string RandomizeDriveLetterKey = "FlyweightDriveInfo.DriveLetter";

        public const string RandomizeVersionKey = "FlyweightDriveInfo.Version";

        private char _driveLetter;

        private long _availableBytes;

        private long _capacityBytes;
        
        /// <summary>
        /// Percentage range for free space: Randomize multiplies the capacity by the drawn value
        /// and divides by 100, rather than drawing a byte count directly.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAvailableBytes = new RandomizeParameter(RandomizeAvailableBytesKey, 1, 100);
        
        /// <summary>
        /// Capacity range in decimal gigabytes, from 50,000,000,000 to 250,000,000,000 bytes.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCapacityBytes = new RandomizeParameter(RandomizeCapacityBytesKey, (50L*1000L*1000L*1000L), (250L*1000L*1000L*1000L));

        /// <summary>
        /// Candidate letters; Randomize takes the first character of the drawn string.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDriveLetter = new RandomizeParameter(RandomizeDriveLetterKey, "c", "e", "f", "g");

        /// <summary>
        /// Built with CurrentVersionValue as its only value, as the source for randomized versions.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (long)CurrentVersionValue);

        #region Public properties

        [DataMember]
        public long AvailableBytes {
            get { return _availableBytes; }
            set { _availableBytes = value; }
        }
        
        public double AvailablePercentage {
            get {
                // A zero or negative capacity yields 0 instead of dividing by zero; for example,
                // 25,000,000,000 free of 100,000,000,000 gives 25.
                if (_capacityBytes <= 0) {
                    return 0;
                } else {
                    return ((double) 100 * _availableBytes / _capacityBytes);
                }
            }
        }

        [DataMember]
        public long CapacityBytes {
            get { return _capacityBytes; }
            set { _capacityBytes = value; }
        }

        [DataMember]
        public char DriveLetter {
            get { return _driveLetter; }
            // Stores the upper-case form of the first character, so 'c' is kept as 'C'; ordering,
            // hashing and both Equals overloads read this stored letter.
            set { _driveLetter = value.ToString().ToUpperInvariant()[0]; }
        }

        /// <summary>
        /// Not a data member and not written by Write, so it keeps its default after
        /// deserialization or Read.
        /// </summary>
        public DriveType DriveTypeValue { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;
        #endregion

        #region Public constructors

        public FlyweightDriveInfo() {
        }

        public FlyweightDriveInfo(DriveInfo driveInfo) {
            SetMembers(driveInfo);
        }
        #endregion

        #region Public methods
        public static int CompareByLastWriteTimeUtc(FlyweightDriveInfo value1, FlyweightDriveInfo value2) {
            return (value1._driveLetter.CompareTo(value2.DriveLetter));
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
            // Delegates to the shared utility, passing this class's current version and version
            // key.
            return (RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey));
        }

        public override string ToString() {
            return (_driveLetter.ToString());
        }
        #endregion

        #region IComparable ...
        public override int GetHashCode() {
            return (_driveLetter.GetHashCode());
        }

        public override bool Equals(object obj) {
            // Compares the letter with obj.ToString() ignoring case, so any object whose string
            // form is that letter counts as equal; the typed Equals below also compares the byte
            // counts and base data.
            return (obj != null && _driveLetter.ToString().Equals(obj.ToString(), StringComparison.InvariantCultureIgnoreCase));
        }
        #endregion

        #region IComparable<FlyweightDriveInfo> Members
        public int CompareTo(FlyweightDriveInfo other) {
            return (_driveLetter.CompareTo(other._driveLetter));
        }
        #endregion

        #region IPersist Members
        /// <summary>
        /// Field order here must match Read exactly, after the base class writes its own data.
        /// </summary>
        public override void Write(BinaryWriter writer) {
            base.Write(writer);

            writer.Write(_driveLetter);
            writer.Write(_availableBytes);
            writer.Write(_capacityBytes);
        }

        public override void Read(BinaryReader reader) {
            base.Read(reader);

            // Reads in the same order Write used; a mismatch would shift every following value.
            _driveLetter = reader.ReadChar();
            _availableBytes = reader.ReadInt64();
            _capacityBytes = reader.ReadInt64();
        }
        #endregion

        #region IMonitor Members
        public override string GetMonitorHeader(MonitorFormat format) {
            var writer = new HtmlWriter();

            // Opens the table and a header row whose five columns match the cells written by
            // GetMonitorContent.
            writer.Table().Tr()
                .Th("Drive<br/>Letter")
                .Th("Drive<br/>Type")
                .Th("Available<br/>[%]")
                .Th("Available<br/>Bytes")
                .Th("Capacity<br/>Bytes")
                .TrEnd();

            return (writer.ToString());
        }

        public override string GetMonitorContent(MonitorFormat format) {
            var writer = new HtmlWriter();

            // Builds one row in which the letter links to the relative queryfiles page with a path
            // such as "C:". Numbers use the invariant culture: the percentage has two decimals and
            // the byte counts have group separators.
            writer.Tr()
                .Td().Center().Anchor(string.Format("./queryfiles?path={0}:", _driveLetter), _driveLetter).CenterEnd().TdEnd()
                .Td(DriveTypeValue)
                .Td(AvailablePercentage.ToString("f2", CultureInfo.InvariantCulture), "right")
                .Td(_availableBytes.ToString("n0", CultureInfo.InvariantCulture), "right")
                .Td(_capacityBytes.ToString("n0", CultureInfo.InvariantCulture), "right")
                .TrEnd();
            
            return(writer.ToString());
        }
        #endregion

        #region IEquatable<FlyweightDriveInfo> Members
        public bool Equals(FlyweightDriveInfo other) {
            return (base.Equals(other) && _driveLetter.Equals(other._driveLetter) && _availableBytes.Equals(other._availableBytes) && _capacityBytes.Equals(other._capacityBytes));
        }
        #endregion

        #region IRandomize Members
        public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            // Version is drawn first, then the letter and the capacity; free bytes depend on
            // capacity, so capacity must be set before them.
            base.Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _driveLetter = RandomizeUtility.RandomString(parameters, RandomizeDriveLetter)[0];
            _capacityBytes = RandomizeUtility.RandomLong(parameters, RandomizeCapacityBytes);

            var randomPercent = RandomizeUtility.RandomDouble(parameters, RandomizeAvailableBytes);
            // For example, a capacity of 200,000,000,000 and a drawn 30 give 60,000,000,000 free
            // bytes, rounded to the nearest byte.
            _availableBytes = (long) Math.Round(((double) _capacityBytes) * randomPercent / 100);
        }
        #endregion

        #region Public methods
        public void SetMembers(DriveInfo driveInfo) {
            DriveTypeValue = driveInfo.DriveType;
            // Name is a root such as "C:\", whose first character becomes the letter.
            _driveLetter = driveInfo.Name.ToUpperInvariant()[0];
            // Uses total free space rather than the quota-aware AvailableFreeSpace, and TotalSize
            // as capacity; these DriveInfo properties throw when the drive is not ready.
            _availableBytes = driveInfo.TotalFreeSpace;
            _capacityBytes = driveInfo.TotalSize;
        }
        #endregion
    }
}
