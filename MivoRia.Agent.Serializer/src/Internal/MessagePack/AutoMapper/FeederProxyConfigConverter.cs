/*
 * Reconstructs a proxy configuration entity from a MessagePack map keyed 0 to 11, acting as an
 * AutoMapper type converter. It covers proxy type, URLs, bypass list, description, dates and a
 * nested list of authentication entries. Scalar keys are converted by the context's mapper and set
 * through the mutable interface. The authentication list goes through the same mapper, so its
 * elements use whatever map that mapper holds for the authentication type. A missing destination
 * is created by the injected factory.
 */
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

using System.Collections.Generic;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    public class FeederProxyConfigConverter : ITypeConverter<object, IFeederProxyConfig>
    {
        protected IDtoEntityFactory Factory { get; }

        public FeederProxyConfigConverter(IDtoEntityFactory factory) => Factory = factory;

        public IFeederProxyConfig Convert(object src, IFeederProxyConfig dst, ResolutionContext context)
        {
            // The cast throws InvalidCastException if the source is not an int-keyed dictionary.
            IDictionary<int, object> objSrc = (IDictionary<int, object>)src;

            if (dst == null)
                dst = Factory.Create<IFeederProxyConfig>();

            // The entity must implement the mutable interface, because the read-only interface has
            // no setters.
            IFeederProxyConfigMutable objDst = (IFeederProxyConfigMutable)dst;

            if (objSrc.TryGetValue(9, out object changeDate))
            {
                objDst.ChangeDate = context.Mapper.Map<System.DateTime>(changeDate);
            }

            // Change date (key 9) and create date (key 10) are separate DateTime values, each set
            // only when its own key is present.
            if (objSrc.TryGetValue(10, out object createDate))
            {
                objDst.CreateDate = context.Mapper.Map<System.DateTime>(createDate);
            }

            if (objSrc.TryGetValue(3, out object description))
            {
                objDst.Description = context.Mapper.Map<string>(description);
            }

            if (objSrc.TryGetValue(4, out object divisionId))
            {
                objDst.DivisionId = context.Mapper.Map<int>(divisionId);
            }

            if (objSrc.TryGetValue(1, out object id))
            {
                objDst.Id = context.Mapper.Map<int>(id);
            }

            if (objSrc.TryGetValue(5, out object isActive))
            {
                objDst.IsActive = context.Mapper.Map<bool>(isActive);
            }

            if (objSrc.TryGetValue(11, out object listAuthentications))
            {
                // The mapper returns a List, which always satisfies the IList cast.
                objDst.ListAuthentications = (IList<IFeederAuthentication>)context.Mapper.Map<List<IFeederAuthentication>>(listAuthentications);
            }

            if (objSrc.TryGetValue(2, out object name))
            {
                objDst.Name = context.Mapper.Map<string>(name);
            }

            if (objSrc.TryGetValue(8, out object proxyBypassUrl))
            {
                objDst.ProxyBypassUrl = context.Mapper.Map<string>(proxyBypassUrl);
            }

            if (objSrc.TryGetValue(6, out object proxyType))
            {
                // The proxy type enum is converted by the mapper, so the way raw values map to
                // AvailableProxyConfigType follows its configuration.
                objDst.ProxyType = context.Mapper.Map<AvailableProxyConfigType>(proxyType);
            }

            if (objSrc.TryGetValue(7, out object proxyUrl))
            {
                objDst.ProxyUrl = context.Mapper.Map<string>(proxyUrl);
            }

            if (objSrc.TryGetValue(0, out object version))
            {
                objDst.Version = context.Mapper.Map<byte>(version);
            }

            // The returned object is the same instance that was passed in or created above, now
            // updated with every key that was present.
            return dst;
        }
    }
}
