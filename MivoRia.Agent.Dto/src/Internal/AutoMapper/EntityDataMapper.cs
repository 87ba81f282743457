/*
 * Maps a value to a destination type through a single AutoMapper instance that is built in the
 * constructor from three profiles, with service construction handed to the injected factory.
 * MapData rejects a null source and rethrows AutoMapper's mapping failures as
 * NotImplementedException, keeping the original error as the inner exception.
 */
namespace MivoRia.Agent.Dto.Internal.AutoMapper;

using System;

using global::AutoMapper;

using MivoRia.Agent.Dto.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

internal class EntityDataMapper : IEntityDataMapper
{
  protected IMapper Mapper { get; }

  private IDtoEntityFactory _factory;
  private MapperConfiguration _mapperConfig;

  #region IEntityDataMapper Implementation

  public TDstValue MapData<TSrcValue, TDstValue>(TSrcValue srcValue)
  {
    if (srcValue is null)
      throw new ArgumentNullException(nameof(srcValue));

    TDstValue dstValue = default;

    try
    {
      // The mapper is created once and then reused for every call, so what can be mapped is fixed
      // by the profiles added at construction.
      dstValue = Mapper.Map<TDstValue>(srcValue, opts => {});
    }
    catch (InvalidOperationException iox)
    {
      // Both failure types are reported the same way, so callers only need to catch one exception
      // type for an unsupported source and destination pair.
      throw new NotImplementedException($"No mapping support for {typeof(TSrcValue)} to {typeof(TDstValue)}, see inner exception for more details", iox);
    }
    catch (AutoMapperMappingException amx)
    {
      throw new NotImplementedException($"No mapping support for {typeof(TSrcValue)} to {typeof(TDstValue)}, see inner exception for more details", amx);
    }

    return dstValue;
  }

  #endregion // IEntityDataMapper Implementation

  public EntityDataMapper(IDtoEntityFactory factory)
  {
    _factory = factory;

    _mapperConfig = new MapperConfiguration(cfg_ =>
    {
      cfg_.AddProfile<Serializer.Internal.MessagePack.AutoMapper.CoreEntityDataMapperProfile>();
      cfg_.AddProfile<EntityDataMapperProfile>();
      cfg_.AddProfile<Serializer.Internal.MessagePack.AutoMapper.PreDefinedConvertersProfile>();

      // The lambda reads _factory at the moment AutoMapper asks for a service instance, so
      // converters and resolvers named by the profiles come from the injected factory.
      cfg_.ConstructServicesUsing(type_ => _factory.Create(type_));
    });

    Mapper = _mapperConfig.CreateMapper();
  }
}
