/*
 * Downloads the files a test refers to before the test continues down the workflow, and then
 * always passes the envelope to the next step.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Internal.Utility;
using MivoRia.Agent.Services.Workflow.Library.Workflows;
using System;
using System.Linq;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows
{
    internal class WfDownloadFileUploads : AbstractWorkflowStep<ITestEnvelope>
    {
        protected IFileUploadDownloader _FileUploadDownloader { get; init; }

        public WfDownloadFileUploads(
            IWorkflowStep<ITestEnvelope> nextStep,
            IFileUploadDownloader fileUploadDownloader,
            ICancellationToken cancellationToken) : base(nextStep, cancellationToken)
        {

            _FileUploadDownloader = fileUploadDownloader ?? throw new ArgumentNullException(nameof(fileUploadDownloader));
        }

        public override void Process(ITestEnvelope value)
        {
            CancellationToken.Token.ThrowIfCancellationRequested();

            var testSettings = value.Test.Test; 
            // A null or empty reference list skips the download. Otherwise all references go to
            // the downloader in one call together with the step's cancellation token, and the next
            // step runs only after that call returns.
            if ( testSettings.FileReferences is not null && testSettings.FileReferences.Any() )
            {
                _FileUploadDownloader.DownloadFiles(testSettings.FileReferences, CancellationToken);
            }
            
            this.NextStep.Process(value);
        }

    }
}
