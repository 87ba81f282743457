/*
 * Reads the Docs text of a PolicyDescriptionAttribute on a named property of a policy type,
 * returning an empty string when the property or the attribute is absent.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;
using System;
using System.Reflection;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    internal static class LegacyConfigPolicyUtility
    {
        public static string GetPolicyDescriptionAttribute(Type policyInterfaceType, string propertyName)
        {
            var docs = string.Empty;

            // For an interface type, GetProperty does not search inherited interfaces, so a
            // property declared on a base interface also yields an empty string.
            PropertyInfo propertyInfo = policyInterfaceType.GetProperty(propertyName);

            if (propertyInfo != null)
            {
                PolicyDescriptionAttribute descriptionAttribute = propertyInfo.GetCustomAttribute<PolicyDescriptionAttribute>();
                if (descriptionAttribute != null)
                    docs = descriptionAttribute.Docs;
            }

            return docs;
        }
    }
}
