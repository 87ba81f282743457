/*
 * Holds a compact, versioned snapshot of one file or directory: full path, directory flag, last
 * write time in UTC and length. It is built from a FileInfo or DirectoryInfo through SetMembers,
 * or generated by Randomize. SetMembers rewrites administrative-share paths to drive-letter form
 * before storing them. Equality, hashing and ordering all treat the path case-insensitively, and
 * ordering puts directories ahead of files. The binary Write/Read pair and the HTML monitor
 * methods share the same four fields, and the monitor output can be a full row or bare cells for
 * embedding in another row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;

namespace MivoRia.Common.FileSystem {
    [DataContract(Namespace="mivoria.com")]
    public class FlyweightFileInfo : MivoRia.Common.Core.IO.BaseVersionedData, IComparable<FlyweightFileInfo>, 
            IEquatable<FlyweightFileInfo>, IRandomize {
        
        public const byte CurrentVersionValue = 1;

        public const string RandomizeFullNameKey = "FlyweightFileInfo.FullName";
        
        public const string RandomizeIsDirectoryKey = "FlyweightFileInfo.IsDirectory";
        
        public const string RandomizeLastWriteTimeUtcKey = "FlyweightFileInfo.LastWriteTimeUtc";

        public const string RandomizeLengthKey = "FlyweightFileInfo.Length";

        public const string RandomizeVersionKey = "FlyweightFileInfo.Version";

        //
        // This is a precompiled regex.
        //
        private static readonly Regex RegexNetBiosPath = new Regex(
                @"^\\\\[^\\]+\\([a-z])\$([\\\/].+)$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private bool _isDirectory;

        private DateTime _lastWriteTimeUtc;

        private long _length;

        private string _fullName;
        
        /// <summary>
        /// Random English names of 8 to 255 characters in mixed case.
        /// </summary>
        private static readonly RandomizeParameter RandomizeFullName = new EnglishStringRandomizeParameter(RandomizeFullNameKey, 
            RandomizeStringCase.Random, 8, 255);

        private static readonly RandomizeParameter RandomizeIsDirectory = new BooleanRandomizeParameter(RandomizeIsDirectoryKey);

        private static readonly RandomizeParameter RandomizeLastWriteTimeUtc = new RandomizeParameter(RandomizeLastWriteTimeUtcKey, 1, 100);

        /// <summary>
        /// Length range from 0 to 10,000,000,000 bytes, drawn only for files.
        /// </summary>
        private static readonly RandomizeParameter RandomizeLength = new RandomizeParameter(RandomizeLengthKey, 0, (10L*1000L*1000L*1000L));

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (long) CurrentVersionValue);

        #region Public properties
        
        [DataMember]
        public string FullName {
            get { return _fullName; }
            set { _fullName = value; }
        }

        public string Name {
            get {
                // Returns the text after the last directory separator, so "C:\dir\a.txt" gives
                // "a.txt"; a path with no separator, or null, is returned as is.
                string result = _fullName;

                if (_fullName != null) {
                    var index = _fullName.LastIndexOf(Path.DirectorySeparatorChar);
                    if (0 <= index) {
                        result = _fullName.Substring(index + 1);
                    }
                }
                return (result);
            }
        }

        [DataMember]
        public bool IsDirectory {
            get { return _isDirectory; }
            set { _isDirectory = value; }
        }

        [DataMember]
        public DateTime LastWriteTimeUtc {
            get { return _lastWriteTimeUtc; }
            set { _lastWriteTimeUtc = value; }
        }

        [DataMember]
        public long Length {
            get { return _length; }
            set { _length = value; }
        }
        
        public override byte CurrentVersion => CurrentVersionValue;
        #endregion

        #region Public constructors

        public FlyweightFileInfo() {
        }

        public FlyweightFileInfo(FileInfo fileInfo) {
            SetMembers(fileInfo);
        }

        public FlyweightFileInfo(DirectoryInfo dirInfo) {
            SetMembers(dirInfo);
        }
        #endregion

        #region Public methods
        public static int CompareByLastWriteTimeUtc(FlyweightFileInfo value1, FlyweightFileInfo value2) {
            // Orders by write time alone, earliest first, with the signature of a Comparison
            // delegate for sorting.
            return (value1._lastWriteTimeUtc.CompareTo(value2._lastWriteTimeUtc));
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
            return (RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey));
        }

        public override string ToString() {
            return (_fullName);
        }
        #endregion

        #region IComparable ...
        public override int GetHashCode() {
            // Throws when FullName is null. It ignores case, as Equals does.
            return (StringComparer.OrdinalIgnoreCase.GetHashCode(_fullName));
        }
        #endregion

        #region IComparable<FlyweightFileInfo> Members
        public int CompareTo(FlyweightFileInfo other) {
            // Directories sort before files: -1 when only this is a directory, 1 when only the
            // other is. Paths break ties ignoring case, so "a.txt" precedes "B.txt".
            int ordinal = _isDirectory.Equals(other._isDirectory) ? 0 : _isDirectory ? -1 : 1;
            
            if (ordinal == 0) {
                ordinal = string.Compare(_fullName, other._fullName, StringComparison.OrdinalIgnoreCase);
            }
            return (ordinal);
        }
        #endregion

        #region IPersist Members
        public override void Write(BinaryWriter writer) {
            base.Write(writer);

            // Order must match Read: flag, path, time, length, all after the base class data; the
            // path and the time go through the shared binary helpers.
            writer.Write(_isDirectory);
            BinaryFileUtility.WriteVarString2(writer, _fullName);
            BinaryFileUtility.WriteDateTime(writer, _lastWriteTimeUtc);
            writer.Write(_length);
        }

        public override void Read(BinaryReader reader) {
            base.Read(reader);

            // Reads back in Write's order; any change to one method needs the same change in the
            // other.
            _isDirectory = reader.ReadBoolean();
            BinaryFileUtility.ReadVarString2(reader, ref _fullName);
            BinaryFileUtility.ReadDateTime(reader, ref _lastWriteTimeUtc);
            _length = reader.ReadInt64();
        }
        #endregion

        #region IMonitor Members
        public override string GetMonitorHeader(MonitorFormat format) {
            return (GetMonitorHeader(format, true));
        }

        public override string GetMonitorContent(MonitorFormat format) {
            return (GetMonitorContent(format, true, true));
        }
        #endregion

        #region IEquatable<FlyweightFileInfo> Members
        public bool Equals(FlyweightFileInfo other) {
            // The path is compared ignoring case, matching the case-insensitive hash, so equal
            // objects with a non-null path hash alike; time and length must match exactly.
            return (base.Equals(other) && _isDirectory.Equals(other._isDirectory) && _lastWriteTimeUtc.Equals(other._lastWriteTimeUtc) && _length.Equals(other._length)
                && string.Equals(_fullName, other._fullName, StringComparison.OrdinalIgnoreCase));
        }
        #endregion

        #region IRandomize Members
        public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            base.Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _isDirectory = RandomizeUtility.RandomBoolean(parameters, RandomizeIsDirectory);
            _lastWriteTimeUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeLastWriteTimeUtc);

            // Directories get length 0, matching what SetMembers stores for a DirectoryInfo.
            if (_isDirectory) {
                _length = 0;
            } else {
                _length = RandomizeUtility.RandomLong(parameters, RandomizeLength);
            }

            FullName = RandomizeUtility.RandomString(parameters, RandomizeFullName);
        }
        #endregion

        #region Public methods
        public string GetMonitorHeader(MonitorFormat format, bool includeRowStartAndEnd) {
            // Only HTML output is produced; any other format gives an empty string.
            if (format != MonitorFormat.Html) {
                return (string.Empty);
            }

            var writer = new HtmlWriter();

            // When includeRowStartAndEnd is false, only the header cells are written so a caller
            // can add them to its own row. When it is true, a table and a row are opened and the
            // row is closed.
            if (includeRowStartAndEnd) {
                writer.Table().Tr();
            }
            writer.Th("Name").Th("Is-Directory?").Th("Last-Write-Time (UTC)").Th("Length");
            if (includeRowStartAndEnd) {
                writer.TrEnd();
            }

            return (writer.ToString());
        }

        public string GetMonitorContent(MonitorFormat format, bool includeRowStartAndEnd, bool useAnchors) {
            if (format != MonitorFormat.Html) {
                return (string.Empty);
            }

            var writer = new HtmlWriter();

            // Same row switch as the header: false emits only the four cells.
            if (includeRowStartAndEnd) {
                writer.Tr();
            }
            writer.Td().Nobr();
            if (_fullName != null) {
                // Directories link in bold to the folder query URL and show only the folder name;
                // files link to the single-file query URL and show the file name. Without anchors,
                // the full path is shown unbroken.
                if (useAnchors) {
                    if (_isDirectory) {
                        var dir = new DirectoryInfo(_fullName);
                        writer.Nobr().Bold().Anchor(WcfFileSystemService.GetQueryFilesUrl(_fullName, string.Empty, DateTime.MinValue, 0, 0), dir.Name).BoldEnd().NobrEnd();
                    } else {
                        var file = new FileInfo(_fullName);
                        writer.Nobr().Anchor(WcfFileSystemService.GetQueryFileUrl(_fullName, 0, 0L, false, null), file.Name).NobrEnd();
                    }
                } else {
                    writer.Append(HtmlUtility.Nobr(_fullName));
                }
            } else {
                // A null path still writes a cell, keeping the four columns aligned with the
                // header.
                writer.Append("&nbsp;");
            }
            writer.NobrEnd().TdEnd();
            // A time of DateTime.MinValue and a length of 0 or less render as blank cells, so
            // directories show no length; other times are formatted by DateTimeUtility.
            writer.Td(_isDirectory)
                .Td(_lastWriteTimeUtc.Equals(DateTime.MinValue) ? "&nbsp;" : HtmlUtility.Nobr(DateTimeUtility.GetString(_lastWriteTimeUtc, DateTimeUtility.Format.LocalRoundedYmd)))
                .Td(_length > 0 ? _length.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;", "right");
            if (includeRowStartAndEnd) {
                writer.TrEnd();
            }

            return (writer.ToString());
        }

        public void SetMembers(FileSystemInfo fileSystemInfo) {
            _fullName = fileSystemInfo.FullName;
            // For example, "\\server\d$\logs\a.txt" becomes "d:\logs\a.txt", with the letter
            // keeping the case it had in the path; other paths are stored unchanged.
            var match = RegexNetBiosPath.Match(_fullName);
            if (match.Success) {
                _fullName = string.Format(CultureInfo.InvariantCulture, "{0}:{1}", match.Groups[1].ToString(), match.Groups[2].ToString());
            }
            _lastWriteTimeUtc = fileSystemInfo.LastWriteTimeUtc;

            var fileInfo = fileSystemInfo as FileInfo;
            // Only a FileInfo supplies a length and only a DirectoryInfo sets the directory flag,
            // so any other FileSystemInfo subtype is stored as a file of length 0; FileInfo.Length
            // throws if the file does not exist.
            var dirInfo = fileInfo == null ? fileSystemInfo as DirectoryInfo : null;

            _length = fileInfo != null ? fileInfo.Length : 0;
            _isDirectory = dirInfo != null;
        }
        #endregion
    }
}
