/*
 * Finds a policy type by name and returns it paired with its property descriptors.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal
{
    interface IPolicyDiscoverer
    {
        KeyValuePair<Type, IEnumerable<System.Reflection.PropertyInfo>> GetPolicyType(string policyName);
    }
}
