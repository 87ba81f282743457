/*
 * Groups a list of dimensions (int Id, string Value) and a list of metrics (int Id, float Value)
 * under one version byte. The mutable interface hands out the stored IList itself, so callers fill
 * or replace the lists there, while the read-only interface casts that same list to IReadOnlyList
 * rather than copying it.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class SyntheticNodeCustomTestDataElementContainer : ISyntheticNodeCustomTestDataElementContainer, ISyntheticNodeCustomTestDataElementContainerMutable
    {

        #region Default Constructor

        public SyntheticNodeCustomTestDataElementContainer()
        {
        }


        #endregion


        #region ISyntheticNodeCustomTestDataElementContainer

        public IList<ISyntheticNodeCustomTestDataElementDimension> ListDimensions { get; set; }

        public IList<ISyntheticNodeCustomTestDataElementMetric> ListMetrics { get; set; }

        public byte Version { get; set; }

        /// <summary>
        /// The cast needs the stored list to implement IReadOnlyList as well, as List&lt;T&gt; and
        /// arrays do; any other IList throws InvalidCastException here, while a null list comes
        /// back as null.
        /// </summary>
        IReadOnlyList<ISyntheticNodeCustomTestDataElementDimension> ISyntheticNodeCustomTestDataElementContainer.ListDimensions => (IReadOnlyList<ISyntheticNodeCustomTestDataElementDimension>)ListDimensions;

        IList<ISyntheticNodeCustomTestDataElementDimension> ISyntheticNodeCustomTestDataElementContainerMutable.ListDimensions { get => ListDimensions; set => ListDimensions = value; }

        IReadOnlyList<ISyntheticNodeCustomTestDataElementMetric> ISyntheticNodeCustomTestDataElementContainer.ListMetrics => (IReadOnlyList<ISyntheticNodeCustomTestDataElementMetric>)ListMetrics;

        IList<ISyntheticNodeCustomTestDataElementMetric> ISyntheticNodeCustomTestDataElementContainerMutable.ListMetrics { get => ListMetrics; set => ListMetrics = value; }

        byte ISyntheticNodeCustomTestDataElementContainer.Version => Version;

        byte ISyntheticNodeCustomTestDataElementContainerMutable.Version { get => Version; set => Version = value; }

        #endregion

    }
}
