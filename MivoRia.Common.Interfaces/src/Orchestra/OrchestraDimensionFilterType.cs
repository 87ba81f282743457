/*
 * Lists dimension filter value kinds as sequential codes; these are plain values, not combinable
 * flags.
 */
using System;

namespace MivoRia.Common.Interfaces.Orchestra
{
	public enum OrchestraDimensionFilterType
	{
		None						= 0x00,
		
		Numeric						= 0x01,
		String						= 0x02,
		Boolean						= 0x03,
		BitFlag						= 0x04,
		IpAddress					= 0x05,
		Timestamp					= 0x06,
		KeyValueId					= 0x07,
		NumericDouble				= 0x08,
	}
}
