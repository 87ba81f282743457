/*
 * Loads monitor plugins from the assembly paths in a monitor collection, creates each monitor type
 * by name, gives it whichever of four providers it asks for through IRequiresProvider<T>,
 * initializes it with the host context, and maps each of its scheme ids to that instance. The
 * constructor does all of this, storing providers first because initialization hands them out.
 * Callers then reach monitors by scheme: CreateMonitorTestSession opens a session,
 * IsMonitorAvailable checks a URL's scheme, and TemporaryDirectDispatchTest runs one timed page
 * load under a step-time timeout. Creation and initialization failures go to overridable hooks
 * that do nothing here, and that monitor is left out of the table.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using System.Threading;

using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Monitor.Hosting.Support
{
   /// <summary>
   /// A Monitor hosting/loading/dispatching engine that facilitates stateless invocation
   /// of available monitors.
   /// </summary>
   /// <remarks>
   /// - It finds monitor plugins, via an <see cref="ITestMonitorCollection" />.
   /// - For <see cref="ITestMonitor" />-type plugins:
   ///   - It instantiates plugins and tracks them by scheme id via a monitors table.
   ///   - It performs lifecycle management (initialize/teardown).
   ///   - It injects relevant providers as needed.
   ///   - It exposes monitor interface entry points.
   /// </remarks>
   public class TestMonitorsDirector : ITestMonitorsDirector, IDisposable, ITestMonitorsDirectorTemporary
   {
      /// <summary>
      /// for the monitors table:
      ///   keys are monitor scheme ids (i.e. URL schemes- http, https, icmp, etc.)
      ///   values are TestMonitor instances
      /// </summary>
      private IDictionary<string, ITestMonitor> _monitorsTable = new Dictionary<string, ITestMonitor>();

      /// <summary>
      /// Passed to every monitor's Initialize; its TimingProvider also times the page load in
      /// TemporaryDirectDispatchTest.
      /// </summary>
      private ITestMonitorHostContext _hostContext;
      /// <summary>
      /// These four providers are offered to each monitor in InitializeTestMonitorInstance and are
      /// set to null by Dispose.
      /// </summary>
      private IDnsResolverProvider _dnsProvider;
      private IHttpServicesProvider _httpProvider;
      private IPcapServicesProvider _pcapProvider;
      private ISocketServicesProvider _socketsProvider;

      /// <summary>
      /// Disposal is tracked only by the table reference: Dispose(true) sets it to null, so a
      /// second Dispose finds it null and does nothing.
      /// </summary>
      private bool _IsDisposed
      {
         get { return _monitorsTable == null; }
      }


      private TestMonitorsDirector()
      {
      }


      public TestMonitorsDirector(
         ITestMonitorHostContext monitorHostContext,
         IDnsResolverProvider dnsProvider,
         IHttpServicesProvider httpProvider,
         IPcapServicesProvider pcapProvider,
         ISocketServicesProvider socketsProvider,
         ITestMonitorCollection testMonitorCollection)
      {
         // Construct must run first; otherwise InitializeTestMonitorInstance would hand null
         // providers and a null host context to every monitor.
         this.Construct(monitorHostContext, dnsProvider, httpProvider, pcapProvider, socketsProvider);
         // A null collection throws NullReferenceException here. An assembly that fails to load
         // throws out of the constructor, since LoadPluginAssembly has no catch.
         this.CreateMonitorInstances(testMonitorCollection.MonitorsCollection);
      }


      #region IMonitorsHost implementation


      /// <inheritdoc />
      public ICommandExecutorSession CreateMonitorTestSession(string monitorSchemeId, CancellationToken cancellationToken)
      {
         // Null and blank ids are rejected separately: null gives ArgumentNullException, while ""
         // or "  " gives ArgumentException.
         if (monitorSchemeId == null)
            throw new ArgumentNullException(nameof(monitorSchemeId));
         if (string.IsNullOrWhiteSpace(monitorSchemeId))
            throw new ArgumentException("cannot be empty or all-whitespace string", nameof(monitorSchemeId));

         // A token that is already cancelled stops the call before any lookup or session creation.
         cancellationToken.ThrowIfCancellationRequested();

         ITestMonitor testMonitor;

         // The dictionary uses the default string comparer, so ids match case-sensitively. After
         // Dispose the table is null and this lookup throws NullReferenceException.
         if (!_monitorsTable.TryGetValue(monitorSchemeId, out testMonitor))
            throw new NotSupportedException("no monitor for scheme \"" + monitorSchemeId + "\"");

         // The caller owns the returned session and disposes it, as TemporaryDirectDispatchTest
         // does with its own.
         return testMonitor.CreateTestSession(cancellationToken);
      }



      /// <inheritdoc />
      public virtual bool IsMonitorAvailable(Uri url)
      {
         if (url == null)
            throw new ArgumentNullException(nameof(url));

         return _monitorsTable.ContainsKey(url.Scheme);
      }


      /// <inheritdoc />
      public virtual ITestResults TemporaryDirectDispatchTest(Uri url, ITestMonitorCapabilities desiredCapabilities)
      {
         if (url == null)
            throw new ArgumentNullException(nameof(url));
         
         if (desiredCapabilities == null)
            throw new ArgumentNullException(nameof(desiredCapabilities));

         ITestMonitor testMonitor;
         if (!_monitorsTable.TryGetValue(url.Scheme, out testMonitor))
            throw new NotSupportedException("no monitor for scheme: " + url.Scheme);

         //
         // start a test session (a time to get to work...)
         //
         Seconds webDriverTimeoutSecs = (Seconds)desiredCapabilities.Capabilities["common.test.max-step-time"];         
         // The capability must hold a Seconds value for the cast. The TypeConverter registered for
         // Seconds turns it into Milliseconds, because the token source below takes a millisecond
         // delay; for example 30 seconds becomes 30000.
         Milliseconds webDriverTimeoutMs = (Milliseconds)TypeDescriptor
            .GetConverter(typeof(Seconds))
            .ConvertTo(webDriverTimeoutSecs, typeof(Milliseconds));
         ITestResults testResults = null;


         // scope webdriver to timeout
         for(int scope = 0; scope < 1; scope++)
         { 
            // The command session is created with this token, so it is cancelled once the step
            // time has elapsed.
            using (var wdTimeoutTokenSource = new CancellationTokenSource((int)webDriverTimeoutMs))
            using (var cmdExecutorSession = testMonitor.CreateTestSession(wdTimeoutTokenSource.Token))
            {
               // A session that does not implement ICommandExecutorSessionTemporary throws
               // InvalidCastException here.
               var sessionTemporary = (ICommandExecutorSessionTemporary)cmdExecutorSession;

               using (IWebDriverSession wdSession = sessionTemporary.BeginSession(desiredCapabilities))
               {
                  // The measured frame is not kept. The WebDriver session is disposed when this
                  // block ends, before EndSession collects results.
                  _hostContext.TimingProvider.TimeExecution(() => wdSession.Get(url));
               }
               // EndSession runs inside the outer using, before the command session and the token
               // source are disposed.
               testResults = cmdExecutorSession.EndSession();
            }
         }

         return testResults;
      }
      #endregion


      #region IDisposable implementation

      protected virtual void Dispose(bool disposing)
      {
         // This guard makes repeated Dispose calls do nothing.
         if (!_IsDisposed)
         {
            if (disposing)
            {
               // dispose managed state (managed objects).

               _monitorsTable.Clear();
               // Setting the table to null is what makes _IsDisposed true.
               _monitorsTable = null;
               _hostContext = null;
               _dnsProvider = null;
               _httpProvider = null;
               _pcapProvider = null;
               _socketsProvider = null;
            }
         }
      }

      public void Dispose()
      {
        this.Dispose(true);
      }


      private void InternalLoadAssembly(string pluginFile, ref Assembly assembly)
      {
         // Assembly.LoadFile requires an absolute path and throws for a missing or invalid file;
         // nothing here catches that.
         assembly = Assembly.LoadFile(pluginFile);
      }

      #endregion


      /// <summary>
      /// The first monitor to claim a scheme keeps it, and registration follows collection order.
      /// For example, A with {http, https} and then B with {https, ftp} leaves https on A and gives
      /// B only ftp. The duplicate hook is called once, for https, with B's type name.
      /// </summary>
      protected virtual void AddToMonitorsTable(ITestMonitor testMonitor)
      {
         //
         // for each scheme accepted by testMonitor...
         //   cache the testMonitor instance in our monitors table
         //

         foreach(var schemeId in testMonitor.SchemeIds)
         {
            // A scheme listed twice by the same monitor also reaches the duplicate hook, with that
            // monitor's own type name.
            if (_monitorsTable.ContainsKey(schemeId))
            {
               this.HandleDuplicateMonitorSchemeId(schemeId, testMonitor.GetType().FullName);

               //
               // no overwrite: the first monitor registered for a scheme wins
               //
            }
            else
            {
               _monitorsTable[schemeId] = testMonitor;
            }
         }
      }



      /// <summary>
      /// Only stores the references and checks none of them; derived classes can override this to
      /// capture more state.
      /// </summary>
      protected virtual void Construct(
         //
         // constructor params
         //
         ITestMonitorHostContext monitorHostContext,
         IDnsResolverProvider dnsProvider,
         IHttpServicesProvider httpProvider,
         IPcapServicesProvider pcapProvider,
         ISocketServicesProvider socketsProvider)
      {
         this._hostContext = monitorHostContext;
         this._dnsProvider = dnsProvider;
         this._httpProvider = httpProvider;
         this._pcapProvider = pcapProvider;
         this._socketsProvider = socketsProvider;
      }

      protected virtual void CreateMonitorInstances(IEnumerable<ITestMonitorInfo> testMonitorCollection)
      {
         //
         // for each monitor assembly:
         //   1) load it into the app domain
         //   2) create it's ITestMonitor specialization
         //   3) call specialization initialize()...
         //       testMonitor.Initialize(hostContext);
         //   4) add it to our monitorsTable by scheme id...
         //       monitorsTable[schemeId] = testMonitor;
         //

         foreach (var monitorInfo in testMonitorCollection)
         {
            // Monitors are processed in collection order, and that order decides which one keeps a
            // duplicated scheme.
            var monitorAssembly = this.LoadPluginAssembly(monitorInfo.AssemblyLocation);
            var testMonitor = this.CreateTestMonitorInstance(monitorInfo, monitorAssembly);
            // A monitor that could not be created (null) or whose initialization failed is skipped
            // and never placed in the table.
            if (testMonitor != null
                && this.InitializeTestMonitorInstance(testMonitor, monitorAssembly))
            {
               this.AddToMonitorsTable(testMonitor);
            }
         }
      }


      protected virtual ITestMonitor CreateTestMonitorInstance(ITestMonitorInfo monitorInfo, Assembly monitorAssembly)
      {
         ITestMonitor testMonitor = null;

         try
         {
            // Assembly.CreateInstance returns null when no type has that name, and that null is
            // returned without calling the hook. A type that does not implement ITestMonitor, or
            // whose constructor throws, raises an exception that goes to the creation-failure
            // hook.
            testMonitor = (ITestMonitor)monitorAssembly.CreateInstance(monitorInfo.TypeName);
         }
         catch (Exception ex)
         {
            this.HandleTestMonitorInstanceCreationFailure(monitorInfo.TypeName, monitorInfo.AssemblyLocation, ex);
         }

         return testMonitor;
      }


      /// <summary>
      /// Hook for handling a situation where a duplicate schemeId was detected during
      /// monitors loading.
      /// </summary>
      /// <param name="duplicateSchemeId"></param>
      /// <param name="testMonitorFullType"></param>
      protected virtual void HandleDuplicateMonitorSchemeId(string duplicateSchemeId, string testMonitorFullType)
      {
      }


      protected virtual void HandleFatalPluginMonitorException(string testMonitorFullType, string message, Exception innerException)
      {
         // Only the inner exception's message and stack trace are passed on. A
         // FatalPluginMonitorException without an inner exception reaches no further hook.
         if (innerException != null)
            this.HandleFatalPluginMonitorInnerException(innerException.Message, innerException.StackTrace);
      }


      protected virtual void HandleFatalPluginMonitorInnerException(string message, string stackTrace)
      {
      }


      protected virtual void HandleTestMonitorInstanceCreationFailure(string typeName, string assemblyLocation, Exception ex)
      {
      }


      protected virtual void HandleTestMonitorInstanceInitializationFailure(string testMonitorFullType, Exception ex)
      {
      }


      protected virtual bool InitializeTestMonitorInstance(ITestMonitor testMonitor, Assembly monitorAssembly)
      {
         bool success = true;

         //
         // if the plugin wants providers, give it all we have
         //
         try
         {
            // Providers are set before Initialize so the monitor can use them while initializing.
            // If a setter throws, Initialize is skipped and the monitor counts as failed.
            this.SetProviderIfRequired(testMonitor, _dnsProvider);
            this.SetProviderIfRequired(testMonitor, _httpProvider);
            this.SetProviderIfRequired(testMonitor, _pcapProvider);
            this.SetProviderIfRequired(testMonitor, _socketsProvider);

            //
            // call ITestMonitor.Initialize
            //
            ITestMonitorHostContext tmHostContextTemp = _hostContext;
            testMonitor.Initialize(tmHostContextTemp);
         }
         catch (FatalPluginMonitorException ex)
         {
            // The fatal plugin exception is caught before the general catch so it gets its own
            // hook; both paths return false.
            this.HandleFatalPluginMonitorException(testMonitor.GetType().FullName, ex.Message, ex.InnerException);
            success = false;
         }
         catch (Exception ex)
         {
            this.HandleTestMonitorInstanceInitializationFailure(testMonitor.GetType().FullName, ex);
            success = false;
         }

         return success;
      }


      protected virtual Assembly LoadPluginAssembly(string pluginFile)
      {
         Assembly monitorAssembly = null;

         this.InternalLoadAssembly(pluginFile, ref monitorAssembly);

         return monitorAssembly;
      }


      protected virtual void SetProviderIfRequired<T>(ITestMonitor testMonitor, T provider)
      {
         // T is the static type of the field passed in, such as IDnsResolverProvider, so the
         // monitor must implement IRequiresProvider of that type. A null provider is still
         // assigned.
         IRequiresProvider<T> requiresInterface = testMonitor as IRequiresProvider<T>;
         if (requiresInterface != null)
            requiresInterface.Provider = provider;
      }
   }
}
