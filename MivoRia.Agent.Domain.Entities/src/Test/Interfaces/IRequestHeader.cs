using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

/// <summary>
///     A type that contains the properties of a request header, sourced from <see cref="IFeederAssociatedRequestHeaderFlyweight" />.
/// </summary>
[SourceEntityMapping(typeof(IFeederAssociatedRequestHeaderFlyweight))]
public interface IRequestHeader
{
    #region Instance Properties

    /// <summary>
    ///     Represents the <see cref="Uri" /> hostname <see cref="String" /> pattern, which upon a match, will apply the header name and value
    /// </summary>
    /// <remarks>
    ///     Source: <see cref="IFeederAssociatedRequestHeaderFlyweight.ChildHostPattern" />
    /// </remarks>
    [SourceEntityMapping(typeof(IFeederAssociatedRequestHeaderFlyweight), PropertyName = nameof(IFeederAssociatedRequestHeaderFlyweight.ChildHostPattern))]
    string ChildHostPattern { get; }

    /// <remarks>
    ///   Source: <see cref="IFeederAssociatedRequestHeaderFlyweight.HeaderName" />
    /// </remarks>
    [SourceEntityMapping(typeof(IFeederAssociatedRequestHeaderFlyweight), PropertyName = nameof(IFeederAssociatedRequestHeaderFlyweight.HeaderName))]
    string HeaderName { get;}

    /// <remarks>
    ///     Source: <see cref="IFeederAssociatedRequestHeaderFlyweight.RequestHeaderTypeId" />
    /// </remarks>
    [SourceEntityMapping(typeof(IFeederAssociatedRequestHeaderFlyweight), PropertyName = nameof(IFeederAssociatedRequestHeaderFlyweight.RequestHeaderTypeId))]
    AvailableRequestHeaderType RequestHeaderTypeId { get; }

    /// <remarks>
    ///   Source: <see cref="IFeederAssociatedRequestHeaderFlyweight.RequestValue" />
    /// </remarks>
    [SourceEntityMapping(typeof(IFeederAssociatedRequestHeaderFlyweight), PropertyName = nameof(IFeederAssociatedRequestHeaderFlyweight.RequestValue))]
    string RequestValue { get; }

    #endregion
}


/// <summary>
/// Writable mirror of IRequestHeader. Only RequestHeaderTypeId repeats its mapping attribute here.
/// </summary>
public interface IRequestHeaderMutable
{
    /// <inheritdoc cref="IRequestHeader.ChildHostPattern" />
    string ChildHostPattern { get; set; }

    /// <inheritdoc cref="IRequestHeader.HeaderName" />
    string HeaderName { get; set; }

    /// <inheritdoc cref="IRequestHeader.RequestHeaderTypeId" />
    [SourceEntityMapping(typeof(IFeederAssociatedRequestHeaderFlyweight), PropertyName = nameof(IFeederAssociatedRequestHeaderFlyweight.RequestHeaderTypeId))]
    AvailableRequestHeaderType RequestHeaderTypeId { get; set; }

    /// <inheritdoc cref="IRequestHeader.RequestValue" />
    string RequestValue { get; set; }
}
