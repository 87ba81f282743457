/*
 * Describes an install file by its path, size and last write time in UTC, read from the file
 * system whenever the path is set. The object writes itself to and reads itself from a binary
 * stream after the versioned base data, in a fixed field order. It also renders itself as an HTML
 * table header and row for monitoring. Instances sort by last write time, and Randomize fills
 * every field for tests without touching the file system.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Install {
    public class AutoInstallStats : BaseVersionedData, IComparable<AutoInstallStats>, IEquatable<AutoInstallStats>, IRandomize {
        /// <summary>
        /// The current binary format version, returned by CurrentVersion and used as the fixed
        /// value of the Randomize version parameter.
        /// </summary>
        public const    byte      CurrentVersionValue           = 1;
        public const    string    RandomizeFileSizeKey          = "AutoInstallStats.FileSize";
        public const    string    RandomizeInstallFileNameKey   = "AutoInstallStats.InstallFileName";
        public const    string    RandomizeLastWriteTimeUtcKey  = "AutoInstallStats.LastWriteTimeUtc";
        public const    string    RandomizeVersionKey           = "AutoInstallStats.Version";
        /// <summary>
        /// The default range for random file sizes, from 1024 to 1048576, which callers can
        /// override through RandomizeFileSizeKey.
        /// </summary>
        private static readonly RandomizeParameter  RandomizeFileSize             = new RandomizeParameter(RandomizeFileSizeKey, 1024, 1048576);
        /// <summary>
        /// Random file names are lower-case English strings with a length limited by 32 and 255.
        /// </summary>
        private static readonly RandomizeParameter  RandomizeInstallFileName      = new EnglishStringRandomizeParameter(RandomizeInstallFileNameKey, RandomizeStringCase.Lower, 32, 255);
        private static readonly RandomizeParameter  RandomizeLastWriteTimeUtc     = new RandomizeParameter(RandomizeLastWriteTimeUtcKey, 0, 100);
        private static readonly RandomizeParameter  RandomizeVersion              = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private                 DateTime            _lastWriteTimeUtc;
        private                 long                _fileSize;
        private                 string              _installFileName;

        public DateTime           LastWriteTimeUtc                  { get { return _lastWriteTimeUtc; } }
        public long               FileSize                          { get { return _fileSize; } }
        public string             InstallFileName                   {
            get { return _installFileName; }
            // Setting the path reads the file system right away, so FileSize and LastWriteTimeUtc
            // always describe the file as it was when the path was assigned.
            set {
                _installFileName = value;
                if (_installFileName != null) {
                    FileInfo fileInfo = new FileInfo(_installFileName);
                    if (fileInfo.Exists) {
                        _fileSize         = fileInfo.Length;
                        _lastWriteTimeUtc = fileInfo.LastWriteTimeUtc;
                    } else {
                        // A path that does not point to an existing file is recorded with size 0
                        // and DateTime.MinValue, the same as a null path.
                        _fileSize         = 0;
                        _lastWriteTimeUtc = DateTime.MinValue;
                    }

                } else {
                    _fileSize         = 0;
                    _lastWriteTimeUtc = DateTime.MinValue;
                }
            }
        }
        public override byte      CurrentVersion                    { get { return CurrentVersionValue; } }

        public AutoInstallStats() { }

        /// <summary>
        /// Goes through the InstallFileName setter so the size and time are filled from the file.
        /// </summary>
        public AutoInstallStats(string installFileName) { InstallFileName = installFileName; }

        /// <summary>
        /// Builds the Randomize parameters for an older format version, using this class's current
        /// version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) { return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey); }
        
        public int CompareTo(AutoInstallStats other) {
            // Orders by last write time only, so two stats that compare as 0 can still differ in
            // size or path and be unequal under Equals.
            return _lastWriteTimeUtc.CompareTo(other._lastWriteTimeUtc);
        }

        public override void Write(BinaryWriter writer) {
            // The base data is written first, and Read must consume the same fields in the same
            // order: time, size, path, then the end-of-record marker.
            base.Write(writer);
            BinaryFileUtility.WriteDateTime(writer, _lastWriteTimeUtc);
            writer.Write(_fileSize);
            BinaryFileUtility.WriteVarString2(writer, _installFileName);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader) {
            base.Read(reader);
            BinaryFileUtility.ReadDateTime(reader, ref _lastWriteTimeUtc);
            _fileSize = reader.ReadInt64();
            BinaryFileUtility.ReadVarString2(reader, ref _installFileName);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public override string GetMonitorHeader(MonitorFormat format) {
            HtmlWriter writer = new HtmlWriter();
            writer.Table().Tr().Th("Last-Write-Time (UTC)").Th("File-Size").Th("Install-File-Name").TrEnd();
            return writer.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format) {
            HtmlWriter writer = new HtmlWriter();
            // The n0 format with the invariant culture adds thousands separators and no decimals,
            // so a size of 1048576 is shown as 1,048,576.
            writer.Tr().Td(DateTimeUtility.GetString(_lastWriteTimeUtc, DateTimeUtility.Format.MMDDYYYYHHMISS)).Td(_fileSize.ToString("n0", CultureInfo.InvariantCulture)).Td(_installFileName).TrEnd();
            return writer.ToString();
        }

        public bool Equals(AutoInstallStats other) {
            // Also requires the base class data to match, besides the size, the time and the
            // ordinal string match of the path.
            bool equals =
                base.Equals(other)                      &&
                _fileSize.Equals(other._fileSize)       &&
                _lastWriteTimeUtc.Equals(other._lastWriteTimeUtc) &&
                string.Equals(_installFileName, other._installFileName);
            return equals;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            // The fields are assigned directly instead of through the InstallFileName setter, so
            // the random path is never looked up on disk and the random size and time are kept.
            Version          = RandomizeUtility.RandomByte  (parameters, RandomizeVersion);
            _lastWriteTimeUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeLastWriteTimeUtc);
            _installFileName = RandomizeUtility.RandomString(parameters, RandomizeInstallFileName);
            _fileSize        = RandomizeUtility.RandomInt   (parameters, RandomizeFileSize);
        }
    }   // end of AutoInstallStats class
}   // end of namespace MivoRia.Common.Core.Install
