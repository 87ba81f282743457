/*
 * One label name with its values. Values defaults to an empty array, while Name starts out null.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Models.Compatibility
{
    public class LabelCompatibilityModel
    {
        public string Name { get; internal set; }
        
        public IReadOnlyList<string> Values { get; internal set; } = Array.Empty<string>();
    }
}
