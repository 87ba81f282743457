/*
 * Runs a DNS trace against the host tied to a failed test, as one worker fed by
 * DnsTraceResultsJobPool. Dequeue pulls the next results object from the pool into _results. Run
 * picks the host either from the result's debug-on-error-any host or, in first-child mode, from
 * the name of the first failing waterfall entry of an emulated test result. It switches to a
 * transaction step's data when the step index is above zero. The trace is attached to that result
 * data and kept in _dnsTraceData, which feeds the total test time and the details string.
 */
#region Using Directives

using System;
using System.Linq;
using System.Diagnostics;
using System.Collections.Concurrent;

using MivoRia.Agent.Domain.ValueTypes;

using MivoRia.Common.Interfaces;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Configuration;

using MivoRia.Agent.Dto;
using MivoRia.Agent.Monitor.Hosting;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.BackEndDataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

#endregion

using MivoRia.Hawk.Synthetic.Library;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
   /// <summary>
   /// Each instance of this objec will handle doing the DNS-trace processing for a single task or single test.  This processing is done
   /// apart from the main thread of execution to handle many queued-tasks asyncronosly.  
   /// </summary>
   internal class DnsTraceResultsJob : BaseResultsJob
   {
       #region Constants/Fields
       
       /// <summary>
       /// Holds the trace of the current Run only. It is set to null whenever Run stops early, so
       /// values from an earlier results object are not reused.
       /// </summary>
       private DnsTraceData _dnsTraceData;
       /// <summary>
       /// The pool singleton is captured when the job is constructed. Dequeue, elapsed time and
       /// Close all go through it.
       /// </summary>
       private readonly DnsTraceResultsJobPool _dnsTraceResultsJobPool = DnsTraceResultsJobPool.Instance;
       
       #endregion

      #region Properties

       protected override int MaxAddOnTestAgeSec
       {
           get
           {
               // Taken from the pool's static setting, so every job of this type shares one age
               // limit.
               return DnsTraceResultsJobPool.MaxAddOnTestAgeSec;
           }
       }

       //####################################################################
       protected override int PoolElapsedSeconds
       {
           get
           {
               return _dnsTraceResultsJobPool.TimeBaseElapsedSeconds;
           }
       }

       //####################################################################
       protected override string TimeIntervalMetricPrefix
       {
           get
           {
               return "DnsTraceTestResults";
           }
       }

       //####################################################################
       public override AvailableMonitorType MonitorTypeDefault
       {
           get
           {
               return AvailableMonitorType.HttpSynthetic;
           }
       }

       #endregion

       #region Methods

       //############################################################
       public DnsTraceResultsJob()
      {
      }

      //#####################################################################
      protected override bool Dequeue()
      {
          // Replaces _results with the next queued item. Null means the pool had nothing, and
          // false is returned.
          _results = _dnsTraceResultsJobPool.Dequeue();
          return null != _results;
      }

       //####################################################################
      protected override int CalculateTotalTestTimeMSec()
      {
          // Returns 0 when no trace ran, for example when Run returned before tracing.
          return (null != _dnsTraceData ? _dnsTraceData.SpanMSec : 0);
      }

      //#####################################################################
      protected override bool Run()
      {
          if (false == base.Run())
          {
              _dnsTraceData = null;
              return false;
          }

          var logger = base.Log;
          string testHostForDebugOnError = null;

          //Grab the host from the 'MultiStep-Http' results for a Debug-On-Failure..
          var iDebugOnErrorTestResultsData = _results.ResultsDataFinal as IDebugOnErrorTestResultsData;
          var primaryResultsData = iDebugOnErrorTestResultsData as PrimaryBaseSyntheticNodeTestResultsData;
          // Zero means a non-transactional test. Any higher value selects that step's result data
          // below.
          byte debugOnErrorTransactionStepIndex = _results.DebugOnErrorTransactionStepIndex;

          if (null != primaryResultsData)
          {
              if (0 < debugOnErrorTransactionStepIndex)       //This is a transactional test..
              {
                  // A direct cast, so step data of another type throws InvalidCastException. Null
                  // step data passes the cast and is caught by the check that follows.
                  primaryResultsData = (PrimaryBaseSyntheticNodeTestResultsData)_results.GetTestResultDataByTransactionStepIndex(debugOnErrorTransactionStepIndex);
                  iDebugOnErrorTestResultsData = primaryResultsData as IDebugOnErrorTestResultsData;
              }

              if ((null != primaryResultsData) && (null != iDebugOnErrorTestResultsData))
              {
                  // A false flag means debug-on-failure-any, which uses the host stored on the
                  // result. A true flag means first-child mode, which needs the emulated result
                  // type.
                  if (false == BaseResultsJob.GetDebugOnErrorFirstChildFlag(_results))
                  {
                      //Then we are doing 'Debug-On-Failure-Any'..
                      testHostForDebugOnError = primaryResultsData.HostForDebugOnErrorAny;
                  }
                  else
                  {
                      var primaryResultsDataMultiStepHttp = primaryResultsData as SyntheticNodeEmulatedTestResultsData;

                      if (null != primaryResultsDataMultiStepHttp)
                      {
                          //Then we are doing 'Debug-On-Failure-First-Child'..
                          SyntheticNodeWaterfallMetric waterfallMetricMultiStepHttp = primaryResultsDataMultiStepHttp.GetDebugOnErrorFirstChildFailure();

                          // With no failing child, the host stays null and Run returns false
                          // without tracing.
                          if (null != waterfallMetricMultiStepHttp)
                              testHostForDebugOnError = waterfallMetricMultiStepHttp.Name;
                      }
                  }

                  // Trimming turns a whitespace-only host into an empty string, which the check
                  // below rejects.
                  if (null != testHostForDebugOnError)
                      testHostForDebugOnError = testHostForDebugOnError.Trim();
              }
          }

          if (string.IsNullOrEmpty(testHostForDebugOnError))
          {
              _dnsTraceData = null;
              return false;
          }

          //*******************************************
          //Do the actual processing..
          //*******************************************
          var isMivoRia = BaseResultsJob.GetMivoRiaFlag(_results);
          // MivoRia-flagged tests get the full attempt count, others the lighter one.
          var numberOfAttempts = (isMivoRia ? PingUtility.AttemptsFull : PingUtility.AttemptsLight);
          Uri uri;

          //Determine the 'host' from the URL, if the 'op' is a url..
          if (UrlUtility.UriTryCreate(testHostForDebugOnError, UriKind.Absolute, out uri))
              testHostForDebugOnError = uri.Host;

          LogResultsStart(logger);

          // The logger is passed with 'as Logger', so a logger of any other type reaches DnsTrace
          // as null.
          _dnsTraceData = DnsTraceUtility.DnsTrace(testHostForDebugOnError, isMivoRia, numberOfAttempts, 0, logger as Logger, AvailableMonitorType.HttpSynthetic);

          //Add the results to its parent..
          if (null != _dnsTraceData)
          {
              // The trace is flagged and attached even when it reports an error. Success is judged
              // separately below.
              _dnsTraceData.IsFromDebugOnFailure = true;
              iDebugOnErrorTestResultsData.DnsTrace = _dnsTraceData;
          }

          // Both a missing trace and a trace with HasError count as failure.
          bool success = ((null != _dnsTraceData) && (false == _dnsTraceData.HasError));

          LogResultsEnd(logger, success);

          return success;
      }
      
       //####################################################################
      protected override string GetDetails()
      {
          // Shows "NA" when no trace exists for the current results.
          return string.Format(System.Globalization.CultureInfo.InvariantCulture, "DNSTRACE - {0}", (null != _dnsTraceData ? _dnsTraceData.ToString() : "NA"));
      }


      //############################################################
      internal override void Close()
      {
          // Results are handed back to the pool only in test mode. Otherwise Close does nothing
          // here.
          if (BaseJob.IsInTestMode)
              _dnsTraceResultsJobPool.DoOnJobDone(_results);
      }

      #endregion
   }
}
