/*
 * Contract for any object that exposes, read-only, its container of synthetic-node custom test
 * data elements.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
	public interface ICustomDataElementContainer
	{
		SyntheticNodeCustomTestDataElementContainer CustomDataElements { get; }
	}
}
