/*
 * Exposes a get-only file reference: an id, a division, a file name, a reference name, a version
 * and a checksum held as a string.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFileReferenceData
    {
        string Checksum { get; }
        int DivisionId { get; }
        string FileName { get; }
        string FileReferenceName { get; }
        int Id { get; }
        byte Version { get; }
    }
}
