/*
 * Compact, serializable snapshot of one drive: its letter, free bytes and total bytes, filled from
 * a DriveInfo, by Randomize or by Read. It has a data-contract form and a hand-written binary
 * form, and Write and Read must keep the same field order. It renders itself as an HTML table row
 * for monitor pages, and its ordering and hashing use only the drive letter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;

using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

#nullable disable

namespace MivoRia.Common.FileSystem
{
    [DataContract(Namespace = "contracts.example")]
    public class FlyweightDriveInfo : BaseVersionedData, IComparable<FlyweightDriveInfo>, IEquatable<FlyweightDriveInfo>, IRandomize
    {
        public const byte CurrentVersionValue = 1;
        public const string RandomizeAvailableBytesKey = "FlyweightDriveInfo.AvailableBytes";
        public const string RandomizeCapacityBytesKey = "FlyweightDriveInfo.CapacityBytes";
        public const string RandomizeDriveLetterKey = "FlyweightDriveInfo.DriveLetter";
        public const string RandomizeVersionKey = "FlyweightDriveInfo.Version";

        /// <summary>
        /// Randomize reads this range as a percentage of capacity, not as a byte count.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAvailableBytes = new RandomizeParameter(RandomizeAvailableBytesKey,
            1L, 100L);

        private static readonly RandomizeParameter RandomizeCapacityBytes = new RandomizeParameter(RandomizeCapacityBytesKey,
            50000000000L, 250000000000L);

        private static readonly RandomizeParameter RandomizeDriveLetter = new RandomizeParameter(RandomizeDriveLetterKey,
            new string[] { "c", "e", "f", "g" });

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey,
            new long[] { CurrentVersionValue });

        private char _driveLetter;
        private long _availableBytes;
        private long _capacityBytes;

        [DataMember]
        public long AvailableBytes { get { return _availableBytes; } set { _availableBytes = value; } }

        /// <summary>
        /// Free space as a percentage: 50,000,000,000 free of 200,000,000,000 gives 25.0. A zero or
        /// negative capacity returns 0 instead of dividing.
        /// </summary>
        public double AvailablePercentage
        {
            get
            {
                if (0 >= _capacityBytes)
                {
                    return 0;
                }

                return 100.0 * _availableBytes / _capacityBytes;
            }
        }

        [DataMember]
        public long CapacityBytes { get { return _capacityBytes; } set { _capacityBytes = value; } }

        /// <summary>
        /// The setter upper-cases the letter, so 'c' is stored as 'C'.
        /// </summary>
        [DataMember]
        public char DriveLetter { get { return _driveLetter; } set { _driveLetter = value.ToString().ToUpperInvariant()[0]; } }

        public override byte CurrentVersion { get { return CurrentVersionValue; } }

        public FlyweightDriveInfo()
        { }

        public FlyweightDriveInfo(DriveInfo driveInfo)
        {
            this.SetMembers(driveInfo);
        }

        /// <summary>
        /// Orders by drive letter only and fits the Comparison delegate signature.
        /// </summary>
        public static int CompareByLastWriteTimeUtc(FlyweightDriveInfo value1, FlyweightDriveInfo value2)
        {
            int coValue = value1._driveLetter.CompareTo(value2.DriveLetter);
            return coValue;
        }

        /// <summary>
        /// Get the specific version randomize parameters for this class.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, FlyweightDriveInfo.CurrentVersionValue,
                RandomizeVersionKey);
        }

        public override string ToString()
        {
            return _driveLetter.ToString();
        }

        public override int GetHashCode()
        {
            return _driveLetter.GetHashCode();
        }

        /// <summary>
        /// Matches only on the letter text, case-insensitively, against obj.ToString(), so a string
        /// "c" equals drive C. The typed Equals below also compares version data and byte counts.
        /// </summary>
        public override bool Equals(object obj)
        {
            return _driveLetter.ToString().Equals(obj.ToString(), StringComparison.InvariantCultureIgnoreCase);
        }

        public int CompareTo(FlyweightDriveInfo other)
        {
            return _driveLetter.CompareTo(other._driveLetter);
        }

        /// <summary>
        /// The field order here must match Read: base data, letter, free bytes, then capacity.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(_driveLetter);
            writer.Write(_availableBytes);
            writer.Write(_capacityBytes);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            _driveLetter = reader.ReadChar();
            _availableBytes = reader.ReadInt64();
            _capacityBytes = reader.ReadInt64();
        }

        /// <summary>
        /// Get the html header formatted table row.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter html = new HtmlWriter();

            html.Table().Tr().Th("Drive-Letter").Th("Available (%)").Th("Available-Bytes").Th("Capacity-Bytes").TrEnd();

            return html.ToString();
        }

        /// <summary>
        /// Get the html content formatted table row.
        /// </summary>
        public override String GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter html = new HtmlWriter();

            html.Tr();
            // The letter links to the queryfiles page with the drive root as its path, for example
            // path=C:.
            html.Td().Center().Anchor(string.Format(CultureInfo.InvariantCulture, "./queryfiles?path={0}:", _driveLetter), _driveLetter).CenterEnd().TdEnd();
            // Writes the percentage with two decimals and the byte counts with thousands
            // separators, all in invariant culture.
            html.Td(AvailablePercentage.ToString("f2", CultureInfo.InvariantCulture), "right").Td(_availableBytes.ToString("n0", CultureInfo.InvariantCulture), "right").Td(_capacityBytes.ToString("n0", CultureInfo.InvariantCulture), "right").TrEnd();

            return html.ToString();
        }

        public bool Equals(FlyweightDriveInfo other)
        {
            bool isEqual = base.Equals((BaseVersionedData)other) && _driveLetter.Equals(other._driveLetter)
                && _availableBytes.Equals(other._availableBytes) && (_capacityBytes.Equals(other._capacityBytes));

            return isEqual;
        }

        /// <summary>
        /// Picks the version, letter and capacity, then derives free bytes from a percentage; for
        /// example, capacity 200,000,000,000 at 25 percent gives 50,000,000,000.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            this.Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            this._driveLetter = RandomizeUtility.RandomString(parameters, RandomizeDriveLetter)[0];
            this._capacityBytes = RandomizeUtility.RandomLong(parameters, RandomizeCapacityBytes);
            double percentAvailable = RandomizeUtility.RandomDouble(parameters, RandomizeAvailableBytes);
            this._availableBytes = (long)Math.Round((_capacityBytes * percentAvailable) / 100.0);
        }

        /// <summary>
        /// Takes the letter from the upper-cased first character of the drive name, so c:\ gives C.
        /// </summary>
        public void SetMembers(DriveInfo driveInfo)
        {
            _driveLetter = driveInfo.Name.ToUpperInvariant()[0];
            this._availableBytes = driveInfo.TotalFreeSpace;
            this._capacityBytes = driveInfo.TotalSize;
        }

    }
}
#nullable restore
