/*
 * Describes a named file attached to a test (its bytes, file name and reference name), read-only
 * and mapped onto IFeederFileReference, with a mutable twin for building it.
 */
using System.Collections.Generic;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces
{
    [SourceEntityMapping(typeof(IFeederFileReference))]
    public interface IFileReference
    {
        [SourceEntityMapping(typeof(IFeederFileReference), PropertyName = "FileData")]
        IReadOnlyList<byte> FileData { get; }

        [SourceEntityMapping(typeof(IFeederFileReference), PropertyName = "FileName")]
        string FileName { get; }

        [SourceEntityMapping(typeof(IFeederFileReference), PropertyName = "ReferenceName")]
        string ReferenceName { get; }
    }

    public interface IFileReferenceMutable
    {
        /// <summary>
        /// Uses IList so bytes can be filled in place, where the read-only form exposes
        /// IReadOnlyList.
        /// </summary>
        IList<byte> FileData { get; set; }
        string FileName { get; set; }
        string ReferenceName { get; set; }
    }
}
