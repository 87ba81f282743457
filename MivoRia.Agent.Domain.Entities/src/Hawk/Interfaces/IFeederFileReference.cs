/*
 * Exposes a get-only stored file: its name, type, reference name, raw bytes and a checksum held as
 * bytes, within a division.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederFileReference
    {
        DateTime ChangeDate { get; }
        byte[] Checksum { get; }
        int DivisionId { get; }
        byte[] FileData { get; }
        string FileName { get; }
        string FileType { get; }
        int Id { get; }
        bool IsActive { get; }
        string ReferenceName { get; }
        byte Version { get; }
    }
}
