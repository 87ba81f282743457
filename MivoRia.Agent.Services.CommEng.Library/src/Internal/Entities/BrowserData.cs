/*
 * Reports installed browser versions as comma-separated strings, recomputed on every property
 * read. Only Chrome is looked up: the names of subdirectories under a fixed root are kept when
 * they contain a dotted version number, and the other three properties always return N/A.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using System.IO.Abstractions;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Entities
{
    internal class BrowserData
    {
        #region Data

        protected IFileSystem _fileSystem;

        private const string ChromeRootDirectory = @"/opt/meldalor/hawk/syntheticnode/service/chrome" ;

        private readonly Regex VersionRegEx = new Regex(VersionRegExPattern);

        /// <summary>
        /// Not anchored, so a name only needs to contain digits joined by at least one dot:
        /// '118.0.5993.70' and 'build-1.2' both match, while '118' does not.
        /// </summary>
        private const string VersionRegExPattern = @"(\d+\.)+\d+";
        private const string NAString            = "N/A";

        #endregion Data

        #region Properties

        public virtual string ChromeVersionsInstalled
        {
            get
            {
                return GetInstalledChromeVersions();
            }
        }

        public virtual string IeVersionsInstalled
        {
            get
            {
                return GetInstalledIeVersions();
            }
        }

        public virtual string ChromeFlashVersionsInstalled
        {
            get
            {
                return GetInstalledChromeFlashVersions();
            }
        }

        public virtual string IeFlashVersionsInstalled
        {
            get
            {
                return GetInstalledIeFlashVersions();
            }
        }

        #endregion Properties

        #region Constructors

        public BrowserData(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }
        #endregion Constructors

        #region MethodImpelemntations

        private  string GetInstalledChromeVersions()
        {
            // A missing root yields N/A rather than an empty string.
            if ( !_fileSystem.Directory.Exists( ChromeRootDirectory ) ) return NAString;

            // The query is lazy, so Any() and string.Join each run it and the directory is listed
            // twice per read. With subdirectories '118.0.5993.70', '119.0.6045.105' and 'latest',
            // the result is '118.0.5993.70,119.0.6045.105', in enumeration order.
            var chromeVersions = _fileSystem.Directory.EnumerateDirectories( ChromeRootDirectory )
                                                             .Select( x => Path.GetFileName(x) )
                                                             .Where( x => VersionRegEx.IsMatch(x) );

            return chromeVersions.Any() ? string.Join(",", chromeVersions) :  NAString;
        }


        private  string GetInstalledIeVersions()
        {
            return NAString;
        }

        private  string GetInstalledChromeFlashVersions()
        {
            return NAString;
        }


        private string GetInstalledIeFlashVersions()
        {
            return NAString;
        }

        #endregion MethodImpelemntations
    }
}
