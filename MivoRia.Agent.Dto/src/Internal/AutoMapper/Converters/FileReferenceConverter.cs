/*
 * Copies the five fields of an IFileReferenceData into an IFileReference, reusing the destination
 * AutoMapper passes or creating one from the injected factory. Each field goes through
 * context.Mapper, and a CustomConverterException on any field is rethrown as
 * DtoConversionException carrying both member names. The source's FileReferenceName lands in
 * ReferenceName; the other fields keep their names.
 */
using System;
using System.ComponentModel;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Dto.Exceptions;
using MivoRia.Agent.Serializer.Exceptions;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters {
  internal class FileReferenceConverter : ITypeConverter<IFileReferenceData,IFileReference> {

    IDtoEntityFactory _factory;

    public FileReferenceConverter(IDtoEntityFactory factory) {
      _factory = factory;
    }

    public IFileReference Convert(IFileReferenceData src, IFileReference dst, ResolutionContext context) {
      // Creation happens before the null check, so a null source still produces a factory-made,
      // unfilled IFileReference.
      if (dst == null) dst = _factory.Create<IFileReference>();
      if (src == null) return dst;

      // dst must implement IFileReferenceMutable, or this cast throws InvalidCastException.
      var dest = (IFileReferenceMutable)dst;

      try { dest.Checksum = context.Mapper.Map<string>(src.Checksum); }
      catch (CustomConverterException e) { throw new DtoConversionException("IFileReferenceData", "Checksum", typeof(String).FullName, src.Checksum, "IFileReference", "Checksum", typeof(string), e); }

      // Steps run in order, so a CustomConverterException here stops the conversion with Checksum
      // already set on dest.
      try { dest.DivisionId = context.Mapper.Map<int>(src.DivisionId); }
      catch (CustomConverterException e) { throw new DtoConversionException("IFileReferenceData", "DivisionId", typeof(Int32).FullName, src.DivisionId, "IFileReference", "DivisionId", typeof(int), e); }

      try { dest.FileName = context.Mapper.Map<string>(src.FileName); }
      catch (CustomConverterException e) { throw new DtoConversionException("IFileReferenceData", "FileName", typeof(String).FullName, src.FileName, "IFileReference", "FileName", typeof(string), e); }

      try { dest.Id = context.Mapper.Map<int>(src.Id); }
      catch (CustomConverterException e) { throw new DtoConversionException("IFileReferenceData", "Id", typeof(Int32).FullName, src.Id, "IFileReference", "Id", typeof(int), e); }

      // This is the only renamed field: the exception records FileReferenceName as the source
      // member and ReferenceName as the destination member.
      try { dest.ReferenceName = context.Mapper.Map<string>(src.FileReferenceName); }
      catch (CustomConverterException e) { throw new DtoConversionException("IFileReferenceData", "FileReferenceName", typeof(String).FullName, src.FileReferenceName, "IFileReference", "ReferenceName", typeof(string), e); }


      return dst;
    }

    private T ConvertWithTypeConverter<T>(object srcValue) {
      if (srcValue == null) return default(T);
      var targetType = typeof(T);
      var converter = TypeDescriptor.GetConverter(targetType);
      if (converter.CanConvertFrom(srcValue.GetType())) {
        return (T)converter.ConvertFrom(srcValue);
      }
      return (T)System.Convert.ChangeType(srcValue, typeof(T));
    }

  }
}
