/*
 * Adds a hook on the backing object that is called after a data contract read.
 */
namespace MivoRia.Common.Core.IO.DataContract
{
	public interface IDataContractBackingTypePostRead : IDataContractBackingType
	{
		void OnPostDataContractRead();
	}
}
