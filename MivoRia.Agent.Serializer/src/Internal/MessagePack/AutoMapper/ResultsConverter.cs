/*
 * Rebuilds an IResults from a MessagePack map with integer keys 0 through 6, reusing a supplied
 * destination or creating one from the factory. Keys 1 to 3 and 6 give scalar fields and an
 * AvailableMonitorType. Keys 4 and 5 each hold a nested payload that the mapper turns into an
 * IIResultsData. Any missing key leaves its property unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;

/// <summary>
/// Converts serialized results from MessagePack into domain entity.
/// </summary>
public class ResultsConverter : ITypeConverter<object, IResults>
{
    #region Properties

    protected IDtoEntityFactory Factory { get; }

    #endregion Properties

    #region Constructors

    public ResultsConverter(IDtoEntityFactory factory)
    {
        Factory = factory;
    }

    #endregion Constructors

    #region ITypeConverter<object,IResults> Members

    public IResults Convert(object src, IResults dst, ResolutionContext context)
    {
        // Any src that is not an IDictionary<int, object> throws InvalidCastException at this
        // cast.
        var serialized = (IDictionary<int, object>)src;

        // Create new if we weren't supplied one
        dst ??= Factory.Create<IResults>();

        // The cast throws InvalidCastException when dst lacks IResultsMutable.
        var typedDst = (IResultsMutable)dst;

        if (serialized.TryGetValue(1, out var divisionId))
        {
            typedDst.DivisionId = context.Mapper.Map<int>(divisionId);
        }

        if (serialized.TryGetValue(2, out var isInstantaneous))
        {
            typedDst.IsInstantaneous = context.Mapper.Map<bool>(isInstantaneous);
        }

        if (serialized.TryGetValue(3, out var monitorType))
        {
            // Key 3 sets MonitorTypeValue, mapped to the AvailableMonitorType enum.
            typedDst.MonitorTypeValue = context.Mapper.Map<Domain.Entities.Hawk.Enumerations.AvailableMonitorType>(monitorType);
        }

        if (serialized.TryGetValue(4, out var resultsData))
        {
            typedDst.ResultsData = context.Mapper.Map<IIResultsData>(resultsData);
        }

        // The primary and secondary payloads are independent: {4: a} alone fills ResultsData and
        // leaves ResultsDataSecondary as it was.
        if (serialized.TryGetValue(5, out var resultsDataSecondary))
        {
            typedDst.ResultsDataSecondary = context.Mapper.Map<IIResultsData>(resultsDataSecondary);
        }

        if (serialized.TryGetValue(6, out var resultsId))
        {
            typedDst.ResultsId = context.Mapper.Map<long>(resultsId);
        }

        if (serialized.TryGetValue(0, out var version))
        {
            typedDst.Version = context.Mapper.Map<byte>(version);
        }

        return dst;
    }

    #endregion ITypeConverter<object,IResults> Members
}
