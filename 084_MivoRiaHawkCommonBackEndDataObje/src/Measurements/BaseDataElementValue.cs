/*
 * Abstract root for measurement values that expose their content as an untyped object and support
 * cloning, JSON and binary persistence and randomization on top of versioned base data. Each
 * concrete subclass supplies GetValue and SetValue, which the Value property forwards to.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    /// <summary>
    /// Registers the listed subclasses so the data contract serializer can handle them wherever
    /// this base type is declared.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(ApdexDataElementValue))]
    [KnownType(typeof(AverageDataElementValue))]
    [KnownType(typeof(BoxPlotDataElementValue))]
    [KnownType(typeof(DoubleDataElementValue))]
    [KnownType(typeof(HistogramDataElementValue))]
    [KnownType(typeof(HistogramDataSampledElementValue))]
    [KnownType(typeof(HyperLogLogDataElementValue))]
    [KnownType(typeof(PredictionDataElementValue))]
    [KnownType(typeof(RatioDataElementValue))]
    [KnownType(typeof(SampledDataElementValue))]
    [KnownType(typeof(StringDataElementValue))]
    [KnownType(typeof(TraceRouteGraphDataElementValue))]
    [KnownType(typeof(WideHistogramDataElementValue))]
    [KnownType(typeof(WideHistogramDataSampledElementValue))]
    public abstract class BaseDataElementValue : BaseVersionedData,  
      ICloneable,
      IDataElementValue, IBinaryReaderWriter, IJsonReaderWriter, IRandomize
    {
        public abstract bool IsNull { get; }

        /// <summary>
        /// Both get and set run through the abstract GetValue and SetValue, so each subclass
        /// controls the conversion in one place.
        /// </summary>
        public object Value
        {
            get => GetValue();

            set => SetValue(value);
        }

        public abstract object Clone();

        public abstract void Write(out JsonObject writer);
        public abstract void Read(JsonObject reader);

        public abstract void Randomize(IDictionary<string, RandomizeParameter> parameters);

        public abstract object GetValue();
        public abstract void SetValue(object value);

        protected BaseDataElementValue() { }
        /// <summary>
        /// Copy constructor for subclasses; the base constructor copies the versioned state.
        /// </summary>
        protected BaseDataElementValue(BaseDataElementValue copyFrom) : base(copyFrom) { }
    }
}
