/*
 * Contract for results that carry a settable, wholly replaceable list of global variable data.
 */
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using System.Collections.Generic;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    public interface ITestResultsGlobalVariableData
    {
        List<GlobalVariableData> ListGlobalVariables { get; set; }
    }
}
