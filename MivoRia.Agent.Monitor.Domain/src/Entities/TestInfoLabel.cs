/*
 * A named label with its string values, exposed as IReadOnlyList so holders read but do not modify
 * the list through this type.
 */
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
