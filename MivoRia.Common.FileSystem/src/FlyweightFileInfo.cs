/*
 * Holds a compact record of one file or directory entry: full path, directory flag, last write
 * time in UTC and length. SetMembers builds it from a FileInfo or DirectoryInfo and rewrites
 * administrative-share network paths to drive-letter form. The same four fields go through
 * data-contract serialization, through the versioned binary Write and Read pair, and through
 * Randomize for generated values. Ordering puts directories before files and then sorts by path
 * ignoring case, while hashing and equality also ignore path case. GetMonitorHeader and
 * GetMonitorContent render the fields as matching HTML header and data cells, optionally linking
 * entries to file-system service query URLs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Shared.SafeRegex;

namespace MivoRia.Common.FileSystem
{
    [DataContract(Namespace = "mivoria.com")]
    public class FlyweightFileInfo : BaseVersionedData,
                                      IComparable<FlyweightFileInfo>,
                                      IEquatable<FlyweightFileInfo>,
                                      IRandomize
    {
        /// <summary>
        /// Reported through CurrentVersion and passed as the current version to
        /// GetVersionParameters and to the version randomize parameter.
        /// </summary>
        public const byte               CurrentVersionValue         = 1;
        /// <summary>
        /// Keys naming the static randomize parameters declared further down; the version key is
        /// also handed to RandomizeUtility.GetVersionParameters.
        /// </summary>
        public const string             RandomizeFullNameKey        = "FlyweightFileInfo.FullName";
        public const string             RandomizeIsDirectoryKey     = "FlyweightFileInfo.IsDirectory";
        public const string             RandomizeLastWriteTimeUtcKey= "FlyweightFileInfo.LastWriteTimeUtc";
        public const string             RandomizeLengthKey          = "FlyweightFileInfo.Length";
        public const string             RandomizeVersionKey         = "FlyweightFileInfo.Version";
        
        private bool                    _isDirectory;
        private DateTime                _lastWriteTimeUtc;
        /// <summary>
        /// Stays 0 for directories, both in SetMembers and in Randomize.
        /// </summary>
        private long                    _length;
        private string                  _fullName;

        [DataMember]
        public string                   FullName
        {
            get                         { return _fullName; }
            set                         { _fullName = value; }
        }
        
        public string                   Name
        {
            // Returns the text after the last platform directory separator, so "C:\data\log.txt"
            // gives "log.txt" on Windows; a path with no separator is returned whole, a trailing
            // separator gives an empty string, and a null path stays null.
            get                         
            {
                var s                   = _fullName;
                if (s != null)
                {
                    var x               = _fullName.LastIndexOf(Path.DirectorySeparatorChar);
                    if (0 <= x)
                    {
                        s               = s.Substring(x + 1);
                    }
                }
                return                  s;
            }
        }
        
        [DataMember]
        public bool                     IsDirectory
        {
            get                         { return _isDirectory; }
            set                         { _isDirectory = value; }
        }
        
        [DataMember]
        public DateTime                 LastWriteTimeUtc
        {
            get                         { return _lastWriteTimeUtc; }
            set                         { _lastWriteTimeUtc = value; }
        }
        
        [DataMember]
        public long                     Length
        {
            get                         { return _length; }
            set                         { _length = value; }
        }

        public override byte            CurrentVersion
                                        { get { return CurrentVersionValue; } }

        public                          FlyweightFileInfo   ()
        {
        }

        public                          FlyweightFileInfo   ( FileInfo fileInfo )
        {
            SetMembers                  ( fileInfo );
        }

        public                          FlyweightFileInfo   ( DirectoryInfo dirInfo )
        {
            SetMembers                  ( dirInfo );
        }

        /// <summary>
        /// Orders oldest first by timestamp alone and can be passed as a Comparison delegate to a
        /// sort; both arguments must be non-null because their fields are read directly.
        /// </summary>
        public static int               CompareByLastWriteTimeUtc(
            FlyweightFileInfo           value1,
            FlyweightFileInfo           value2 )
        {
            var t                       = value1._lastWriteTimeUtc.CompareTo( value2._lastWriteTimeUtc );
            return                      t;
        }

        public static IDictionary<string, RandomizeParameter>
                                        GetVersionParameters(
            byte                        version,
            IDictionary<string, RandomizeParameter>
                                        parameters )
        {
            // Delegates to RandomizeUtility with this type's current version and version key.
            var t                       = RandomizeUtility.GetVersionParameters( version, parameters, CurrentVersionValue, RandomizeVersionKey );
            return                      t;
        }

        public override string          ToString            ()
        {
            return                      _fullName;
        }
        
        public override int             GetHashCode         ()
        {
            // Hashes only the path, ignoring case; Equals also requires equal paths ignoring case,
            // so equal entries always share a hash, and a null path hashes to 0.
            return                      _fullName != null ? StringComparer.OrdinalIgnoreCase.GetHashCode( _fullName ) : 0;
        }

        /// <summary>
        /// Matches paths made of two leading backslashes, a host name, a backslash, one drive
        /// letter with a dollar sign, then a separator and the rest; group 1 captures the letter
        /// and group 2 the remainder including its leading separator.
        /// </summary>
        private static readonly Regex           RegexNetBiosPath        = new Regex( @"^\\\\[^\\]+\\([a-z])\$([\\\/].+)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled, "/home/serveruser/JenkinsWorkArea/feature_ondemand/agent_ws/apps/Common/FileSystem/FlyweightFileInfo.cs", "RegexNetBiosPath", 38 );

        public int                      CompareTo           ( FlyweightFileInfo other )
        {
            // If this is a directory and other is not, the result is -1, and the reverse gives 1;
            // only entries of the same kind fall through to the path comparison. other must not be
            // null.
            var t                       = _isDirectory.Equals( other._isDirectory ) ? 0 : _isDirectory ? -1 : 1;
            if (t == 0)
            {
                // Case is ignored, so "C:\A" against "c:\b" compares negative.
                t                       = string.Compare( _fullName, other._fullName, StringComparison.OrdinalIgnoreCase );
            }
            return                      t;
        }

        public override void            Write               (    BinaryWriter writer )
        {
            // Write and Read must use the same field order: base data, directory flag, path, time,
            // then length. Changing one side alone shifts every later field.
            base.Write                  ( writer );
            writer.Write                ( _isDirectory );
            BinaryFileUtility.WriteVarString2( writer, _fullName );
            BinaryFileUtility.WriteDateTime ( writer, _lastWriteTimeUtc );
            writer.Write                ( _length );
        }
        
        public override void            Read                ( BinaryReader reader )
        {
            // Mirrors Write's order exactly, reading back into the same fields.
            base.Read                   ( reader );
            _isDirectory                = reader.ReadBoolean();
            BinaryFileUtility.ReadVarString2( reader, ref _fullName );
            BinaryFileUtility.ReadDateTime  ( reader, ref _lastWriteTimeUtc );
            _length                     = reader.ReadInt64();
        }
        
        public override string          GetMonitorHeader    ( MonitorFormat format )
        {
            // Defaults to emitting the row start and end.
            return                      GetMonitorHeader( format, true );
        }

        public override string          GetMonitorContent   ( MonitorFormat format )
        {
            // Defaults to emitting the row start and end and to linking the path.
            return                      GetMonitorContent( format, true, true );
        }
        
        public bool                 Equals( FlyweightFileInfo other )
        {
            // Also requires base equality; the path is compared ignoring case, while the flag,
            // time and length must match exactly.
            var t                   = base.Equals( other ) &&
                                      _isDirectory.Equals( other._isDirectory ) &&
                                      _lastWriteTimeUtc.Equals( other._lastWriteTimeUtc ) &&
                                      _length.Equals( other._length ) &&
                                      string.Equals( _fullName, other._fullName, StringComparison.OrdinalIgnoreCase );
            return                  t;
        }

        public void                 Randomize( IDictionary<string, RandomizeParameter> parameters )
        {
            Version                 = RandomizeUtility.RandomByte( parameters, RandomizeVersion );
            _isDirectory            = RandomizeUtility.RandomBoolean( parameters, RandomizeIsDirectory );
            _lastWriteTimeUtc       = RandomizeUtility.RandomDateTime  ( parameters, RandomizeLastWriteTimeUtc );
            // Length is randomized only for files, so a generated directory keeps the zero length
            // that SetMembers also gives directories.
            if (!_isDirectory)
            {
                _length             = RandomizeUtility.RandomLong  ( parameters, RandomizeLength );
            }
            else
            {
                _length             = 0;
            }

            FullName                = RandomizeUtility.RandomString( parameters, RandomizeFullName );
            // never call base.Randomize(), since base.Full name is 'read only' version.
        }

        public string               GetMonitorHeader    ( MonitorFormat format, bool includeRowStartAndEnd )
        {
            var w                   = new HtmlWriter();
            if (includeRowStartAndEnd)
            {
                // Opens a table and a row only when asked, so a caller building a larger table can
                // pass false and wrap the cells itself.
                w.Table().Tr();
            }
            // Column order must match the cells that GetMonitorContent emits.
            w.Th                    ( "Name" )
                .Th                 ( "Is-Directory?" )
                .Th                 ( "Last-Write-Time (UTC)" )
                .Th                 ( "Length" );
            if (includeRowStartAndEnd)
            {
                w.TrEnd();
            }
            return                      w.ToString();
        }

        public string               GetMonitorContent   ( MonitorFormat format, bool includeRowStartAndEnd, bool useAnchors )
        {
            var w                   = new HtmlWriter();
            if (includeRowStartAndEnd)
            {
                w.Tr();
            }
            w.Td().Nobr();
            if (_fullName != null)
            {
                if (useAnchors)
                {
                    // Directories link in bold to the service's query-files URL for this path, and
                    // files link to its query-file URL.
                    if (_isDirectory)
                    {
                        // Used only for its Name as link text, so "C:\data\logs" displays "logs".
                        var dirInfo = new DirectoryInfo( _fullName );

                        w.Nobr().Bold()
                            .Anchor ( WcfFileSystemService.GetQueryFilesUrl( _fullName, string.Empty, DateTime.MinValue, 0, 0 ), dirInfo.Name )
                         .BoldEnd().NobrEnd();
                    }
                    else
                    {
                        var fileInfo= new FileInfo( _fullName );

                        w.Nobr()
                            .Anchor ( WcfFileSystemService.GetQueryFileUrl( _fullName, 0, 0, false ), fileInfo.Name )
                         .NobrEnd();
                    }
                }
                else
                {
                    // Without anchors the full path is shown unbroken instead of the short name.
                    w.Append        ( HtmlUtility.Nobr( _fullName ) );
                }
            }
            else
            {
                // A null path still yields a filled cell, so the row keeps its column alignment.
                w.Append            ( "&nbsp;" );
            }
            w.NobrEnd().TdEnd();
            // An unset time (DateTime.MinValue) and a zero or negative length render as
            // non-breaking spaces. Length uses invariant "n0" formatting, so 1234567 shows as
            // "1,234,567", right-aligned.
            w.Td                    ( _isDirectory )
             .Td                    ( !_lastWriteTimeUtc.Equals( DateTime.MinValue) ? HtmlUtility.Nobr( DateTimeUtility.GetString( _lastWriteTimeUtc, DateTimeUtility.Format.MmmDdYyyyHhMmSsZzzZzzz ) ) : "&nbsp;" )
             .Td                    ( 0 < _length ? _length.ToString( "n0",CultureInfo.InvariantCulture ) : "&nbsp;", "right" );
            if (includeRowStartAndEnd)
            {
                w.TrEnd();
            }
            return                      w.ToString();
        }

        /// <summary>
        /// Default parameters that Randomize passes to RandomizeUtility, each keyed by the matching
        /// public key constant.
        /// </summary>
        private static readonly RandomizeParameter
                                        RandomizeFullName           = new EnglishStringRandomizeParameter( RandomizeFullNameKey, RandomizeStringCase.Random, 8, 255 );
        private static readonly RandomizeParameter
                                        RandomizeIsDirectory        = new BooleanRandomizeParameter( RandomizeIsDirectoryKey );
        private static readonly RandomizeParameter
                                        RandomizeLastWriteTimeUtc   = new RandomizeParameter( RandomizeLastWriteTimeUtcKey, 1, 100 );
        private static readonly RandomizeParameter
                                        RandomizeLength             = new RandomizeParameter( RandomizeLengthKey, 0, 10000000000 );
        private static readonly RandomizeParameter
                                        RandomizeVersion            = new RandomizeParameter( RandomizeVersionKey, CurrentVersionValue );

        public void                 SetMembers( FileSystemInfo fileSystemInfo )
        {
            // fileSystemInfo must not be null, since its FullName is read directly.
            _fullName               = fileSystemInfo.FullName;

            // Convert network-based path to exception-free local path if it maps to drive-mapped local path.
            var match               = RegexNetBiosPath.Match( _fullName );
            // For example, "\\host\c$\data\a.txt" becomes "c:\data\a.txt"; paths that do not
            // match, including ordinary shares, keep their form.
            if (match.Success)
            {
                _fullName           = string.Format( CultureInfo.InvariantCulture, "{0}:{1}", match.Groups[ 1 ], match.Groups[ 2 ] );
            }

            _lastWriteTimeUtc                               = fileSystemInfo.LastWriteTimeUtc;
            var fileInfo            = fileSystemInfo as    FileInfo;
            // Tested as a DirectoryInfo only when it is not a FileInfo; any other FileSystemInfo
            // subclass ends up as a non-directory with length 0.
            var dirInfo             = fileInfo != null ? null : fileSystemInfo as DirectoryInfo;
            _length                                          = fileInfo != null ? fileInfo.Length : 0;
            _isDirectory                                      = dirInfo  != null;
        }
    }
}
