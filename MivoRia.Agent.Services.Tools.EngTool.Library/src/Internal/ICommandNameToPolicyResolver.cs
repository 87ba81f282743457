/*
 * Resolves a command name to its policy type, paired with that type's properties.
 */
using System.Collections.Generic;
using System.Reflection;
using MivoRia.Agent.Services.Tools.EngTool.Library.Policies;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal
{
    interface ICommandNameToPolicyResolver
    {
        KeyValuePair<System.Type, IEnumerable<PropertyInfo>> GetPolicyTypeFromCommand(string command);
    }
}
