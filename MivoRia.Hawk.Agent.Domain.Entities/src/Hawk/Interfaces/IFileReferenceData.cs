/*
 * A lightweight file reference: id, division, file name and a checksum held as a string, in
 * read-only and settable forms.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFileReferenceData
    {
        string Checksum { get; }
        int DivisionId { get; }
        string FileName { get; }
        int Id { get; }
    }

    public interface IFileReferenceDataMutable
    {
        string Checksum { get; set; }
        int DivisionId { get; set; }
        string FileName { get; set; }
        int Id { get; set; }
    }
}
