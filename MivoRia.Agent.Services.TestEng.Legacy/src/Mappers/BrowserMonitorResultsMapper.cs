/*
 * Turns one browser monitor result into a chain of per-step result objects linked through
 * NextStep. The injected step mapper does all per-step work: the first step fills the destination
 * object, and every later step gets a new object appended to the chain. A second pass then copies
 * monitor-wide values, such as location, machine, version, trace id and global variables, onto
 * every object in the chain. Map only creates a fresh destination and delegates to MapInto.
 */
using MivoRia.Agent.Domain.Models.Results;
using MivoRia.Agent.Foundation.Mapping.Interfaces;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.Mappers
{
	/// <summary>
	/// Maps browser monitor results to the populated SyntheticNode BEDO object model.
	/// </summary>
	internal sealed class BrowserMonitorResultsMapper : IMapper<BrowserMonitorTestResultsModel, SyntheticNodeTestResultsData>
	{
		/// <summary>
		/// Used in two ways: MapInto fills the caller's object for the first step, and Map builds a
		/// new object for each later step.
		/// </summary>
		private readonly IMapper<BrowserStepResultsModel, SyntheticNodeTestResultsData> _stepMapper;

		/// <summary>
		/// Initializes a new instance of the <see cref="BrowserMonitorResultsMapper"/> class.
		/// </summary>
		/// <param name="stepMapper">The step mapper.</param>
		public BrowserMonitorResultsMapper(IMapper<BrowserStepResultsModel, SyntheticNodeTestResultsData> stepMapper)
		{
			_stepMapper = stepMapper ?? throw new ArgumentNullException(nameof(stepMapper));
		}

		/// <summary>
		/// Maps a browser monitor result model.
		/// </summary>
		/// <param name="source">The source model.</param>
		/// <returns>The populated BEDO object.</returns>
		public SyntheticNodeTestResultsData Map(BrowserMonitorTestResultsModel source)
		{
			ArgumentNullException.ThrowIfNull(source);
			var destination = new SyntheticNodeTestResultsData();
			MapInto(source, destination);
			return destination;
		}

		/// <summary>
		/// Maps into an existing BEDO object.
		/// </summary>
		/// <param name="source">The source model.</param>
		/// <param name="destination">The destination BEDO object.</param>
		public void MapInto(BrowserMonitorTestResultsModel source, SyntheticNodeTestResultsData destination)
		{
			ArgumentNullException.ThrowIfNull(source);
			ArgumentNullException.ThrowIfNull(destination);

			// The chain head has to come from a step, so an empty step list cannot produce a valid
			// result.
			if (source.StepResults.Count == 0)
				throw new ArgumentException("Browser BEDO results require at least one step result.", nameof(source));

			// For three steps, the chain becomes destination (step 0) -> new object (step 1) ->
			// new object (step 2), with current always pointing at the tail.
			_stepMapper.MapInto(source.StepResults[0], destination);
			var current = destination;
			for (int index = 1; index < source.StepResults.Count; index++)
			{
				var next = _stepMapper.Map(source.StepResults[index]);
				current.NextStep = next;
				current = next;
			}

			// Linking has to finish before this pass starts, because the walk follows NextStep
			// from the head to the last step.
			for (SyntheticNodeEmulatedTestResultsData? step = destination; step != null; step = step.NextStep)
				ApplyMonitorValues(source, step);
		}

		private static void ApplyMonitorValues(BrowserMonitorTestResultsModel source, SyntheticNodeEmulatedTestResultsData destination)
		{
			// A runtime already set by the step mapper is kept, and the monitor runtime only fills
			// steps that left it at the default.
			if (destination.ActualRuntime == default)
				destination.ActualRuntime = source.ActualRuntime;

			if (source.ExpectedRuntime.HasValue)
				destination.ExpectedRuntime = source.ExpectedRuntime.Value;

			if (source.ReportWindowTime.HasValue)
				destination.ReportWindowTime = source.ReportWindowTime.Value;

			// A checked cast, so a location id outside the short range (for example 40000) throws
			// OverflowException instead of wrapping.
			destination.SyntheticLocationId = checked((short)source.SyntheticLocationId);
			destination.SyntheticMachineName = source.SyntheticMachineName;
			destination.MonitorVersion = source.BrowserVersion;
			destination.TracingId = source.OtelTraceId;

			// Each step object receives every global variable, not just the head.
			foreach (var (key, value) in source.GlobalVariables)
				destination.AddGlobalVariable(key, value);

			// With no certificate info, the issuer and expiry on the step are left unchanged.
			if (source.SslCertificateInfo is null)
				return;

			destination.SslCertificateIssuer = source.SslCertificateInfo.Issuer;
			if (source.SslCertificateInfo.ValidToUtc.HasValue)
				destination.SslCertificateValidTo = source.SslCertificateInfo.ValidToUtc.Value;
		}
	}
}
