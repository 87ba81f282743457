/*
 * A versioned data record that holds a batch id, a record count and a file position. Write and
 * Read move these in one fixed binary order: the base class's versioned data, an Int32 count, an
 * Int64 batch id and an Int64 position, then an end-of-record marker. The class also renders the
 * values as HTML for monitoring, compares and clones them field by field, and can fill them with
 * random values from a RandomizeParameter dictionary. ReadFile loads a whole list of these records
 * from a binary file through BinaryFile.Deserialize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.IO {
    public class FilePositionRecord : BaseVersionedData, ICloneable, IEquatable<FilePositionRecord>, IRandomize {
        /// <summary>
        /// Prefix for the randomize keys, giving names such as "FilePositionRecord.BatchId".
        /// </summary>
        private const string ClassName = "FilePositionRecord";
        public const byte CurrentVersionValue = 1;
        /// <summary>
        /// RandomizeVersionKey is a const, so it can be used here before its declaration.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion =
            (new RandomizeParameter(RandomizeVersionKey, 1));
        public const string RandomizeVersionKey = ClassName + ".Version";

        private static readonly RandomizeParameter RandomizeBatchId = (new RandomizeParameter(RandomizeBatchIdKey, 1, 10));
        public const string RandomizeBatchIdKey = ClassName + ".BatchId";

        private static readonly RandomizeParameter RandomizeCountRecords = (new RandomizeParameter(RandomizeCountRecordsKey, 1, 10));
        public const string RandomizeCountRecordsKey = ClassName + ".CountRecords";

        private static readonly RandomizeParameter RandomizeFilePosition = (new RandomizeParameter(RandomizeFilePositionKey, 1, 10));
        public const string RandomizeFilePositionKey = ClassName + ".FilePosition";

        private int _countRecords;
        private long _batchId;
        private long _filePosition;

        public int CountRecords {
            get {
                return _countRecords;
            }
            set {
                _countRecords = value;
            }
        }

        public long BatchId {
            get {
                return _batchId;
            }
            set {
                _batchId = value;
            }
        }

        public long FilePosition {
            get {
                return _filePosition;
            }
            set {
                _filePosition = value;
            }
        }

        /// <summary>
        /// Reports version 1 to the base class's versioned handling.
        /// </summary>
        public override byte CurrentVersion => CurrentVersionValue;

        public FilePositionRecord() {
        }

        /// <summary>
        /// Copies this class's fields and the version held by the base class.
        /// </summary>
        public FilePositionRecord(FilePositionRecord copyFrom) : base(copyFrom) {
            _countRecords = copyFrom._countRecords;
            _batchId = copyFrom._batchId;
            _filePosition = copyFrom._filePosition;
        }

        /// <summary>
        /// Passes this class's current version and its version key on to the shared helper.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters) {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// records starts as null and is filled through the ref argument.
        /// </summary>
        public static List<FilePositionRecord> ReadFile(string file, ILogger log) {
            List<FilePositionRecord> records = null;
            BinaryFile.Deserialize(file, null, ref records, false, log, false);
            return records;
        }

        public object Clone() {
            return new FilePositionRecord(this);
        }

        /// <summary>
        /// The order and widths here must match Read exactly (Int32, then two Int64 values).
        /// Changing either would misread existing files.
        /// </summary>
        public override void Write(BinaryWriter writer) {
            base.Write(writer);
            writer.Write(_countRecords);
            writer.Write(_batchId);
            writer.Write(_filePosition);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Reads the fields in the same order and widths as Write, after the base class's versioned
        /// data and before the end-of-record check.
        /// </summary>
        public override void Read(BinaryReader reader) {
            base.Read(reader);
            _countRecords = reader.ReadInt32();
            _batchId = reader.ReadInt64();
            _filePosition = reader.ReadInt64();
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// The display order here differs from the binary order, which has no effect on reading or
        /// writing.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format) {
            var b = new HtmlWriter();
            b.TableKeyValueRecord("Version", Version);
            b.TableKeyValueRecord("Batch-Id", _batchId);
            b.TableKeyValueRecord("File-Position", _filePosition);
            b.TableKeyValueRecord("Count-Records", _countRecords);
            return b.ToString();
        }

        /// <summary>
        /// Opens the table with Table(); rows from GetMonitorContentPivoted are meant to follow
        /// beneath it.
        /// </summary>
        public string GetMonitorHeaderPivoted(MonitorFormat format) {
            var b = new HtmlWriter();
            b.Table().Tr().Th("ID").Th("Batch-Id").Th("File-Position").Th("Count-Records").TrEnd();
            return b.ToString();
        }

        public string GetMonitorContentPivoted(MonitorFormat format) {
            var b = new HtmlWriter();
            b.Tr().Td(_batchId).Td(_filePosition).Td(_countRecords).TrEnd();
            return b.ToString();
        }

        /// <summary>
        /// The base class's fields are compared first; then the three fields of this class must all
        /// match.
        /// </summary>
        public bool Equals(FilePositionRecord other) {
            var result = base.Equals(other)
                         && _batchId.Equals(other._batchId)
                         && _countRecords.Equals(other._countRecords)
                         && _filePosition.Equals(other._filePosition)
                ;

            return result;
        }

        /// <summary>
        /// The version is drawn at random as well, so a randomized record may carry a version other
        /// than CurrentVersionValue.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _batchId = RandomizeUtility.RandomLong(parameters, RandomizeBatchId);
            _countRecords = RandomizeUtility.RandomInt(parameters, RandomizeCountRecords);
            _filePosition = RandomizeUtility.RandomLong(parameters, RandomizeFilePosition);
        }
    }
}
