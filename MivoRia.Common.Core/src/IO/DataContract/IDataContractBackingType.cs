/*
 * Declares a settable flag on a backing object for whether a data contract read filled it.
 */
using MivoRia.Common.Core.IO;

namespace MivoRia.Common.Core.IO.DataContract
{
	public interface IDataContractBackingType
	{
		bool WasReadViaDataContract { get;set; }
	}
}
