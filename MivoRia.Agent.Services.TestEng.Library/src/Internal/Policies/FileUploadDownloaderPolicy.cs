using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Policy;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies;

/// <summary>
/// Defines a file upload/downloader policy object.
/// </summary>
internal class FileUploadDownloaderPolicy : Policy, IFileUploadDownloaderPolicy
{
    #region IFileUploadDownloaderPolicy Members

    /// <summary>
    /// Time-out for file downloads.
    /// </summary>
    public Seconds DownloadTimeout { get; protected set; } = Default.DownloadTimeout;

    /// <summary>
    /// Gets the directory where downloaded files are cached.
    /// </summary>
    public string DownloadCacheFileDir { get; protected set; } = Default.DownloadCacheFileDir;

    #endregion // IFileUploadDownloaderPolicy Members

    #region Constructors

    /// <summary>
    /// Initializes a new instance of <see cref="FileUploadDownloaderPolicy"/>.
    /// </summary>
    /// <param name="systemPolicy">Parent policy.</param>
    /// <param name="policyDictionary">Policy dictionary to initialize from, if any.</param>
    public FileUploadDownloaderPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary) : base(systemPolicy, policyDictionary)
    {
    }

    #endregion // Constructors

    #region Private Classes

    /// <summary>
    /// Defaults are a 30-second download timeout and an absolute cache directory path ending in a
    /// slash.
    /// </summary>
    private static class Default
    {
        public static readonly Seconds DownloadTimeout = new Seconds(30);
        public static readonly string DownloadCacheFileDir = @"/var/MivoRia/Agent/Services/TestEng/Cache/TestFiles/";
    }

    #endregion // Private Classes
}
