/*
 * Lists network device kinds as bytes; NotSpecified is another name for None at 0, so Gateway is
 * 1.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations {
	public enum AvailableGlimpseSonarNetworkDeviceType : byte {
		None,
		NotSpecified = None,
		Gateway,
		Proxy,
		VPN,
		WifiRouter,
		ISP,
		Firewall,
		DnsResolver
	}
}
