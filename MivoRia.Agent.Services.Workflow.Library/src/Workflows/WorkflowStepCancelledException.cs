/*
 * Carries the test id and the name of the workflow step that stopped processing. The message is
 * built by a static helper before the base constructor runs, and the id and step name are then
 * recorded. A null, empty or whitespace step name is replaced by a placeholder, both in the
 * message and in WorkflowStep.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace MivoRia.Agent.Services.Workflow.Library.Workflows
{
    // Workflow steps use this for the situation where processing should simply stop, like when processing a test gets
    // cancelled or the test is no longer needed locally.
    [Serializable()]
    public class WorkflowStepCancelledException: Exception
    {
        /// <summary>
        /// {0} receives the test id and {1} the step name, formatted with the invariant culture.
        /// </summary>
        private const string MessageDetailsFormat = "The processing of test {0} was safely completed by workflow step \"{1}\". No further processing is required for this test.";
        private const string MissingWorkflowStep = "<missing workflow step>";

        public TestId TestId { get; private set; }
        public string WorkflowStep { get; private set; } = MissingWorkflowStep;

        public WorkflowStepCancelledException(TestId testId, string workflowStep)
            : base(FormatMessage(testId, workflowStep))
        {
            Initialize(testId, workflowStep);
        }

        public WorkflowStepCancelledException(TestId testId, string workflowStep, string additionalMessage)
            : base(FormatMessage(testId, workflowStep, additionalMessage))
        {
            Initialize(testId, workflowStep);
        }

        public WorkflowStepCancelledException(TestId testId, string workflowStep, Exception inner)
            : base(FormatMessage(testId, workflowStep), inner)
        {
            Initialize(testId, workflowStep);
        }

        protected WorkflowStepCancelledException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        private static string FormatMessage(TestId testId, string workflowStep) =>
            string.Format(CultureInfo.InvariantCulture, MessageDetailsFormat, testId, SelectValue(workflowStep, MissingWorkflowStep));

        /// <summary>
        /// Here additionalMessage is itself the format string, with {0} for the test id and {1} for
        /// the step name. For example, "Test {0} dropped in {1}" with step " " puts the placeholder
        /// in place of {1}. A null format or one using {2} makes string.Format throw.
        /// </summary>
        private static string FormatMessage(TestId testId, string workflowStep, string additionalMessage) =>
            string.Format(CultureInfo.InvariantCulture, additionalMessage, testId, SelectValue(workflowStep, MissingWorkflowStep));

        /// <summary>
        /// Whitespace-only input counts as missing, so "  " becomes the placeholder.
        /// </summary>
        private static string SelectValue(string value, string defaultIfEmptyOrNull) =>
            !string.IsNullOrWhiteSpace(value) ? value : defaultIfEmptyOrNull;

        private void Initialize(TestId testId, string workflowStep)
        {
            TestId = testId;
            WorkflowStep = SelectValue(workflowStep, MissingWorkflowStep);
        }
    }
}
