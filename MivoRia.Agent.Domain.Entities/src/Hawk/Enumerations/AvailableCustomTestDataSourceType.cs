/*
 * Lists sources of custom test data; HttpHeader is 0 and so the default.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations {
	public enum AvailableCustomTestDataSourceType {
		HttpHeader,
		HttpContent,
		PerformanceMark,
	}
}
