/*
 * Maps a source object to a requested destination type through the injected IEntityDataMapper, and
 * rejects a null source before calling the mapper.
 */
using AutoMapper;
using MivoRia.Agent.Dto.Interfaces;
using System;

namespace MivoRia.Agent.Dto.Models
{
    internal class AgentEntityDto : IDto
    {
        public AgentEntityDto(IEntityDataMapper entityDataMapper)
        {
            AgentEntityMapper = entityDataMapper;
        }

        public TDst MapEntity<TSrc,TDst>(TSrc src)
        {
            // The exception is thrown without a parameter name.
            if (src is null)
                throw new ArgumentNullException();

            var target = AgentEntityMapper.MapData<TSrc, TDst>(src);

            return target;
        }
        protected IEntityDataMapper AgentEntityMapper { get; }
    }
}
