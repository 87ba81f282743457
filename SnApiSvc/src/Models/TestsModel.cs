/*
 * Serves the test endpoints by delegating to the test mediator. Listing, fetching, deleting and
 * posting results each log their route and call the mediator. GetTest answers with a code 202
 * entry while instances are still running; otherwise it returns the mediator's errors and takes
 * the stored JSON results out of the mediator. TestAsync builds a fresh Test, gives it to a new
 * ActorFactory together with the configuration, accumulator, logger and network mediator,
 * initializes the factory and then asks it for an actor.
 */
using MivoRia.Hawk.Agent.Service.Api.Actors;
using MivoRia.Hawk.Agent.Service.Api.Extensions;
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Service.Api.Models
{
    public class TestsModel: ITestsModel
    {
        private ITestMediator _TestMediator
        {
            get;
            set;
        }
        private IHawkSyntheticNodeServiceConfig _HawkSyntheticNodeServiceConfig
        {
            get;
            set;
        }
        private IErrorAccumulator _ErrorAccumulator
        {
            get;
            set;
        }
        private ILoggerWrapper _Logger
        {
            get;
            set;
        }
        private INetworkMediator _NetworkMediator
        {
            get;
            set;
        }

        public TestsModel( ITestMediator testOrchestrator, IHawkSyntheticNodeServiceConfig hawkSyntheticNodeServiceConfig, 
            IErrorAccumulator errorAccumulator, ILoggerWrapper loggerWrapper, INetworkMediator networkMediator )
        {
            this._TestMediator = testOrchestrator;
            this._HawkSyntheticNodeServiceConfig = hawkSyntheticNodeServiceConfig;
            this._ErrorAccumulator = errorAccumulator;
            this._Logger = loggerWrapper;
            this._NetworkMediator = networkMediator;
        }

        /// <summary>
        /// The errors here come from the error accumulator and not from the mediator, unlike
        /// GetTest and DeleteTest.
        /// </summary>
        public IResults GetTests(string bearerToken)
        {
            _Logger.Info(() => { return "GET /tests"; });

            IEnumerable<ITestStatus> results = _TestMediator.GetResults( bearerToken );

            return new Results()
            {
                results = new Dictionary<string, object>
                {
                    { "dictionary", results },
                },

                errors = _ErrorAccumulator.GetErrors()
            };
        }

        public IResults GetTest( string bearerToken, ITestId testExecutionId )
        {
            _Logger.Info(() => { return string.Format( "GET /tests/{0}", testExecutionId.Value ); });

            Results results = null;
            // While instances are running, the response has only the code 202 entry, results stays
            // null and nothing is removed, so the caller can ask again later.
            if( _TestMediator.AreTestInstancesRunning( bearerToken, testExecutionId ) )
            {
                results = new Results()
                {
                    errors = new List<ErrorEntry>()
                    {
                        new ErrorEntry() {
                            message = "There are still test instances running.",
                            code = 202 }
                    }
                };
            }
            else
            {
                // Errors are read before the results are taken out; both come from the mediator
                // for this token and execution id, not from the error accumulator.
                IList<ErrorEntry> errors = _TestMediator.GetErrors( bearerToken, testExecutionId );

                // extract all jsonResult
                IList<string> jsonResults = _TestMediator.GetResultAndRemove( bearerToken, testExecutionId );

                results = new Results()
                {
                    results = new Dictionary<string, object>
                {
                    { "dictionary", jsonResults },
                },

                    errors = errors
                };
            }

            return results;
        }

        public IResults DeleteTest( string bearerToken, ITestId testExecutionId )
        {
            _Logger.Info(() => { return string.Format( "DELETE /tests/{0}", testExecutionId.Value ); });

            // Get any existing errors.
            IList<ErrorEntry> errors = _TestMediator.GetErrors( bearerToken, testExecutionId );

            // Kills and removes any running tests.
            _TestMediator.AbortAsynchronousTest( bearerToken, testExecutionId );

            // The errors were read before AbortAsynchronousTest ran, and the payload is an empty
            // string.
            return new Results()
            {
                results = new Dictionary<string, object>
                {
                    { "dictionary", "" },
                },
                errors = errors
            };
        }

        public IResults TestAsync( string bearerToken, IDictionary<string, string> parameters )
        {
            _Logger.Info(() => { return "POST /tests/async: parameters=" + parameters.ItemsToString( "{0}=\"{1}\" " ); } );

            Test test = new Test();
            IActorFactory actorFactory = new ActorFactory( test, _TestMediator, _HawkSyntheticNodeServiceConfig,
                _ErrorAccumulator, _Logger, _NetworkMediator );

            actorFactory.Initialize( bearerToken, parameters, true );
            IActor actor = actorFactory.CreateActor( bearerToken );

            // When CreateActor returns null, the second response below carries an empty
            // "dictionary" and the accumulated errors.
            if( actor != null )
            {
                // The execution id is filled in and testsScheduled is "1" only when the factory
                // left at least one URL in test.TestUrls; with zero URLs the id is empty and
                // testsScheduled is "0".
                return new Results()
                {
                    results = new Dictionary<string, object>
                    {
                        {"testExecutionId", test.TestUrls.Count > 0? actor.Test.TestExecutionId.Value.ToString() : "" },
                        {"testsScheduled", ""+ (test.TestUrls.Count > 0 ? 1 : 0) }
                    },

                    errors = _ErrorAccumulator.GetErrors()
                };

            }
            
            return new Results()
            {
                results = new Dictionary<string, object>
                {
                    { "dictionary", "" }, 
                },

                errors = _ErrorAccumulator.GetErrors()
            };

        }

        public int PostTestResult(ITestId testExecutionId, int testInstance, string result)
        {
            _Logger.Info(() => { return string.Format("POST /tests/result/{0}/{1}", testExecutionId.Value, testInstance.ToString()); });

            this._TestMediator.AddResults(testExecutionId, testInstance, result);
            // Answers 200 whenever AddResults returns; any exception it throws passes to the
            // caller.
            return 200;
        }
    }
}
