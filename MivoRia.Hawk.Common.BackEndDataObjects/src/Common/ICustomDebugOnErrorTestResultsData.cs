namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	/// <summary>
	/// Debug-on-error diagnostics plus the custom data elements collected for the result.
	/// </summary>
	public interface ICustomDebugOnErrorTestResultsData : IDebugOnErrorTestResultsData, ICustomDataElementContainer
	{
	}
}
