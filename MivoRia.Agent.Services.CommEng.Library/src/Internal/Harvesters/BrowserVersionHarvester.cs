/*
 * Serves one BrowserData instance built over the given file system.
 */
using MivoRia.Agent.Foundation.Logging;
using MivoRia.Agent.Services.CommEng.Library.Internal.Entities;
using MivoRia.Agent.Services.CommEng.Library.Interfaces.Harvesters;

using Microsoft.Win32;

using System.IO.Abstractions;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Harvesters
{
    internal class BrowserVersionHarvester : IBrowserVersionHarvester
    {
        public BrowserData MostRecentBrowserData
        {
            get
            {
                // Each read rescans the Chrome directory to build a text such as 'ChromeVersions:
                // N/A' for the hook, which does nothing unless overridden; the returned object's
                // properties scan again when they are read.
                HandleNewBrowserData( "ChromeVersions: " + _BrowserData.ChromeVersionsInstalled);
                return _BrowserData;
            }
        }

        private readonly BrowserData _BrowserData;

        public BrowserVersionHarvester(IFileSystem fileSystem)
        {
            _BrowserData = new BrowserData(fileSystem);
        }

        protected virtual void HandleNewBrowserData(string browserData)
        {
        }
    }
}
