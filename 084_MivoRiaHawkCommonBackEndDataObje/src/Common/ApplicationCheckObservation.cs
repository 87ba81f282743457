/*
 * Holds one timestamped numeric observation and a count of how many samples have been folded into
 * it. IsSameMinute tests whether another time falls in the same minute, and Aggregate adds a value
 * to the running total. The three fields are binary-serialized after the base versioned data in a
 * fixed order that Read mirrors, and Randomize fills them from named parameters. The object
 * renders itself as HTML either as a key/value table or as a pivoted header, content row and
 * footer triple. Ordering looks only at the timestamp, while equality also compares the counter,
 * the value and the base data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    /// <summary>
    /// The purpose of this class is to store specific counter values as the test runs.
    /// </summary>
    public class ApplicationCheckObservation : BaseVersionedData, ICloneable, IComparable<ApplicationCheckObservation>,
        IEquatable<ApplicationCheckObservation>, IMonitorHeaderContentFooterPivoted, IRandomize
    {
        public const byte CurrentVersionValue = 1;
        public new const string ClassName = "ApplicationCheckObservation";
        /// <summary>
        /// Each key is prefixed with the class name, so a parameters dictionary can override each
        /// field of this class separately when Randomize runs.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeCounterKey = ClassName + ".Counter";
        public const string RandomizeTimestampKey = ClassName + ".Timestamp";
        public const string RandomizeValueKey = ClassName + ".Value";

        private double _value;
        private int _counter;
        private DateTime _timestamp;

        /// <summary>
        /// The version parameter lists only the current version as its allowed value.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey,
            new[] {(long) CurrentVersionValue});

        /// <summary>
        /// Counter is randomized between the bounds 1 and 10, and Value between 0 and 1000.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCounter = new RandomizeParameter(RandomizeCounterKey, 1, 10);
        private static readonly RandomizeParameter RandomizeValue = new RandomizeParameter(RandomizeValueKey, 0, 1000);

        private static readonly RandomizeParameter RandomizeTimestamp =
            new RandomizeParameter(RandomizeTimestampKey, 1, 100);

        public DateTime Timestamp
        {
            get { return _timestamp; }
        }

        public double Value
        {
            get { return _value; }
        }

        public int Counter
        {
            get { return _counter; }
        }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        /// <summary>
        /// Leaves counter and value at 0 and the timestamp at default(DateTime); Read and Randomize
        /// overwrite all three fields.
        /// </summary>
        public ApplicationCheckObservation()
        {
        }

        /// <summary>
        /// Counter starts at 1 because the new observation already holds one sample; Aggregate adds
        /// one per further value.
        /// </summary>
        public ApplicationCheckObservation(DateTime timestamp, double value)
        {
            _counter = 1;
            _timestamp = timestamp;
            _value = value;
        }

        /// <summary>
        /// Clone uses this constructor; base(other) copies the versioned base state before the
        /// three fields are copied.
        /// </summary>
        public ApplicationCheckObservation(ApplicationCheckObservation other)
            : base(other)
        {
            _counter = other._counter;
            _timestamp = other._timestamp;
            _value = other._value;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public object Clone()
        {
            return new ApplicationCheckObservation(this);
        }


        /// <summary>
        /// Field order here (base, Int32 counter, timestamp, double value) must match Read exactly,
        /// or every later field is read from the wrong bytes.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(_counter);
            BinaryFileUtility.WriteDateTime(writer, _timestamp);
            writer.Write(_value);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            _counter = reader.ReadInt32();
            BinaryFileUtility.ReadDateTime(reader, out _timestamp);
            _value = reader.ReadDouble();
        }

        /// <summary>
        /// All three fields and the base data must match; Double.Equals treats NaN as equal to NaN.
        /// </summary>
        public bool Equals(ApplicationCheckObservation other)
        {
            var retVal = base.Equals(other)
                         && _counter.Equals(other._counter)
                         && _timestamp.Equals(other._timestamp)
                         && _value.Equals(other._value);
            return retVal;
        }

        /// <summary>
        /// Only the timestamp is compared, so two observations with equal timestamps sort as equal
        /// even when Equals returns false.
        /// </summary>
        public int CompareTo(ApplicationCheckObservation other)
        {
            return _timestamp.CompareTo(other._timestamp);
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _counter = RandomizeUtility.RandomInt(parameters, RandomizeCounter);
            _timestamp = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestamp);
            _value = RandomizeUtility.RandomDouble(parameters, RandomizeValue);
        }

        /// <summary>
        /// Opens the table and writes the header row but does not close the table; content rows
        /// from GetMonitorContentPivoted follow, and GetMonitorFooterPivoted closes it.
        /// </summary>
        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            var htmlTable = new HtmlWriter();
            htmlTable.Table().Tr()
                .Th("Value")
                .Th("Counter")
                .Th("Timestamp (UTC)")
                .TrEnd();

            return htmlTable.ToString();
        }

        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            var htmlTable = new HtmlWriter();
            // Cell order matches the pivoted header: value, counter, timestamp.
            htmlTable.Tr().Td(_value).Td(_counter).Td(DateTimeUtility.GetString(_timestamp, DateTimeUtility.Format.ISO_8601_DateTime_Sec_Mod_G)).TrEnd();
            return htmlTable.ToString();
        }

        public string GetMonitorFooterPivoted(MonitorFormat format)
        {
            return HtmlUtility.TableEnd();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var htmlTable = new HtmlWriter();
            htmlTable.TableKeyValueRecord("Value", _value);
            htmlTable.TableKeyValueRecord("Counter", _counter);
            htmlTable.TableKeyValueRecord("Timestamp (UTC)", DateTimeUtility.GetString(_timestamp, DateTimeUtility.Format.ISO_8601_DateTime_Sec_Mod_G));
            return htmlTable.ToString();
        }

        /// <summary>
        /// Compares calendar fields down to the minute and ignores seconds and DateTimeKind, so
        /// 10:15:59 matches 10:15:00 but not 10:16:00.
        /// </summary>
        public bool IsSameMinute(DateTime timestamp)
        {
            return _timestamp.Year == timestamp.Year 
                   && _timestamp.Month == timestamp.Month
                   && _timestamp.Day == timestamp.Day
                   && _timestamp.Hour == timestamp.Hour
                   && _timestamp.Minute == timestamp.Minute;
        }

        /// <summary>
        /// Keeps a sum, not an average: built with 2.0 (counter 1), then Aggregate(3.0) gives Value
        /// 5.0 and Counter 2, so Value/Counter yields the mean 2.5.
        /// </summary>
        public void Aggregate(double value)
        {
            _value += value;
            _counter++;
        }
    }
}
