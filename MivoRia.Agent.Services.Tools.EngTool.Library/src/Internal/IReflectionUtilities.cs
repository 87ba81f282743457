/*
 * Returns the set of property names for a given type.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal
{
    public interface IReflectionUtilities
    {
        ISet<string> GetPropertiesNames(Type type);

    }

}
