using MivoRia.Agent.Services.MicroserviceProcess;
using System.Diagnostics.CodeAnalysis;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows
{
  /// <summary>
  /// Represents an element of a workflow.
  /// </summary>
  public interface IWorkflowElement
  {
    /// <summary>
    /// Gets the next element in the workflow. This is used to walk through the workflow and access the elements
    /// for further inspection.
    /// </summary>
    /// <value>The next element.</value>
    IWorkflowElement NextElement { get; }
  }

  /// <summary>
  /// Represents a workflow step that does nothing.
  /// </summary>
  public class NoopWorkflowStep<T> : IWorkflowStep<T>
  {
    #region Properties

    /// <inheritdoc/>
    public IWorkflowStep<T> NextStep { get; private set; }

    /// <inheritdoc/>
    public IWorkflowElement NextElement => NextStep;

    #endregion Properties

    /// <inheritdoc/>
    [SuppressMessage("ReSharper", "CognitiveComplexity", Justification = "This is a DI noop constructor.")]
    public void Process(T value)
    {
    }
  }

  /// <summary>
  /// Represents a workflow to process messages for the delivery subsystem. A workflow operates inline. A workflow step
  /// may do work, encounter an error, or choose to pass the message to the next step of the workflow.
  /// </summary>
  /// <typeparam name="T">The type of the object carried through the steps of the workflow.</typeparam>
  public interface IWorkflowStep<in T> : IWorkflowElement
  {
    /// <summary>
    /// Invokes the workflow with specified value.
    /// </summary>
    /// <param name="value">The value being progresssed through the workflow.</param>
    void Process(T value);
  }
}
