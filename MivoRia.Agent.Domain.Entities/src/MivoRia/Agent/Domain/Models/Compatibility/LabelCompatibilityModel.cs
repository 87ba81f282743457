/*
 * A label name paired with its list of values. Values starts empty and Name starts null.
 */
namespace MivoRia.Agent.Domain.Models.Compatibility;

public class LabelCompatibilityModel
{
    public string Name { get; internal set; } = null!;

    public IReadOnlyList<string> Values { get; internal set; } = Array.Empty<string>();
}
