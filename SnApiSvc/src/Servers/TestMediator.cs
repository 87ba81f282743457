/*
 * Tracks test runs per bearer token in a shared dictionary of dictionaries, records per-instance
 * JSON results, and reports status, errors and completion back to callers. Every method that reads
 * or changes ActiveTests locks on that dictionary, and LookupTest relies on its callers holding
 * that lock. A run is added with AddTest and filled in by AddResults as instances finish. It then
 * leaves the dictionary through GetResultAndRemove when collected or AbortAsynchronousTest when
 * cancelled. While a run is open its state is serialized as JSON to a pending log file, which
 * GetResultAndRemove deletes and rewrites under the results directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using MivoRia.Hawk.Agent.Service.Api.Actors;
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using MivoRia.Hawk.Agent.Service.Api.Models;
using Nancy.Json;
using Newtonsoft.Json;

namespace MivoRia.Hawk.Agent.Service.Api.Servers
{
    public class TestMediator : ITestMediator
    {
        /// <summary>
        /// Holds ActiveTests, keyed by bearer token, with each value mapping test ids to runs; that
        /// dictionary object is also the lock used for all access in this class.
        /// </summary>
        private TestTransactionSharedState _SharedState { get; set; }
        /// <summary>
        /// Collects the ErrorEntry values that GetErrors returns; LookupTest adds to it on every
        /// failed lookup.
        /// </summary>
        private IErrorAccumulator _ErrorAccumulator { get; set; }
        private ILoggerWrapper _Logger { get; set; }

        public TestMediator(TestTransactionSharedState sharedState, IErrorAccumulator errorAccumulator, ILoggerWrapper loggerWrapper)
        {
            _ErrorAccumulator = errorAccumulator;
            _Logger = loggerWrapper;

            _SharedState = sharedState;
        }
        
        /// <summary>
        /// A null test is only logged. The token's inner dictionary is created on first use, and a
        /// duplicate TestExecutionId leaves the existing run in place and logs an error instead of
        /// throwing.
        /// </summary>
        public void AddTest(string bearerToken, ITest test)
        {
            if (test == null)
            {
                this._Logger.Error(()=> "test is null");
                return;
            }

            lock (_SharedState.ActiveTests)
            {
                IDictionary<ITestId, ITest> tests = null;
                if (!_SharedState.ActiveTests.TryGetValue(bearerToken, out tests))
                {
                    tests = new Dictionary<ITestId, ITest>();
                    _SharedState.ActiveTests.Add(bearerToken, tests);
                }

                if (tests.ContainsKey(test.TestExecutionId))
                {
                    this._Logger.Error(()=>$"testId {test.TestExecutionId.Value} is not unique");
                    return;
                }
                
                tests.Add(test.TestExecutionId, test);
            }
        }

        /// <summary>
        /// Records one instance's output; testInstance indexes JsonResults and ProcessIds, and
        /// GetErrors pairs JsonResults with TestUrls by position, so all three share the same
        /// layout.
        /// </summary>
        public void AddResults(ITestId testId, int testInstance, string results)
        {
            if (testId == null)
            {
                this._Logger.Error(()=> "test is null");
                return;
            }
            
            ITest test = null;
            lock(_SharedState.ActiveTests)
            {
                // The run is found by comparing the id's Value across every bearer token, so no
                // token is needed here; the first match wins.
                test = (from bt in _SharedState.ActiveTests
                    from t in bt.Value
                    where t.Key.Value == testId.Value
                    select t.Value).FirstOrDefault();

                if (test == null)
                {
                    this._Logger.Error(()=>$"testId {testId} is unknown");
                    return;
                }

                test.JsonResults[testInstance] = results;
                // -1 marks the slot as completed, which GetResults counts as done and
                // AbortAsynchronousTest and AreTestInstancesRunning skip.
                test.ProcessIds[testInstance] = -1;
            
            // Has this test finished?  If so, then record its end time.
            if (test.JsonResults.Count(r => r != null) == test.TestUrls.Count)
            {
                // Example: with three URLs, EndTime is set on the call that brings the count of
                // non-null results to three.
                test.EndTime = DateTime.UtcNow;
            }
            
            // The file name joins the executable name, machine name, start time down to
            // milliseconds and execution id, so GetResultAndRemove can rebuild the same name under
            // the results directory.
            var testPath = Path.Combine(
                "/var/meldalor/hawk/syntheticnode/apisvc/pending",
                $"{Path.GetFileName("/opt/mivoria/bin/snsvctest.exe")}_{Environment.MachineName}_{test.StartTime.ToString("yyyyMMddHHmmssfff")}_{test.TestExecutionId.Value.ToString()}.log");
            
            // Stored so GetResultAndRemove knows which pending file to delete.
            test.TestPath = testPath;
            // This runs under the lock, and the whole run, including results recorded so far, is
            // written again on every call. The file is overwritten each time rather than appended
            // to.
            using (StreamWriter file = File.CreateText(test.TestPath))
            {
                JsonSerializer serializer = new JsonSerializer();
                serializer.Serialize(file, test);
            }
            }
        }
        
        /// <summary>
        /// Returns null when the token or id is unknown. The run is removed under the lock, while
        /// the file work after it runs unlocked on the detached run, so other callers are not held
        /// up by disk I/O.
        /// </summary>
        public IList<string> GetResultAndRemove(string bearerToken, ITestId testId)
        {
            IList<string> rs = null;
            ITest test = null;
            lock (this._SharedState.ActiveTests)
            {
                IDictionary<ITestId, ITest> tests = null;
                if (!this.LookupTest(bearerToken, testId, out tests, out test))
                {
                    return rs;
                }
                
                rs = test.JsonResults;
                tests.Remove(testId);
            }

            try
            {
                // TestPath stays null if AddResults never ran for this run, so there is no pending
                // file to delete.
                if (test.TestPath != null)
                {
                    File.Delete(test.TestPath);
                }
            }
            catch (Exception excp)
            {
                this._Logger.Error(()=> $"Could not find the pending test results at: {test.TestPath}", excp);
            }

            // Move the test info to the completed directory.
            test.TestPath = Path.Combine(
                "/var/meldalor/hawk/syntheticnode/apisvc/test_results",
                $"{Path.GetFileName("/opt/mivoria/bin/snsvctest.exe")}_{Environment.MachineName}_{test.StartTime.ToString("yyyyMMddHHmmssfff")}_{test.TestExecutionId.Value.ToString()}.log");
            // The final copy is written from the removed run object, so the serialized TestPath
            // already points at the results directory.
            using (StreamWriter file = File.CreateText(test.TestPath))
            {
                JsonSerializer serializer = new JsonSerializer();
                serializer.Serialize(file, test);
            }
            
            return rs;
        }        
        
        /// <summary>
        /// On a failed lookup the accumulator's errors are returned as they are, which already
        /// include the entry LookupTest added. Otherwise errors for missing results are appended in
        /// pairs: a summary entry followed by the affected URLs.
        /// </summary>
        public IList<ErrorEntry> GetErrors(string bearerToken, ITestId testId)
        {
            // Do a lookup of the testId and confirm that it exists.  The errors should be returned from GetErrors().
            ITest test;
            lock (_SharedState.ActiveTests)
            {
                IDictionary<ITestId, ITest> tests = null;
                if (!LookupTest(bearerToken, testId, out tests, out test))
                {
                    return _ErrorAccumulator.GetErrors();
                }
            }
            
            // Determine if the test output is consistent.  
            var errors = _ErrorAccumulator.GetErrors();
            ErrorEntry e0 = null;
            ErrorEntry e1 = null;
            // No result at all gives codes 1 and 2, with code 2 listing every URL joined by
            // commas.
            if (test.JsonResults == null || test.JsonResults.Count(r => r != null) == 0)
            {
                // None of the tests executed.
                e0 = new ErrorEntry()
                {
                    code = 1,
                    message = $"error: none of the tests completed"
                };
                this._Logger.Warning(e0);
                
                e1 = new ErrorEntry()
                {
                    code = 2,
                    message = $"{test.TestUrls.Aggregate((a,b) => a + ", " + b)}"
                };
                this._Logger.Warning(e1);
                
                errors = errors.Concat(new List<ErrorEntry>(){e0, e1}).ToList();
            }            
            else if (test.JsonResults.Count(r => r != null) < test.TestUrls.Count())
            {
                // At least one of the tests did not execute.
                e0 = new ErrorEntry()
                {
                    code = 3,
                    message = $"warning: not all tests completed"
                };
                this._Logger.Warning(e0);
                
                // Example: URLs a, b, c with results [r, null, r] give two of three, so code 3 is
                // added and code 4 reads "b"; each URL's index selects the matching JsonResults
                // slot.
                e1 = new ErrorEntry()
                {
                    code = 4,
                    message = $"{test.TestUrls.Where((item, index) => test.JsonResults[index] == null).Aggregate((a,b) => a + ", " + b)}"
                };
                this._Logger.Warning(e1);
                
                errors = errors.Concat(new List<ErrorEntry>(){e0, e1}).ToList();
            }
            
            return errors;
        }
        
        /// <summary>
        /// The run is removed under the lock first, so no other call can find it while its
        /// processes are killed outside the lock.
        /// </summary>
        public void AbortAsynchronousTest(string bearerToken, ITestId testId)
        {
            // Do a lookup of the testId and confirm that it exists.  The errors should be returned from GetErrors().
            ITest test;
            int[] processIds = null;
            lock (_SharedState.ActiveTests)
            {
                IDictionary<ITestId, ITest> tests = null;
                if (!LookupTest(bearerToken, testId, out tests, out test))
                {
                    return;
                }

                processIds = test.ProcessIds;
                tests.Remove(testId);
            }
           
            // Kill the processes.            
            foreach (int id in processIds)
            {
                // Only ids that still belong to a running test process are killed.
                if (id <= 0 || OsDependentWork.ProcessHasExited(id, Program.SnsvctestPath))
                {
                    continue;
                }
                // ProcessHasExited is checked first, yet the process can still end before Kill
                // runs; the two handlers below cover that gap.
                try
                {
                    // An id that is no longer running throws ArgumentException,
                    // which is ignored below.
                    using (var process = Process.GetProcessById(id))
                    {
                        process.Kill();
                    }
                }
                catch (ArgumentException )
                {
                    // The process was not running at the time that we attempted
                    // to kill it.  Just ignore it.
                }
                catch (InvalidOperationException )
                {
                    // The process no longer existed.  Ignore this exception.
                }
            }
        }
        
        /// <summary>
        /// The query is materialized with ToList inside the lock so it does not run after the lock
        /// is released. An unknown token yields an empty list. Slots with positive ids count as
        /// running and -1 as completed; other values count as neither.
        /// </summary>
        public IEnumerable<ITestStatus> GetResults(string bearerToken)
        {
            IEnumerable<TestStatus> results = new List<TestStatus>();
            lock (_SharedState.ActiveTests)
            {
                results = (from bt in this._SharedState.ActiveTests
                    where bt.Key == bearerToken
                    from test in bt.Value
                    select new TestStatus()
                    {
                        TestId = test.Value.TestExecutionId.Value.ToString(),
                        TestType = test.Value.TestType,
                        RunningTests = test.Value.ProcessIds != null ? test.Value.ProcessIds.Count(p => p > 0) : 0,
                        CompletedTests = test.Value.ProcessIds != null ? test.Value.ProcessIds.Count(p => p == -1) : 0
                    }).ToList();
            }
            return results;
        }
        
        /// <summary>
        /// Returns false for an unknown run; otherwise true when at least one positive id still
        /// belongs to a live process. Unlike AbortAsynchronousTest, this leaves the run in the
        /// dictionary.
        /// </summary>
        public bool AreTestInstancesRunning(string bearerToken, ITestId testId)
        {
            // Do a lookup of the testId and confirm that it exists.  The errors should be returned from GetErrors().
            ITest test;            
            lock (_SharedState.ActiveTests)
            {
                IDictionary<ITestId, ITest> tests = null;
                if (!LookupTest(bearerToken, testId, out tests, out test))
                {
                    return false;
                }                
            }

            int countExecuting = 0;
            foreach (int id in test.ProcessIds)
            {
                if (id > 0 && !OsDependentWork.ProcessHasExited(id, Program.SnsvctestPath))
                {
                    countExecuting++;
                }
            }
            return countExecuting > 0;
        }
        
       /// <summary>
       /// Callers must hold the ActiveTests lock, since the dictionaries are read here without one.
       /// Both out values start null; an unknown token or id logs a code 1 entry and adds it to the
       /// accumulator before returning false.
       /// </summary>
       private bool LookupTest(string bearerToken, ITestId testId,
           out IDictionary<ITestId, ITest> tests, out ITest test)
       {
           tests = null;
           test = null;
           if (testId == null)
           {
               this._Logger.Error(()=> "testId is null");
               return false;
           }
           
           // See if the bearerToken is known.
           if (!_SharedState.ActiveTests.TryGetValue(bearerToken, out tests))
           {
               var err = new ErrorEntry
               {
                   code = 1,
                   message = "error: the bearerToken is not valid"
               };
               this._Logger.Error(err);
               _ErrorAccumulator.Errors.Add(err);
               return false;
           }
           
           // See if the testId is known.
            if (!tests.TryGetValue(testId, out test))
            {
                var err = new ErrorEntry
                {
                    code = 1,
                    message = $"error: the testId {testId.Value} is not valid"
                };
                this._Logger.Error(err);
                _ErrorAccumulator.Errors.Add(err);
                return false;
            }

            return true;
       } 
    }
}
