/*
 * Reconstructs a file reference entity, including its raw file data and checksum, from a
 * MessagePack map keyed 0 to 9, acting as an AutoMapper type converter. The destination comes from
 * the caller or from the injected factory. Each present key is converted by the context's mapper
 * and written through the mutable interface, and the filled entity is returned.
 */
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

using System.Collections.Generic;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    public class FeederFileReferenceConverter : ITypeConverter<object, IFeederFileReference>
    {
        protected IDtoEntityFactory Factory { get; }

        public FeederFileReferenceConverter(IDtoEntityFactory factory) => Factory = factory;

        public IFeederFileReference Convert(object src, IFeederFileReference dst, ResolutionContext context)
        {
            // The cast throws InvalidCastException when the source is not an int-keyed dictionary.
            IDictionary<int, object> objSrc = (IDictionary<int, object>)src;

            if (dst == null)
                dst = Factory.Create<IFeederFileReference>();

            // The entity must implement the mutable interface for the setters below.
            IFeederFileReferenceMutable objDst = (IFeederFileReferenceMutable)dst;

            if (objSrc.TryGetValue(7, out object changeDate))
            {
                objDst.ChangeDate = context.Mapper.Map<System.DateTime>(changeDate);
            }

            // The checksum is copied as a byte array only; nothing here compares it with the file
            // data.
            if (objSrc.TryGetValue(8, out object checksum))
            {
                objDst.Checksum = context.Mapper.Map<byte[]>(checksum);
            }

            if (objSrc.TryGetValue(2, out object divisionId))
            {
                objDst.DivisionId = context.Mapper.Map<int>(divisionId);
            }

            // File data and checksum both map to byte arrays, while file name, file type and
            // reference name map to strings.
            if (objSrc.TryGetValue(6, out object fileData))
            {
                objDst.FileData = context.Mapper.Map<byte[]>(fileData);
            }

            if (objSrc.TryGetValue(5, out object fileName))
            {
                objDst.FileName = context.Mapper.Map<string>(fileName);
            }

            if (objSrc.TryGetValue(9, out object fileType))
            {
                objDst.FileType = context.Mapper.Map<string>(fileType);
            }

            // Id is key 1 and DivisionId is key 2 in this type; other converters number the same
            // property names differently.
            if (objSrc.TryGetValue(1, out object id))
            {
                objDst.Id = context.Mapper.Map<int>(id);
            }

            if (objSrc.TryGetValue(3, out object isActive))
            {
                objDst.IsActive = context.Mapper.Map<bool>(isActive);
            }

            if (objSrc.TryGetValue(4, out object referenceName))
            {
                objDst.ReferenceName = context.Mapper.Map<string>(referenceName);
            }

            if (objSrc.TryGetValue(0, out object version))
            {
                // With key 0 absent, Version stays at its previous or factory default value.
                objDst.Version = context.Mapper.Map<byte>(version);
            }

            return dst;
        }
    }
}
