/*
 * Exposes a settable list of bulk URLs alongside a read-only IsBulkAny flag.
 */
using System.Collections.Generic;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public interface IHasBulkUrls
	{
		bool IsBulkAny { get; }
        List<string> ListBulkUrls { get; set; }
    }
}
