/*
 * Not a bit set: values run from 0 to 11, so OR-ing them gives another member, e.g. ChartHosts |
 * CustomReportHosts is 3, which is SuppressAlertsApi.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public enum AvailableDivisionFlag
	{
		None = 0,
		ChartHosts = 1,
		CustomReportHosts = 2,
		SuppressAlertsApi = 3,
		SuppressRealTimeApi = 4,
		EnableRealUserRaw = 5,
		EnablePullApi = 6,
		UseCloudStorage = 7,
		Paused = 8,
		EnableInstantTestDataPush = 9,
		EnableOrc2ConversionJob = 10,
		EnableOrc2Queries = 11
	}
}
