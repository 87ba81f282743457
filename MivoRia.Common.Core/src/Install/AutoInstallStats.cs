/*
 * Records the size and last-write time of an install file together with its path, reading them
 * from the file system whenever InstallFileName is set. Instances serialize to a versioned binary
 * record, render as HTML table rows for a monitor view, and can be filled with random values from
 * a parameter dictionary. Read, Randomize and the default constructor set fields directly and
 * never touch the file system. Ordering uses only the last-write time, while equality also checks
 * size, name and the base data.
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

namespace MivoRia.Common.Core.Install
{
    public class AutoInstallStats : BaseVersionedData, IComparable<AutoInstallStats>, IEquatable<AutoInstallStats>, IRandomize
    {
        #region Constants ////////////////////////////////////////////////////////////////////////

        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// One key for each field's randomize parameter, plus one for the version.
        /// </summary>
        public const string RandomizeFileSizeKey = "AutoInstallStats.FileSize";
        public const string RandomizeInstallFileNameKey = "AutoInstallStats.InstallFileName";
        public const string RandomizeLastWriteTimeUtcKey = "AutoInstallStats.LastWriteTimeUtc";
        public const string RandomizeVersionKey = "AutoInstallStats.Version";

        private static readonly RandomizeParameter RandomizeFileSize =
            new RandomizeParameter(RandomizeFileSizeKey,
                1024L, 1048576L);

        private static readonly RandomizeParameter RandomizeInstallFileName =
            new EnglishStringRandomizeParameter(RandomizeInstallFileNameKey,
                RandomizeStringCase.Lower, 32, 255);

        private static readonly RandomizeParameter RandomizeLastWriteTimeUtc =
            new RandomizeParameter(RandomizeLastWriteTimeUtcKey, 0, 100);

        /// <summary>
        /// The version parameter lists the single value 1, the same as CurrentVersionValue.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, new[] {1L});

        #endregion Constants

        #region Data Members //////////////////////////////////////////

        private DateTime _lastWriteTimeUtc;
        private long _fileSize;
        private string _installFileName;

        #endregion

        #region Public Properties /////////////////////////////////////////////////////

        public DateTime LastWriteTimeUtc { get { return _lastWriteTimeUtc; } }
        public long FileSize { get { return _fileSize; } }

        public string InstallFileName
        {
            get
            {
                return _installFileName;
            }
            set
            {
                // Size and time are refreshed on every assignment, so they reflect the file as it
                // was at that moment; later changes to the file are not seen.
                _installFileName = value;

                if (_installFileName != null)
                {
                    var fileInfo = new FileInfo(_installFileName);
                    if (fileInfo.Exists)
                    {
                        _fileSize = fileInfo.Length;
                        _lastWriteTimeUtc = fileInfo.LastWriteTimeUtc;
                    }
                    else
                    {
                        // A missing file and a null name both leave size 0 and time
                        // DateTime.MinValue, which is also a new default instance's state because
                        // default(DateTime) equals DateTime.MinValue.
                        _fileSize = 0;
                        _lastWriteTimeUtc = DateTime.MinValue;
                    }
                }
                else
                {
                    _fileSize = 0;
                    _lastWriteTimeUtc = DateTime.MinValue;
                }
            }
        }

        public override byte CurrentVersion { get { return CurrentVersionValue; } }

        #endregion

        #region Constructors ///////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Leaves name null, size 0 and time DateTime.MinValue without any file access.
        /// </summary>
        public AutoInstallStats()
        {
        }

        public AutoInstallStats(string installFileName)
        {
            // Goes through the property setter so size and time are read from the file.
            InstallFileName = installFileName;
        }

        #endregion

        #region Explicit Interface Implementations ///////////////////////////////////////////////////////////////////////////

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            // Delegates to RandomizeUtility with this class's current version and version key.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public int CompareTo(AutoInstallStats other)
        {
            // Only the last-write time is compared, so two records with different names or sizes
            // can compare as 0 yet not be Equal.
            return _lastWriteTimeUtc.CompareTo(other._lastWriteTimeUtc);
        }

        #region Serializable ///////////////////////////////////////////////////////

        public override void Write(BinaryWriter writer)
        {
            // The field order must match Read exactly: base data, time, size, name, then the
            // end-of-record marker.
            base.Write(writer);
            writer.WriteDateTime(_lastWriteTimeUtc);
            writer.Write(_fileSize);
            writer.WriteVarString2(_installFileName);
            writer.WriteEndOfRecord();
        }

        public override void Read(BinaryReader reader)
        {
            // Fields are assigned directly rather than through InstallFileName, so the stored size
            // and time are kept and not re-read from disk.
            base.Read(reader);
            reader.ReadDateTime(ref _lastWriteTimeUtc);
            _fileSize = reader.ReadInt64();
            reader.ReadVarString2(ref _installFileName);
            reader.ReadEndOfRecord();
        }

        #endregion

        public override string GetMonitorHeader(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            // The header opens a table and a header row with no closing table tag;
            // GetMonitorContent returns bare rows with no table tag.
            writer
                .Table()
                .Tr()
                .Th("Last-Write-Time (UTC)")
                .Th("File-Size")
                .Th("Install-File-Name")
                .TrEnd();

            return writer.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            writer
                .Tr()
                .Td(_lastWriteTimeUtc.GetString(DateTimeUtility.Format.MMDDYYYYHHMISS))
                .Td(_fileSize.ToString("n0", CultureInfo.InvariantCulture))
                .Td(_installFileName)
                .TrEnd();

            return writer.ToString();
        }

        #region Equality, Compare ///////////////////////////////////////////////////////////

        public bool Equals(AutoInstallStats other)
        {
            // Covers the base data plus all three fields; the static string.Equals is ordinal and
            // treats two nulls as equal.
            var result = base.Equals(other) && _fileSize.Equals(other._fileSize)
                && _lastWriteTimeUtc.Equals(other._lastWriteTimeUtc) && string.Equals(_installFileName, other._installFileName);
            return result;
        }

        #endregion  equality

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Fields are written directly, skipping the InstallFileName setter, so the random size
            // and time are not replaced by a file lookup on the random name.
            Version = parameters.RandomByte(RandomizeVersion);
            _lastWriteTimeUtc = parameters.RandomDateTime(RandomizeLastWriteTimeUtc);
            _installFileName = parameters.RandomString(RandomizeInstallFileName);
            _fileSize = parameters.RandomInt(RandomizeFileSize);
        }

        #endregion
    }
}
