using System.Collections.Generic;
using System;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Internal
{
    /// <summary>
    /// Defines the <see cref="ReflectionUtilities" />
    /// </summary>
    internal class ReflectionUtilities : IReflectionUtilities
    {
        /// <summary>
        /// Gets the properties names.
        /// </summary>
        /// <param name="type">The type.</param>
        public ISet<string> GetPropertiesNames(Type type)
        {
            // Only public instance properties are returned by GetProperties here.
            var typeProperties = type.GetProperties();
            // The set removes duplicate names, for example a property that hides a base property
            // with the same name.
            ISet<string> unifiedProperiedName = new HashSet<string>();

            foreach (var propertyInfo in typeProperties)
            {
                unifiedProperiedName.Add(propertyInfo.Name);
            }
            return unifiedProperiedName;
        }
    }
}
