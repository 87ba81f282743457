/*
 * Push endpoint transport protocol: Http 0, which is the default, or Ftp 1.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
	public enum AvailablePushApiEndpointProtocolType
	{
		Http = 0,
		Ftp = 1,
	}
}
