
/*
 * Holds the list of URLs for one include entry.
 */
namespace MivoRia.Agent.Domain.Entities.Locator.Interfaces;

public interface ILocatorIncludeSource : ILocatorInterface
{
    IReadOnlyList<Uri> Urls { get; }
}
