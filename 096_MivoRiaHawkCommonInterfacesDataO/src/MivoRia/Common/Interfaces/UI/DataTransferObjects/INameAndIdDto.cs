/*
 * Adds a read-only Name to the Id inherited from IDto.
 */
namespace MivoRia.Common.Interfaces.UI.DataTransferObjects
{
    public interface INameAndIdDto : IDto
    {
        string Name { get; }
    }
}
