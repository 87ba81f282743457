/*
 * Maps the test routes onto ITestsModel calls. The client-facing handlers pass the bearer token
 * read by the base class and wrap route GUIDs in TestId, and they return the model's results as
 * JSON. Fetching one test turns the first positive error code into the HTTP status. Starting a
 * test asynchronously reads a JSON map of strings from the body. The result-posting route serves
 * only loopback callers and does not use a token.
 */
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using MivoRia.Hawk.Agent.Service.Api.Models;
using Nancy;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO;

namespace MivoRia.Hawk.Agent.Service.Api.NancyModules
{
    public class TestsNancyModule : BaseNancyModule, ITestsNancyModule
    {
        private ITestsModel _testsModel;

        public TestsNancyModule(
            ITestMediator testOrchestrator
            ,ITokenService tokenService
            ,ILoggerWrapper loggerWrapper
            , ITestsModel testsModel
            ) : base(testOrchestrator, tokenService, loggerWrapper)
        {
            _testsModel = testsModel;

            Get("tests", _ =>
            {
                return Response.AsJson(_testsModel.GetTests(GetBearerToken()), HttpStatusCode.OK);
            });

            Get("tests/{testExecutionId:guid}", parameters =>
            {
                IResults results = _testsModel.GetTest(GetBearerToken(), new TestId(parameters.TestExecutionId));
                int responseCode = 200;
                // Errors are scanned in order, and the first code above zero becomes the status.
                // For example, codes 0, 404, 500 give 404. An empty list or all-zero codes keep
                // 200.
                foreach(ErrorEntry errorEntry in results.errors)
                {
                    if(errorEntry.code > 0)
                    {
                        responseCode = errorEntry.code;
                        break;
                    } 
                }
                // The interface result is cast to the concrete Results type before it is
                // serialized.
                return Response.AsJson((Results)results, (HttpStatusCode)responseCode);
            });            
            
            Delete("tests/{testExecutionId:guid}", parameters =>
            {   
                // The response status is always 200 here, whatever the model reports.
                return Response.AsJson((Results)_testsModel.DeleteTest(GetBearerToken(), new TestId(parameters.TestExecutionId)), HttpStatusCode.OK);
            });

            Post("tests/async", _ =>
            {
                Dictionary<string, string> formData;
                using (var reader = new StreamReader(Request.Body))
                {
                    // The whole body is read and parsed as one JSON object into string keys and
                    // values, which are passed unchanged to the model.
                    formData = JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd());
                }

                return Response.AsJson((Results)_testsModel.TestAsync(GetBearerToken(), formData), HttpStatusCode.OK);
            });

            Post("tests/result/{testExecutionId:guid}/{testInstance:int}", parameters =>
            {
                if(Request.UserHostAddress == "localhost" || Request.UserHostAddress == "127.0.0.1" || Request.UserHostAddress == "::1")
                {
                    string testResult;
                    using (var reader = new StreamReader(Request.Body))
                    {
                        // The raw body text is passed on as the test result, without parsing.
                        testResult = reader.ReadToEnd();
                    }
                    return _testsModel.PostTestResult(new TestId(parameters.testExecutionId), parameters.testInstance, testResult);
                }
                return HttpStatusCode.InternalServerError;
            });
        }
    }
}
