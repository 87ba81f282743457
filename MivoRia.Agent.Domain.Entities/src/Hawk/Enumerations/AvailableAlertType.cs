/*
 * Lists the alert kinds as implicit values, from None at 0 up to DivisionWide at 29.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations {
	public enum AvailableAlertType {
		None,		
		/// <summary>
		/// Values count up in declaration order, so a member inserted here would shift every later
		/// number, starting with Exits at 1.
		/// </summary>
		Exits,
		ByteLength,
		ContentMatch,
		HostFailure,
		HttpHeaderMatch,
		TagFailure,
		ResponseTime,
		Traffic,
		PageFailure,
		CustomTestData,
		ScriptFailure,
		Ping,
		Requests,
		ContentZone,
		Availability,
		Address,
		Dns,
		GlimpseCounter,
		GlimpseRate,
		Path,
		Score,
		Wifi,
		Asn,
		WebPageTest,
		Endpoint,
		SyntheticExperienceScore,
		InternetWeather,
		Ecn,
		Tracing,
		DivisionWide
	}
}
