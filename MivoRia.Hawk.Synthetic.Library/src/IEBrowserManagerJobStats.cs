/*
 * Holds one snapshot of statistics about a browser manager job's processes: counts of new,
 * restarted, shut down and killed processes plus total memory and CPU. It persists that snapshot
 * as a versioned binary record. Write and Read must keep the same field order, and the Version on
 * the base class decides whether the trailing killed-process and unconfirmed counts are present:
 * version 1 has neither, 2 adds the first, and 3 adds both. GetMonitorHeader and GetMonitorContent
 * render a matching HTML header and row. Randomize fills every field from keyed parameters under
 * the same version rules, and instances sort by timestamp.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

#endregion using directives

namespace MivoRia.Hawk.Synthetic.Library {
    #region IEBrowserManagerJobStats class

    /// <summary>
    /// IEBrowserManagerJobStats.
    /// </summary>
    public class IEBrowserManagerJobStats : BaseVersionedData, IComparable<IEBrowserManagerJobStats>, IEquatable<IEBrowserManagerJobStats>, IRandomize {
        /// <summary>
        /// Counts are single bytes, so each holds 0 to 255 and takes one byte on disk.
        /// </summary>
        private byte _countExceptions;
        private byte _countKilledIExploreProcesses;
        private byte _countNew;
        private byte _countNewUnconfirmed;
        private byte _countNewDiscovered;
        private byte _countNewUnknown;
        private byte _countRestarts;
        private byte _countShutdowns;
        private byte _countShutdownsForced;
        private byte _maxCpuUsageTriggerInstanceCounter;
        private byte _maxCpuUsageTriggerTotalCounter;
        private byte _totalProcesses;
        /// <summary>
        /// The only key CompareTo uses, and the first field written after the base data.
        /// </summary>
        private DateTime _timestampUtc;
        /// <summary>
        /// Stored as a four-byte float and shown with two decimals.
        /// </summary>
        private float _totalProcessesCpuUsage;
        /// <summary>
        /// Stored as an eight-byte integer and shown with thousands separators.
        /// </summary>
        private long _totalProcessesMemoryUsage;

        public byte CountExceptions {
            get { return (_countExceptions); }
            set { _countExceptions = value; }
        }

        public byte CountKilledIExploreProcesses {
            get { return (_countKilledIExploreProcesses); }
            set { _countKilledIExploreProcesses = value; }
        }

        public byte CountNew {
            get { return (_countNew); }
            set { _countNew = value; }
        }

        public byte CountNewDiscovered {
            get { return (_countNewDiscovered); }
            set { _countNewDiscovered = value; }
        }

        public byte CountNewUnconfirmed {
            get { return (_countNewUnconfirmed); }
            set { _countNewUnconfirmed = value; }
        }

        public byte CountNewUnknown {
            get { return (_countNewUnknown); }
            set { _countNewUnknown = value; }
        }

        public byte CountRestarts {
            get { return (_countRestarts); }
            set { _countRestarts = value; }
        }

        public byte CountShutdowns {
            get { return (_countShutdowns); }
            set { _countShutdowns = value; }
        }

        public byte CountShutdownsForced {
            get { return (_countShutdownsForced); }
            set { _countShutdownsForced = value; }
        }

        public byte MaxCpuUsageTriggerInstanceCounter {
            get { return (_maxCpuUsageTriggerInstanceCounter); }
            set { _maxCpuUsageTriggerInstanceCounter = value; }
        }

        public byte MaxCpuUsageTriggerTotalCounter {
            get { return (_maxCpuUsageTriggerTotalCounter); }
            set { _maxCpuUsageTriggerTotalCounter = value; }
        }

        public DateTime TimestampUtc {
            get { return (_timestampUtc); }
            set { _timestampUtc = value; }
        }

        public byte TotalProcesses {
            get { return (_totalProcesses); }
            set { _totalProcesses = value; }
        }

        public float TotalProcessesCpuUsage {
            get { return (_totalProcessesCpuUsage); }
            set { _totalProcessesCpuUsage = value; }
        }

        public long TotalProcessesMemoryUsage {
            get { return (_totalProcessesMemoryUsage); }
            set { _totalProcessesMemoryUsage = value; }
        }

        #region Randomize version

        /// <summary>
        /// Each parameter pairs one of the public key constants below with its generation settings.
        /// The initializers can refer to constants declared further down because constants are
        /// compile-time values. The version parameter is built from CurrentVersionValue.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeCountExceptions = new RandomizeParameter(RandomizeCountExceptionsKey, 1, 10);
        private static readonly RandomizeParameter RandomizeCountKilledIExploreProcesses = new RandomizeParameter(RandomizeCountKilledIExploreProcessesKey, 0, 0, 0, 1, 2, 3);
        private static readonly RandomizeParameter RandomizeCountNew = new RandomizeParameter(RandomizeCountNewKey, 1, 10);
        private static readonly RandomizeParameter RandomizeCountNewUnconfirmed = new RandomizeParameter(RandomizeCountNewUnconfirmedKey, 1, 5);
        private static readonly RandomizeParameter RandomizeCountNewDiscovered = new RandomizeParameter(RandomizeCountNewDiscoveredKey, 1, 10);
        private static readonly RandomizeParameter RandomizeCountNewUnknown = new RandomizeParameter(RandomizeCountNewUnknownKey, 1, 10);
        private static readonly RandomizeParameter RandomizeCountRestarts = new RandomizeParameter(RandomizeCountRestartsKey, 1, 10);
        private static readonly RandomizeParameter RandomizeCountShutdowns = new RandomizeParameter(RandomizeCountShutdownsKey, 1, 10);
        private static readonly RandomizeParameter RandomizeCountShutdownsForced = new RandomizeParameter(RandomizeCountShutdownsForcedKey, 1, 10);
        private static readonly RandomizeParameter RandomizeMaxCpuUsageTriggerInstanceCounter = new RandomizeParameter(RandomizeMaxCpuUsageTriggerInstanceCounterKey, 1, 10);
        private static readonly RandomizeParameter RandomizeMaxCpuUsageTriggerTotalCounter = new RandomizeParameter(RandomizeMaxCpuUsageTriggerTotalCounterKey, 1, 10);
        private static readonly RandomizeParameter RandomizeTimestampUtc = new RandomizeParameter(RandomizeTimestampUtcKey, 1, 100);
        private static readonly RandomizeParameter RandomizeTotalProcesses = new RandomizeParameter(RandomizeTotalProcessesKey, 1, 10);
        private static readonly RandomizeParameter RandomizeTotalProcessesCpuUsage = new RandomizeParameter(RandomizeTotalProcessesCpuUsageKey, 1, 10);
        private static readonly RandomizeParameter RandomizeTotalProcessesMemoryUsage = new RandomizeParameter(RandomizeTotalProcessesMemoryUsageKey, 1, 10);

        /// <summary>
        /// Each key is the class name, a dot and the property name. Randomize and
        /// GetVersionParameters use these keys for entries in the parameter dictionary.
        /// </summary>
        public const string RandomizeVersionKey = "IEBrowserManagerJobStats.Version";
        public const string RandomizeCountExceptionsKey = "IEBrowserManagerJobStats.CountExceptions";
        public const string RandomizeCountKilledIExploreProcessesKey = "IEBrowserManagerJobStats.CountKilledIExploreProcesses";
        public const string RandomizeCountNewDiscoveredKey = "IEBrowserManagerJobStats.CountNewDiscovered";
        public const string RandomizeCountNewKey = "IEBrowserManagerJobStats.CountNew";
        public const string RandomizeCountNewUnconfirmedKey = "IEBrowserManagerJobStats.CountNewUnconfirmed";
        public const string RandomizeCountNewUnknownKey = "IEBrowserManagerJobStats.CountNewUnknown";
        public const string RandomizeCountRestartsKey = "IEBrowserManagerJobStats.CountRestarts";
        public const string RandomizeCountShutdownsForcedKey = "IEBrowserManagerJobStats.CountShutdownsForced";
        public const string RandomizeCountShutdownsKey = "IEBrowserManagerJobStats.CountShutdowns";
        public const string RandomizeMaxCpuUsageTriggerInstanceCounterKey = "IEBrowserManagerJobStats.MaxCpuUsageTriggerInstanceCounter";
        public const string RandomizeMaxCpuUsageTriggerTotalCounterKey = "IEBrowserManagerJobStats.MaxCpuUsageTriggerTotalCounter";
        public const string RandomizeTimestampUtcKey = "IEBrowserManagerJobStats.TimestampUtc";
        public const string RandomizeTotalProcessesCpuUsageKey = "IEBrowserManagerJobStats.TotalProcessesCpuUsage";
        public const string RandomizeTotalProcessesKey = "IEBrowserManagerJobStats.TotalProcesses";
        public const string RandomizeTotalProcessesMemoryUsageKey = "IEBrowserManagerJobStats.TotalProcessesMemoryUsage";

        #endregion Randomize version

        /// <summary>
        /// CurrentVersion.
        /// </summary>
        public override byte CurrentVersion {
            // Returns 3, the newest record layout that Write and Read in this class handle.
            get {
                return (CurrentVersionValue);
            }
        }

        /// <summary>
        /// Each version above 1 adds one trailing field, gated in Write, Read and Randomize. A
        /// higher value needs matching branches appended in all three.
        /// </summary>
        public const byte CurrentVersionValue = 3;
        private const string ClassName = "IEBrowserManagerJobStats.";

        /// <summary>
        /// IEBrowserManagerJobStats.
        /// </summary>
        public IEBrowserManagerJobStats() {
        }

        /// <summary>
        /// IEBrowserManagerJobStats.
        /// </summary>
        /// <param name="totalProcesses"></param>
        /// <param name="totalProcessesMemoryUsage"></param>
        /// <param name="totalProcessesCpuUsage"></param>
        /// <param name="maxCpuUsageTriggerInstanceCounter"></param>
        /// <param name="maxCpuUsageTriggerTotalCounter"></param>
        /// <param name="countNew"></param>
        /// <param name="countNewDiscovered"></param>
        /// <param name="countNewUnknown"></param>
        /// <param name="countRestarts"></param>
        /// <param name="countShutdowns"></param>
        /// <param name="countShutdownsForced"></param>
        public IEBrowserManagerJobStats(byte totalProcesses, long totalProcessesMemoryUsage, float totalProcessesCpuUsage, byte maxCpuUsageTriggerInstanceCounter, byte maxCpuUsageTriggerTotalCounter, byte countNew,
            byte countNewDiscovered, byte countNewUnknown, byte countRestarts, byte countShutdowns,
            byte countShutdownsForced) {
            // Stamps the creation time in UTC. The exception, killed-process and unconfirmed
            // counts are not parameters, so they stay 0.
            _timestampUtc = DateTime.UtcNow;
            _totalProcesses = totalProcesses;
            _totalProcessesMemoryUsage = totalProcessesMemoryUsage;
            _totalProcessesCpuUsage = totalProcessesCpuUsage;
            _maxCpuUsageTriggerInstanceCounter = maxCpuUsageTriggerInstanceCounter;
            _maxCpuUsageTriggerTotalCounter = maxCpuUsageTriggerTotalCounter;
            _countNew = countNew;
            _countNewDiscovered = countNewDiscovered;
            _countNewUnknown = countNewUnknown;
            _countRestarts = countRestarts;
            _countShutdowns = countShutdowns;
            _countShutdownsForced = countShutdownsForced;
        }

        /// <summary>
        /// Randomize parameters.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
            // Delegates to RandomizeUtility with this class's current version and version key.
            return (RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey));
        }

        #region IComparable<IEBrowserManagerJobStats > Members

        /// <summary>
        /// CompareTo.
        /// </summary>
        /// <paramref name="other"></paramref>
        public int CompareTo(IEBrowserManagerJobStats other) {
            // Sorts ascending by timestamp only, so two snapshots with equal timestamps compare as
            // 0 even when other fields differ. other must be non-null because its field is read
            // directly.
            return (_timestampUtc.CompareTo(other._timestampUtc));
        }

        #endregion IComparable<IEBrowserManagerJobStats > Members

        #region BaseData Members

        /// <summary>
        /// Write.
        /// </summary>
        public override void Write(BinaryWriter writer) {
            // The base data goes first, then this class's fields in a fixed order that Read
            // mirrors. In this order the total-trigger counter precedes the instance counter, and
            // the instance counter is the last of the version 1 fields.
            base.Write(writer);
            BinaryFileUtility.WriteDateTime(writer, _timestampUtc);
            writer.Write(_totalProcesses);
            writer.Write(_totalProcessesMemoryUsage);
            writer.Write(_totalProcessesCpuUsage);
            writer.Write(_maxCpuUsageTriggerTotalCounter);
            writer.Write(_countNew);
            writer.Write(_countNewDiscovered);
            writer.Write(_countNewUnknown);
            writer.Write(_countRestarts);
            writer.Write(_countShutdowns);
            writer.Write(_countShutdownsForced);
            writer.Write(_countExceptions);
            writer.Write(_maxCpuUsageTriggerInstanceCounter);
            // Gating uses the instance's Version rather than CurrentVersion, so a lower Version
            // yields the older layout. Example: Version 2 writes the killed-process count but not
            // the unconfirmed count, and Version 1 writes neither.
            byte version = Version;
            if (version > 1) {
                writer.Write(_countKilledIExploreProcesses);
                if (version > 2) {
                    writer.Write(_countNewUnconfirmed);
                }
            }
            // Written after the last field so that Read can consume the matching marker.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Read.
        /// </summary>
        public override void Read(BinaryReader reader) {
            // Fields are read in exactly the order Write emits them. A change to one method must
            // be made to the other, or every later field is misread.
            base.Read(reader);
            BinaryFileUtility.ReadDateTime(reader, ref _timestampUtc);
            _totalProcesses = reader.ReadByte();
            _totalProcessesMemoryUsage = reader.ReadInt64();
            _totalProcessesCpuUsage = reader.ReadSingle();
            _maxCpuUsageTriggerTotalCounter = reader.ReadByte();
            _countNew = reader.ReadByte();
            _countNewDiscovered = reader.ReadByte();
            _countNewUnknown = reader.ReadByte();
            _countRestarts = reader.ReadByte();
            _countShutdowns = reader.ReadByte();
            _countShutdownsForced = reader.ReadByte();
            _countExceptions = reader.ReadByte();
            _maxCpuUsageTriggerInstanceCounter = reader.ReadByte();
            // Reset before the version check, so a record without these trailing fields leaves
            // them at 0 rather than keeping values from an earlier Read into the same instance.
            _countKilledIExploreProcesses = 0;
            _countNewUnconfirmed = 0;
            // Depending on the version read the column
            byte version = Version;
            if (version > 1) {
                _countKilledIExploreProcesses = reader.ReadByte();
                if (version > 2) {
                    _countNewUnconfirmed = reader.ReadByte();
                }
            }
            // Consumes the end marker that Write appends.
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// GetMonitorHeader.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format) {
            // Opens a table and a header row of fifteen columns. They must stay in the same order
            // as the cells GetMonitorContent emits, and the header text carries raw HTML line
            // breaks.
            var htmlWriter = new HtmlWriter();

            htmlWriter
                .Table()
                .Tr()
                .Th("Timestamp (UTC)")
                .Th("Total-Processes")
                .Th("Total-Processes<br/>Memory-Usage")
                .Th("Total-Processes<br/>CPU-Usage")
                .Th("Max-CPU-Usage<br/>Trigger-Instance<br/>Counter")
                .Th("Max-CPU-Usage<br/>Trigger-Total<br/>Counter")
                .Th("Count<br/>New")
                .Th("Count<br/>New<br/>Discovered")
                .Th("Count<br/>New<br/>Unknown")
                .Th("Count<br/>New<br/>Unconfirmed")
                .Th("Count<br/>Restarts")
                .Th("Count<br/>Shutdowns")
                .Th("Count<br/>Shtudowns<br/>Forced")
                .Th("Count<br/>Exceptions")
                .Th("Count<br/>Killed<br/>IE-Processes").TrEnd();

            return (htmlWriter.ToString());
        }

        /// <summary>
        /// GetMonitorContent.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format) {
            var htmlWriter = new HtmlWriter();
            // Emits one row in the header's column order, which is not the binary field order:
            // here the instance trigger counter precedes the total one. Memory uses invariant
            // thousands separators, so 1234567 shows as 1,234,567, and CPU uses two decimals, so
            // 12.5 shows as 12.50. Every numeric cell is right-aligned.
            htmlWriter.Tr()
                .Td()
                   .Nobr(_timestampUtc.GetString(DateTimeUtility.Format.YyyyMMddHHmmssUtc))
                .TdEnd()
                .Td(_totalProcesses, "right")
                .Td(_totalProcessesMemoryUsage.ToString("n0", CultureInfo.InvariantCulture), "right")
                .Td(_totalProcessesCpuUsage.ToString("f2", CultureInfo.InvariantCulture), "right")
                .Td(_maxCpuUsageTriggerInstanceCounter, "right")
                .Td(_maxCpuUsageTriggerTotalCounter, "right")
                .Td(_countNew, "right")
                .Td(_countNewDiscovered, "right")
                .Td(_countNewUnknown, "right")
                .Td(_countNewUnconfirmed, "right")
                .Td(_countRestarts, "right")
                .Td(_countShutdowns, "right")
                .Td(_countShutdownsForced, "right")
                .Td(_countExceptions, "right")
                .Td(_countKilledIExploreProcesses, "right")
                .TrEnd();

            return (htmlWriter.ToString());
        }

        #endregion BaseData Members

        /// <summary>
        /// Equals.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(IEBrowserManagerJobStats other) {
            // Checks the base data first, then requires every field to match exactly, including
            // the timestamp and the version-gated counts. The CPU total is compared with
            // float.Equals, with no tolerance.
            bool rc = base.Equals(other)
                      && _countExceptions.Equals(other._countExceptions)
                      && _countKilledIExploreProcesses.Equals(other._countKilledIExploreProcesses)
                      && _countNew.Equals(other._countNew)
                      && _countNewDiscovered.Equals(other._countNewDiscovered)
                      && _countNewUnknown.Equals(other._countNewUnknown)
                      && _countNewUnconfirmed.Equals(other._countNewUnconfirmed)
                      && _countRestarts.Equals(other._countRestarts)
                      && _countShutdowns.Equals(other._countShutdowns)
                      && _countShutdownsForced.Equals(other._countShutdownsForced)
                      && _maxCpuUsageTriggerInstanceCounter.Equals(other._maxCpuUsageTriggerInstanceCounter)
                      && _maxCpuUsageTriggerTotalCounter.Equals(other._maxCpuUsageTriggerTotalCounter)
                      && _totalProcesses.Equals(other._totalProcesses)
                      && _timestampUtc.Equals(other._timestampUtc)
                      && _totalProcessesCpuUsage.Equals(other._totalProcessesCpuUsage)
                      && _totalProcessesMemoryUsage.Equals(other._totalProcessesMemoryUsage);
            return (rc);
        }

        #region IRandomize Members

        /// <summary>
        /// Randomize.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            // Version is set first because the gating at the end of this method reads it back.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _countExceptions = RandomizeUtility.RandomByte(parameters, RandomizeCountExceptions);
            _countNew = RandomizeUtility.RandomByte(parameters, RandomizeCountNew);
            _countNewDiscovered = RandomizeUtility.RandomByte(parameters, RandomizeCountNewDiscovered);
            _countNewUnknown = RandomizeUtility.RandomByte(parameters, RandomizeCountNewUnknown);
            _countRestarts = RandomizeUtility.RandomByte(parameters, RandomizeCountRestarts);
            _countShutdowns = RandomizeUtility.RandomByte(parameters, RandomizeCountShutdowns);
            _countShutdownsForced = RandomizeUtility.RandomByte(parameters, RandomizeCountShutdownsForced);
            _maxCpuUsageTriggerInstanceCounter = RandomizeUtility.RandomByte(parameters, RandomizeMaxCpuUsageTriggerInstanceCounter);
            _maxCpuUsageTriggerTotalCounter = RandomizeUtility.RandomByte(parameters, RandomizeMaxCpuUsageTriggerTotalCounter);
            _totalProcesses = RandomizeUtility.RandomByte(parameters, RandomizeTotalProcesses);
            _timestampUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestampUtc);
            _totalProcessesCpuUsage = RandomizeUtility.RandomFloat(parameters, RandomizeTotalProcessesCpuUsage);
            _totalProcessesMemoryUsage = RandomizeUtility.RandomLong(parameters, RandomizeTotalProcessesMemoryUsage);
            // Zeroed as in Read, so a version 1 instance carries the same zero trailing counts
            // that reading a version 1 record gives.
            _countKilledIExploreProcesses = 0;
            _countNewUnconfirmed = 0;
            byte version = Version;
            if (version > 1) {
                // Version 2 and above draw the killed-process count, and only version 3 and above
                // also draw the unconfirmed count.
                _countKilledIExploreProcesses = RandomizeUtility.RandomByte(parameters, RandomizeCountKilledIExploreProcesses);
                if (version > 2) {
                    _countNewUnconfirmed = RandomizeUtility.RandomByte(parameters, RandomizeCountNewUnconfirmed);
                }
            }
        }

        #endregion IRandomize Members
    }

    #endregion IEBrowserManagerJobStats class
}
