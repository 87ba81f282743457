/*
 * Contract for results that carry settable Wi-Fi data.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	public interface IWifiData
	{
		WifiData Wifi { get; set; }
	}
}
