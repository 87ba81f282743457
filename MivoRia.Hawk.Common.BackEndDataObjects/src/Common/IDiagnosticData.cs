/*
 * Contract for diagnostic data with a settable span in milliseconds and an error flag.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	public interface IDiagnosticData
	{
		int SpanMSec { get; set; }
		bool HasError { get; }
	}
}
