#nullable enable
using System;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces;
using IPageResultFactory = MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.FactoryInterfaces.IPageResultFactory;
using Newtonsoft.Json.Converters;

// ReSharper disable once CheckNamespace

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Converters;

/// <summary>
/// Deserializes T to a new instance of <see cref="IPageResult"/>.
/// </summary>
internal class PageResultJsonConverter : CustomCreationConverter<IPageResult>
{
    /// <summary>
    /// An instance of a page result factory.
    /// </summary>
    private readonly IPageResultFactory _pageResultFactory;

    /// <summary>
    /// Initializes a new instance of the <see cref="PageResultJsonConverter"/> class.
    /// </summary>
    /// <param name="pageResultFactory">An instance of a page result factory.</param>
    public PageResultJsonConverter(
        IPageResultFactory pageResultFactory)
    {
        // A null factory is not rejected here; it fails later, in Create.
        _pageResultFactory = pageResultFactory;
    }

    /// <inheritdoc />
    public override IPageResult Create(Type objectType)
    {
        // The exact interface type is required; derived or concrete types throw.
        if (!objectType.Equals(typeof(IPageResult)))
        {
            throw new InvalidOperationException(
                $"INTERNAL INTEGRITY FAILURE! Object type passed '{objectType}' is " +
                $"different than the expected type '{nameof(IPageResult)}'.");
        }

        // Each call asks the factory for a new empty object, which the serializer then populates.
        return _pageResultFactory.Create();
    }
}
