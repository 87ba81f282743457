/*
 * Maps an integer-keyed dictionary onto an IFeederFileReference. The values include raw file
 * content and its checksum as byte arrays. A null destination is resolved from the Autofac scope
 * and written through its mutable interface. Only present keys are assigned. Key numbers here are
 * not in property order: the id is 1, and the change date, content and checksum are 7, 6 and 8.
 */
namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    using Autofac;
    using global::AutoMapper;
    using System;
    using System.Collections.Generic;
    using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
    using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

    public class FeederFileReferenceConverter
        : ITypeConverter<IDictionary<int, object>, IFeederFileReference>
    {
        private ILifetimeScope _globalScope;

        public FeederFileReferenceConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }

        public IFeederFileReference Convert(IDictionary<int, object> src, IFeederFileReference dst, ResolutionContext context)
        {
            if (dst == null)
            {
                dst = _globalScope.Resolve<IFeederFileReference>();
            }

            var dstMutable = (IFeederFileReferenceMutable)dst;

            if (src.TryGetValue(7, out object vChangeDate))
            {
                 dstMutable.ChangeDate = DateTime.FromBinary(System.Convert.ToInt64(vChangeDate));
            }
            if (src.TryGetValue(8, out object vChecksum))
            {
                 // The byte[] cast needs the decoder to have produced a byte array. A string or
                 // list of numbers throws. The checksum is not compared against FileData here.
                 dstMutable.Checksum = (byte[])vChecksum;
            }
            if (src.TryGetValue(2, out object vDivisionId))
            {
                 dstMutable.DivisionId = System.Convert.ToInt32(vDivisionId);
            }
            if (src.TryGetValue(6, out object vFileData))
            {
                 // The file content is held in memory as one array, so its size is bounded only by
                 // what was decoded.
                 dstMutable.FileData = (byte[])vFileData;
            }
            if (src.TryGetValue(5, out object vFileName))
            {
                 dstMutable.FileName = (string)vFileName;
            }
            if (src.TryGetValue(9, out object vFileType))
            {
                 dstMutable.FileType = (string)vFileType;
            }
            if (src.TryGetValue(1, out object vId))
            {
                 dstMutable.Id = System.Convert.ToInt32(vId);
            }
            if (src.TryGetValue(3, out object vIsActive))
            {
                 // Unboxing to bool throws for anything but a boxed bool, including an integer 0
                 // or 1.
                 dstMutable.IsActive = (bool)vIsActive;
            }
            if (src.TryGetValue(4, out object vReferenceName))
            {
                 dstMutable.ReferenceName = (string)vReferenceName;
            }

            return dst;
        }
    }
}
