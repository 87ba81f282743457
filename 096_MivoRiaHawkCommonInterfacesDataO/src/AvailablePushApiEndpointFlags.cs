/*
 * Push endpoint option bits 0x01, 0x02 and 0x04; for example AttachDataAlerts plus
 * UseCompressionGzip gives 0x05.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
	public enum AvailablePushApiEndpointFlags
	{
		None = 0x00,
        AttachDataAlerts = 0x01,
        DivisionLevel = 0x02,
        UseCompressionGzip = 0x04,
	}
}
