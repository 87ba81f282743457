/*
 * A named label with a read-only list of values. The list reference is stored as given, and the
 * parameterless constructor leaves both members null.
 */
using System.Collections.Generic;

namespace MivoRia.Agent.Monitor.Domain.Entities
{
    public class TestInfoLabel
    {
        public TestInfoLabel()
        {
        }
        
        public TestInfoLabel(string name, IReadOnlyList<string> values)
        {
            Name = name;
            Values = values;
        }
        
        public string Name { get; set; }
        
        public IReadOnlyList<string> Values { get; set; }
    }
}
