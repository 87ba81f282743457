using System;
using System.Globalization;
using System.Runtime.Serialization;
using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows
{
  /// <summary>
  /// Represents an exception created when a workflow step is terminated intentionally.
  /// </summary>
  [Serializable]
  public class WorkflowStepCancelledException : Exception
  {
    #region Constants

    /// <summary>
    /// The log message remarks describing an issue with <see cref="WorkflowStepCancelledException"/>.
    /// </summary>
    private const string MessageDetailsFormat = "The processing of test {0} was safely completed by workflow step \"{1}\". No further processing is required for this test.";

    /// <summary>
    /// The description of a missing <see cref="WorkflowStepCancelledException.WorkflowStep"/>.
    /// </summary>
    private const string MissingWorkflowStep = "<missing workflow step>";

    #endregion Constants

    #region Properties

    /// <summary>
    /// Gets the id of the <see cref="TestId"/>.
    /// </summary>
    public TestId TestId { get; private set; }

    /// <summary>
    /// Gets the name of the Workflow step.
    /// </summary>
    public string WorkflowStep { get; private set; } = MissingWorkflowStep;

    #endregion Properties

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="WorkflowStepCancelledException"/> class.
    /// </summary>
    /// <param name="testId">The <see cref="testId"/> associated with the object that is carried through the workflow processes.</param>
    /// <param name="workflowStep">A string containing the workflowstep that cancels the message.</param>
    public WorkflowStepCancelledException(TestId testId, string workflowStep)
      : base(FormatMessage(testId, workflowStep)) => Initialize(testId, workflowStep);

    /// <summary>
    /// Initializes a new instance of the <see cref="WorkflowStepCancelledException"/> class.
    /// </summary>
    /// <param name="testId">The <see cref="testId"/> associated with the object that is carried through the workflow processes.</param>
    /// <param name="workflowStep">A string containing the workflowstep that cancels the message.</param>
    /// <param name="additionalMessage">Additional message data to display along with the exception.</param>
    public WorkflowStepCancelledException(TestId testId, string workflowStep, string additionalMessage)
      : base(FormatMessage(testId, workflowStep, additionalMessage))
    {
      // Sets the same properties as the other constructors; only the message differs.
      Initialize(testId, workflowStep);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="WorkflowStepCancelledException"/> class.
    /// </summary>
    /// <param name="testId">The <see cref="TestId"/> associated with the object that is carried through the workflow processes.</param>
    /// <param name="workflowStep">A string containing the workflowstep that cancels the message.</param>
    /// <param name="inner">The inner exception to be wrapped by this exception.</param>
    public WorkflowStepCancelledException(TestId testId, string workflowStep, Exception inner)
      : base(FormatMessage(testId, workflowStep), inner) => Initialize(testId, workflowStep);

    /// <summary>
    /// Initializes a new instance of the <see cref="WorkflowStepCancelledException"/> class.
    /// </summary>
    /// <param name="info">The serialization info.</param>
    /// <param name="context">The serialization stream.</param>
    protected WorkflowStepCancelledException(SerializationInfo info, StreamingContext context) : base(info, context) { }

    #endregion Constructors

    #region Methods

    private static string FormatMessage(TestId testId, string workflowStep) =>
      string.Format(CultureInfo.InvariantCulture, MessageDetailsFormat, testId, SelectValue(workflowStep, MissingWorkflowStep));

    /// <summary>
    /// additionalMessage is used as the format string itself, with {0} as the test id and {1} as
    /// the step name. Any other brace in it makes string.Format throw.
    /// </summary>
    private static string FormatMessage(TestId testId, string workflowStep, string additionalMessage) =>
      string.Format(CultureInfo.InvariantCulture, additionalMessage, testId, SelectValue(workflowStep, MissingWorkflowStep));

    /// <summary>
    /// Whitespace also counts as missing: a step name of "  " becomes "&lt;missing workflow
    /// step&gt;".
    /// </summary>
    private static string SelectValue(string value, string defaultIfEmptyOrNull) => !string.IsNullOrWhiteSpace(value) ? value : defaultIfEmptyOrNull;

    private void Initialize(TestId testId, string workflowStep)
    {
      TestId = testId;
      WorkflowStep = SelectValue(workflowStep, MissingWorkflowStep);
    }

    #endregion Methods
  }
}
