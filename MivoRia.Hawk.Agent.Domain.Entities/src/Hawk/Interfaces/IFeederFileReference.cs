/*
 * A stored file for a division: name, type, reference name, raw content and a checksum, plus an
 * active flag and a change date.
 */
using System;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederFileReference
    {
        DateTime ChangeDate { get; }
        /// <summary>
        /// Bytes here, while IFileReferenceData keeps its checksum as a string, so comparing the
        /// two needs a conversion step.
        /// </summary>
        byte[] Checksum { get; }
        int DivisionId { get; }
        byte[] FileData { get; }
        string FileName { get; }
        string FileType { get; }
        int Id { get; }
        bool IsActive { get; }
        string ReferenceName { get; }
    }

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
    }
}
