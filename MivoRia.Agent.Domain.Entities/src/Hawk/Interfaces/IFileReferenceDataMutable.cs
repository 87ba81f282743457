/*
 * Settable fields for a file reference: checksum, division, file name, reference name, identifier
 * and a one-byte version, with no serialization attributes.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFileReferenceDataMutable
    {
        string Checksum { get; set; }
        int DivisionId { get; set; }
        string FileName { get; set; }
        string FileReferenceName { get; set; }
        int Id { get; set; }
        byte Version { get; set; }
    }
}
