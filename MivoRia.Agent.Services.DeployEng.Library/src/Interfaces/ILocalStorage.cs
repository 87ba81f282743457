using System;
using System.Threading.Tasks;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces
{
    /// <summary>
    /// A directory of downloaded files.
    /// </summary>
    public interface ILocalStorage
    {
        /// <summary>Writes the file and returns its path.</summary>
        Task<string> Write(ILocalStorageInformation localStorageInformation, byte[] content);
        Task<string> Write(string fileName, DateTime fileTimestamp, byte[] content);
        bool Exists(string fileName);
        string GetPath(string fileName);
        ILocalStorageInformation GetLatestFileInformation();
    }
}
