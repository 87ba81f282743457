/*
 * Object exposing a settable MiniHarGzip byte array, read and replaced whole.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public interface IHasMiniHarGzip
	{
		byte[] MiniHarGzip { get; set; }
	}
}
