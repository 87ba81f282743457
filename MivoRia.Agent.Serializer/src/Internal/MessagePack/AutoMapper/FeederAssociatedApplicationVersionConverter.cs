/*
 * Fills an application version record from an integer-keyed map using keys 0 to 9. Keys 1 to 3
 * give three application enums and key 4 the version string, followed by change date, id, activity
 * flag, object id and object type. The target is the caller's destination or a new one from the
 * factory, written through its mutable interface. Each present key is converted by the context's
 * mapper before assignment.
 */
using System.Collections.Generic;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    public class FeederAssociatedApplicationVersionConverter : ITypeConverter<object, IFeederAssociatedApplicationVersion>
    {
        /// <summary>
        /// Read only in Convert, and only when no destination is supplied.
        /// </summary>
        protected IDtoEntityFactory Factory { get; }

        public FeederAssociatedApplicationVersionConverter(IDtoEntityFactory factory)
        {
            this.Factory = factory;
        }

        #region ITypeConverter<object, IFeederAssociatedApplicationVersion> Members

        public IFeederAssociatedApplicationVersion Convert(object src, IFeederAssociatedApplicationVersion? dst, ResolutionContext context)
        {
            // Throws InvalidCastException for a source that is not an IDictionary<int, object?>.
            // The factory is not called in that case, because the cast comes before the target is
            // created.
            IDictionary<int, object?> data = (IDictionary<int, object?>)src;
            dst ??= this.Factory.Create<IFeederAssociatedApplicationVersion>();
            IFeederAssociatedApplicationVersionMutable dto = (IFeederAssociatedApplicationVersionMutable)dst;
            // Every present key is mapped regardless of its value, since the false constant makes
            // the guard always true.
            if (data.TryGetValue(1, out object? availableApplicationBuildType))
            {
                const bool __release__ = false;
                if (!__release__ || availableApplicationBuildType is true)
                {
                    dto.ApplicationBuildTypeId = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableApplicationBuildType>(availableApplicationBuildType);
                }
            }
            if (data.TryGetValue(2, out object? availableApplicationConfigurationType))
            {
                const bool __release__ = false;
                if (!__release__ || availableApplicationConfigurationType is true)
                {
                    dto.ApplicationConfigurationTypeId = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableApplicationConfigurationType>(availableApplicationConfigurationType);
                }
            }
            if (data.TryGetValue(3, out object? availableApplicationType))
            {
                const bool __release__ = false;
                if (!__release__ || availableApplicationType is true)
                {
                    dto.ApplicationTypeId = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableApplicationType>(availableApplicationType);
                }
            }
            if (data.TryGetValue(4, out object? transpose))
            {
                const bool __release__ = false;
                if (!__release__ || transpose is true)
                {
                    // The version text comes from key 4 as a string, while key 0 holds a separate
                    // byte Version.
                    dto.ApplicationVersion = context.Mapper.Map<string?>(transpose);
                }
            }
            if (data.TryGetValue(5, out object? transpose1))
            {
                const bool __release__ = false;
                if (!__release__ || transpose1 is true)
                {
                    dto.ChangeDate = context.Mapper.Map<System.DateTime>(transpose1);
                }
            }
            if (data.TryGetValue(6, out object? transpose2))
            {
                const bool __release__ = false;
                if (!__release__ || transpose2 is true)
                {
                    dto.Id = context.Mapper.Map<int>(transpose2);
                }
            }
            // IsActive sits at key 9 yet is assigned before keys 7 and 8, so assignment order does
            // not follow key order.
            if (data.TryGetValue(9, out object? transpose3))
            {
                const bool __release__ = false;
                if (!__release__ || transpose3 is true)
                {
                    dto.IsActive = context.Mapper.Map<bool>(transpose3);
                }
            }
            if (data.TryGetValue(7, out object? transpose4))
            {
                const bool __release__ = false;
                if (!__release__ || transpose4 is true)
                {
                    // ObjectId is a long and ObjectTypeId an AvailableObjectType. The two are set
                    // independently, and nothing here checks that they agree.
                    dto.ObjectId = context.Mapper.Map<long>(transpose4);
                }
            }
            if (data.TryGetValue(8, out object? availableObjectType))
            {
                const bool __release__ = false;
                if (!__release__ || availableObjectType is true)
                {
                    dto.ObjectTypeId = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableObjectType>(availableObjectType);
                }
            }
            if (data.TryGetValue(0, out object? transpose5))
            {
                const bool __release__ = false;
                if (!__release__ || transpose5 is true)
                {
                    dto.Version = context.Mapper.Map<byte>(transpose5);
                }
            }

            // If any mapper call above throws, this line is not reached, and a supplied dst keeps
            // the fields set before the failure.
            return dst;
        }

        #endregion
    }
}
