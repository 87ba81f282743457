/*
 * Object whose labels are added one at a time and read back as a list.
 */
using System.Collections.Generic;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	public interface ILabelContainer
	{
		void AddLabel(FeederLabel label);
		List<FeederLabel> Labels { get; }
    }
}
