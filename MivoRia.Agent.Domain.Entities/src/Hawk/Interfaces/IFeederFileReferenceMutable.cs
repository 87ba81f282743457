/*
 * Settable twin of the stored file record; checksum and file data are byte arrays, while
 * IFileReferenceData in this namespace holds its checksum as a string.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederFileReferenceMutable
    {
        DateTime ChangeDate { get; set; }
        byte[] Checksum { get; set; }
        int DivisionId { get; set; }
        byte[] FileData { get; set; }
        string FileName { get; set; }
        string FileType { get; set; }
        int Id { get; set; }
        bool IsActive { get; set; }
        string ReferenceName { get; set; }
        byte Version { get; set; }
    }
}
