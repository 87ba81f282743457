namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	/// <summary>
	/// Failure diagnostics a result carries when debug-on-error ran: ping, trace route and DNS trace.
	/// </summary>
	public interface IDebugOnErrorTestResultsData : IPingData, ITraceRouteData, IDnsTraceData
	{
	}
}
