using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using MivoRia.Agent.Foundation.Container;
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces;
using MivoRia.Agent.Services.Messages;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using Autofac;
using Autofac.Core;
using MivoRia.Agent.Services.MicroserviceProcess;

#pragma warning disable IDE0130

namespace MivoRia.Agent.Services.DeployEng.Library.Internal;

/// <summary>
/// used to host and manage both a listener and a sender of messages
/// </summary>
internal class DeployEngModel : IDeployEngModel, IDisposable
{
    protected virtual IContainerScopeProvider ContainerProvider { get; set; }
    
    /// <summary>
    /// Get the policy from the container.
    /// </summary>
    protected virtual IDeployEngPolicy DeployEngPolicy { get; set; }
        
    /// <summary>
    /// Get an object that can operate on the file system for the purposes of writing the updated installation binaries to file.
    /// </summary>
    protected virtual IAgentInstallStorage AgentInstallStorage { get; set; }
        
    /// <summary>
    /// Get an object to manage the json formatted text file that contains the agent build version identifier and file timestamp
    /// </summary>
    protected virtual ILocatorScriptStorage LocatorScriptStorage { get; set; }
        
    protected virtual IDownloadQueues DownloadQueues { get; set; }
        
    protected virtual ILocatorParser LocatorParser { get; set; }
    
    protected virtual ILocatorExecutor LocatorExecutor{ get; set; }
        
    /// <summary>
    /// Object to manage access to a microservice/process's ability to dispatch a message.
    /// </summary>
    protected virtual MicroserviceProcess.IMessageDispatcher MessageDispatcher { get; set; }

    /// <summary>
    /// Object to manage access to a directory of other known microservices.
    /// </summary>
    protected virtual IMicroserviceDirectory MicroserviceDirectory { get; set; }

    /// <summary>
    /// Factory to create a new SubscribeToLocatorScriptsMessage object to send to the CommunicationEngine.
    /// </summary>
    protected virtual ISubscribeToLocatorScriptsMessageFactory SubscribeMessageFactory { get; }

   /// <summary>
   /// Time to wait for the downloading of the Locator Script and Installer binaries before assuming failure
   /// </summary>
    protected virtual System.Threading.Timer Timer { get; set; }
  
    /// <summary>
    /// contains the name of the script being processed
    /// </summary>
    private volatile string _processingLocatorScript = string.Empty;
    
    public DeployEngModel(
        IContainerScopeProvider containerProvider,
        ISubscribeToLocatorScriptsMessageFactory subscribeMessageFactory,
        IDeployEngPolicy deployEngPolicy,
        IAgentInstallStorage agentInstallStorage,
        ILocatorScriptStorage locatorScriptStorage,
        IDownloadQueues downloadQueues,
        ILocatorParser locatorParser,
        ILocatorExecutor locatorExecutor,
        MicroserviceProcess.IMessageDispatcher messageDispatcher,
        IMicroserviceDirectory microserviceDirectory
    ) 
    {
        ContainerProvider = containerProvider;
        SubscribeMessageFactory = subscribeMessageFactory;
        DeployEngPolicy = deployEngPolicy;
        AgentInstallStorage = agentInstallStorage;
        LocatorScriptStorage = locatorScriptStorage;
        DownloadQueues = downloadQueues;
        LocatorParser = locatorParser;
        LocatorExecutor = locatorExecutor;
        MessageDispatcher = messageDispatcher;
        MicroserviceDirectory = microserviceDirectory;
    }

    #region message handling

    /// <summary>
    /// Used to store, parse and execute a locator script that has arrived from the CommEng
    /// </summary>
    /// <param name="fileName">name of locator script</param>
    /// <param name="fileTimestamp">timestamp of locator script as determined by CommEng</param>
    /// <param name="content">the actual bytes the file is comprised of</param>
    public virtual void DoLocatorScriptAvailableMessage(string fileName, DateTime fileTimestamp, byte[] content)
    {
        // a script is already being processed, do nothing further
        if (_processingLocatorScript != string.Empty)
            return;

        // Marks a script as in progress so later arrivals are ignored until this one finishes or
        // the download timer fires.
        _processingLocatorScript = fileName;
        
        // Storing the script runs in the background and is not awaited, so parsing below does not
        // depend on the write having completed.
        Task.Run(async () =>
                 {
                     await LocatorScriptStorage.Write(fileName, fileTimestamp, content);
                 });

        // Bytes are decoded as UTF-8 and a leading marker is dropped before parsing, or the parser
        // would see it as the first character of the text.
        string scriptText = RemoveLeadingByte(Encoding.UTF8.GetString(content));
        ILocatorTask? locator = LocatorParser.CreateLocatorTask(scriptText, fileName);
        if(locator != null)
        {
            // The executor runs in the background; this method returns once the timeout timer is
            // armed.
            Task.Run(() =>
                     {
                         LocatorExecutor.Execute(locator);
                     }).ContinueWith(task =>
                     {
                         // a script that cannot be run is reported and ends its install
                         Console.WriteLine($"DeployEng: locator script {fileName} failed: {task.Exception.InnerException.Message}");
                         InstallEnded();
                     }, TaskContinuationOptions.OnlyOnFaulted);

            if(Timer == null)
                Timer = new System.Threading.Timer(WatchForDownloadTimeout);
            // The policy value is in seconds and Change takes milliseconds; the default 7200 gives
            // 7,200,000 ms, two hours. A period of -1 makes the timer fire once only.
            Timer.Change(DeployEngPolicy.MaximumDownloadWaitTime * 1000, -1); 
        }
        else
        {
            // no downloads to wait for, reset for the next locator script arrival
            if(Timer != null)
                Timer.Change(-1, -1);
            // Clearing the marker lets the next locator script be processed.
            _processingLocatorScript= string.Empty;
        }
    }

    /// <summary>
    /// Used to store a downloaded agent file that has arrived from the CommEng and start the install once all downloads are complete
    /// </summary>
    /// <param name="senderId"></param>
    /// <param name="filename">name of agent</param>
    /// <param name="fileTimestamp">timestamp of agent file as determined by CommEng</param>
    /// <param name="content">the actual bytes the file is comprised of</param>
    public virtual void DoDownloadAvailableMessage(UniqueMessageId senderId, string filename, DateTime fileTimestamp, byte[] content)
    {
        // Runs off the calling thread and is not awaited, so an exception thrown inside never
        // reaches the caller; it is reported.
        Task.Run(async () => 
                 {
                     string? destinationPath = await AgentInstallStorage.Write(filename, fileTimestamp, content);
                     if(destinationPath == null)
                        throw new InvalidOperationException("content not written to the file system");
                     
                     // The arrival is recorded only after the file is on disk, so the completion
                     // check below never counts a file that failed to write.
                     DownloadQueues.DownloadArrived(senderId, filename);
                     
                     if (DownloadQueues.DownloadsCompleted)
                     {
                         // The installer is resolved with the name of the file that completed the
                         // set, passed as a typed string parameter.
                         try
                         {
                             ContainerProvider.GlobalScope.Resolve<IWindowsInstallAgentExecutor>(new TypedParameter(filename.GetType(), filename)).Execute();
                         }
                         finally
                         {
                             InstallEnded();
                         }
                     }
                 }).ContinueWith(task => Console.WriteLine($"DeployEng: install of {filename} failed: {task.Exception.InnerException.Message}"),
                     TaskContinuationOptions.OnlyOnFaulted);
    }

    #endregion

    #region public interface

    /// <summary>
    /// collect information about the latest file information on agent release and subscribe
    /// </summary>
    public virtual void SubscribeForLatestLocatorScript()
    {
        // The version and timestamp of the newest stored script go into the subscription.
        ILocalStorageInformation info = LocatorScriptStorage.GetLatestFileInformation();
        ISubscribeToLocatorScriptsMessage message = SubscribeMessageFactory.Create(info.VersionString, info.FileTimestamp);
        MessageDispatcher.DeliverMessage(message);
    }

    #endregion

    #region helper methods
    
    /// <summary>
    /// text isn't in readable format if there's a leading non-ASCII marker, this routine removes it
    /// </summary>
    /// <param name="content"></param>
    /// <returns></returns>
    protected virtual string RemoveLeadingByte(string content)
    {
        // Empty text is returned unchanged, since Substring(0, 1) would throw on it.
        if (content.Length == 0)
            return content;
        // ASCII encoding turns any non-ASCII character into '?', byte 63, so a leading non-ASCII
        // character is detected by that value.
        int value = Encoding.ASCII.GetBytes(content.Substring(0, 1))[0];
        // A real leading '?' also gives 63 and is removed as well.
        if (value == 63)
        {
            content = content.Remove(0, 1);
        }
        return content;
    }

    /// <summary>
    /// an install has ended, done or failed: stop the download timer and take the next locator script
    /// </summary>
    protected virtual void InstallEnded()
    {
        Timer?.Change(-1, -1);
        WatchForDownloadTimeout(null);
    }

    /// <summary>
    /// if a script and corresponding installer don't appear within the timeout interval
    /// declare download failure
    /// </summary>
    protected virtual void WatchForDownloadTimeout(object state)
    {
        // Frees the model to accept a new locator script and drops any partly gathered downloads.
        this._processingLocatorScript = string.Empty;
        DownloadQueues.ClearQueues();
    }
    
     /// <summary>
     /// Only the timer is released; disposedValue stops a second call from disposing it again.
     /// </summary>
     protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                if (Timer != null)
                {
                    Timer.Dispose();
                    Timer = null;
                }
            }

            disposedValue = true;
        }
    }

    public virtual void Dispose()
    {
        Dispose(true);
    }

    private bool disposedValue = false; 

    #endregion
}
