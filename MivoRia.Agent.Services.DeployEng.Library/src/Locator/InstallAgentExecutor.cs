/*
 * Carries out an install-agent directive: turns the first parameter dictionary into install
 * parameters, checks each package URL against local storage, and requests downloads for packages
 * not already held. When a matching local file is found, its name goes to a resolved
 * IWindowsInstallAgentExecutor so the install runs right away; otherwise the download request is
 * sent and a pending context is queued in the shared download queues under the request's message
 * id. CrackUrl validates each URL against the policy's installer file-name pattern and fills in
 * the version when the file name lacks one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autofac;

using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Common.Shared.SafeRegex;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Locator;

/// <summary>
/// Implments <see cref="IExecutor"/>
/// </summary>
internal class InstallAgentExecutor : ExecutorBase
{
    private readonly Regex fileNamePattern;

    private IDownloadQueues _DownloadQueues { get; set; }
    private IMessagingProvider _MessagingProvider { get; set; }
    private IMicroserviceDirectory _MicroserviceDirectory { get; set; }
    protected ILocalStorage _LocalStorage { get; set; }
    protected IContainerScopeProvider _ContainerProvider 
    { get; set; }

    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="scopeProvider"></param>
    /// <param name="platform"></param>
    /// <param name="parameters"></param>
    /// <param name="messageDirectory"></param>
    /// <param name="deployEngPolicy"></param>
    /// <param name="downloadQueues"></param>
    /// <param name="messagingProvider"></param>
    /// <param name="microserviceDirectory"></param>
    /// <param name="messageDispatcher"></param>
    /// <param name="localStorage"></param>
    internal InstallAgentExecutor(IContainerScopeProvider scopeProvider, 
        IPlatform platform, 
        IList<IDictionary<string, IList<string>>> parameters, 
        IMicroserviceDirectory messageDirectory, 
        IDeployEngPolicy deployEngPolicy, 
        IDownloadQueues downloadQueues, 
        IMessagingProvider messagingProvider,
        IMicroserviceDirectory microserviceDirectory,
        IMessageDispatcher messageDispatcher,
        ILocalStorage localStorage)
        : base(scopeProvider, platform, parameters, messageDirectory, deployEngPolicy, messageDispatcher)
    {
        // Built once per executor from the same policy pattern AgentInstallStorage matches file
        // names with, using the policy's named groups for base name, version, portal, build and
        // suffix.
        fileNamePattern = new Regex(_DeployEngPolicy.AgentInstallerFileNamePattern);
        _DownloadQueues = downloadQueues;
        _MessagingProvider = messagingProvider;
        _MicroserviceDirectory = microserviceDirectory;
        _LocalStorage = localStorage;
        _ContainerProvider = scopeProvider;
    }

    /// <inheritdoc />
    public override void Execute()
    {
        try
        {
            // Only the first parameter dictionary is used; GetObject matches each key to a
            // property by lower-cased name and throws KeyNotFoundException for a key with no
            // property.
            var parameters = GetObject<IInstallAgentParameters, InstallAgentParameters>(_Parameters.FirstOrDefault());
            var downloadedFilePath = DownloadPackage(parameters);
            // Null means no local package was found and a download was requested instead, so no
            // install runs in this call.
            if (downloadedFilePath is not null)
            {
                _ContainerProvider.GlobalScope.Resolve<IWindowsInstallAgentExecutor>(new TypedParameter(downloadedFilePath.GetType(), downloadedFilePath)).Execute();
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// This breaks quite a few things out of the url param sting.
    /// </summary>
    /// <param name="parameters"></param>
    /// <param name="url"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="ArgumentException"></exception>
    /// <exception cref="InvalidOperationException"></exception>
    /// <exception cref="UriFormatException"></exception>
    private (string fileAndPath, string fileName, string version) CrackUrl(IInstallAgentParameters parameters, string url)
    {
        if (parameters is null) throw new ArgumentNullException(nameof(parameters));
        if (url is null) throw new ArgumentNullException(nameof(url));
        if (string.IsNullOrWhiteSpace(url))
        {
            throw new ArgumentException($"Parameter must not be an empty string", nameof(url));
        }
        string? fileName = null;
        string version = string.Empty;

        if(Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            // The last path segment is taken as the file name, so a URL ending in a directory
            // fails the pattern and throws below.
            fileName = uri.Segments[uri.Segments.Count() - 1];
            var matches = fileNamePattern.Match(fileName);
            if(matches.Success)
            {
                // matches.Groups.Keys are the capture group
                if (string.IsNullOrEmpty(matches.Groups[_DeployEngPolicy.GroupVersion].Value))
                {
                    // A file name with an empty version group needs PackageVersion to supply one;
                    // otherwise ArgumentException.
                    if (string.IsNullOrEmpty(parameters.PackageVersion)) { throw new ArgumentException("PackageVersion is empty."); }
                    // Rebuilt with dots after the version and portal only, e.g. groups Pkg_, qa,
                    // Release and .msi with version 1.2.3 give Pkg_1.2.3.qa.Release.msi.
                    fileName = matches.Groups[_DeployEngPolicy.GroupBaseName].Value + parameters.PackageVersion + "." +
                                            matches.Groups[_DeployEngPolicy.GroupPortal].Value + "." +
                                            matches.Groups[_DeployEngPolicy.GroupBuild].Value +
                                            matches.Groups[_DeployEngPolicy.GroupSuffix].Value;
                    url = uri.GetLeftPart(UriPartial.Authority) + string.Concat(uri.Segments.Take(uri.Segments.Length - 1)) + fileName;
                    version = parameters.PackageVersion;
                }
                else
                {
                    // The version already in the file name is used; PackageVersion is not
                    // consulted in this branch.
                    version = matches.Groups[_DeployEngPolicy.GroupVersion].Value;
                }
            }
            else
            {
                throw new InvalidOperationException($"fileName is malformed: " + fileName);
            }
        }
        else
        {
            throw new UriFormatException($"url is malformed: " + url);
        }

        return (url, fileName, version);
    }

    /// <summary>
    /// This will decide if the file already found in the download directory should be used.  
    /// If not, it will send a request to start a new download.
    /// </summary>
    private string? DownloadPackage(IInstallAgentParameters parameters)
    {
        if(parameters is null) { throw new ArgumentNullException(nameof(parameters)); }
        if(parameters.Urls is null) { throw new ArgumentNullException($"{nameof(parameters.Urls)}"); }
        if(parameters.Urls.Count == 0) { throw new ArgumentException("Parameter must not be empty", nameof(parameters.Urls)); }

        var downloadedFilePath = default(string?);
        var urls = new List<string>();
        foreach (var url in parameters.Urls)
        {
            var result = CrackUrl(parameters, url);
            string fileAndPath = result.fileAndPath;
            string fileName = result.fileName;

            // A package already in local storage whose signature check passes ends the loop, so
            // later URLs are neither checked nor requested.
            if(_LocalStorage.Exists(fileName) && CompareSignatures(parameters.PackageSignature, _LocalStorage.GetPath(fileName)))
            {
                // Only the file name is kept, not the storage path from GetPath.
                downloadedFilePath = fileName;
                break;
            }
            // Uses the URL as returned by CrackUrl, which carries the rebuilt file name when the
            // version was filled in.
            urls.Add(fileAndPath);
        }

        // We are missing at least one package, so start it downloading.
        if (urls.Count > 0)
        {
            // The parameters' Urls are replaced by just the URLs being requested, and this same
            // parameters object is stored in the pending context.
            parameters.SetUrls(urls);
            // The request's MessageId is what DownloadQueues later matches an arrival against.
            IRequestContentMessage request = _ScopeProvider.GlobalScope.Resolve<IRequestContentMessageFactory>().Create(ConvertUrlListToUriArray(urls), null, null!);

             var downloadPending =  _ScopeProvider.GlobalScope.Resolve<IDownloadPendingContext>(new TypedParameter(typeof(UniqueMessageId), request.MessageId),
                new TypedParameter(typeof(DateTime), DateTime.UtcNow),
                new TypedParameter(typeof(IInstallAgentParameters), parameters));

            // Queued before the request is delivered, so an arrival reported for this MessageId
            // finds its pending context.
            _DownloadQueues.Enqueue(downloadPending);
            _MessageDispatcher.DeliverMessage(request);
        }
        // Null unless a local package was found; a hit after earlier misses both requests the
        // earlier URLs and returns the local name.
        return downloadedFilePath;
    }

    /// <summary>
    /// Converts a string continaing a url to a Uri object. This is useful for <see cref="CommEng.Messages.RequestMessages.RequestContentMessage"/>
    /// </summary>
    /// <param name="urls"></param>
    /// <returns></returns>
    private Uri[] ConvertUrlListToUriArray(IEnumerable<string> urls)
    {
        // Each string must be absolute or new Uri throws UriFormatException; CrackUrl has already
        // checked this for every URL passed in.
        return urls.Select(u => new Uri(u, UriKind.Absolute)).ToArray();
    }
}
