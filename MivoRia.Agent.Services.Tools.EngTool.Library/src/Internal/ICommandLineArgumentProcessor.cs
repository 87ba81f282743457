/*
 * Turns one argument value into a key-value pair using policy properties; the index is passed by
 * reference, so the processor can move it forward.
 */
using System.Collections.Generic;
using System.Reflection;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal
{
    interface ICommandLineArgumentProcessor
    {
        KeyValuePair<string, string> ArgumentProcesser(IEnumerable<PropertyInfo> propertyInfos, string value, ref int index);
    }
}
