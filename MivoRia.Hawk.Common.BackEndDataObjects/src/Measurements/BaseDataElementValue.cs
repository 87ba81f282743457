/*
 * Abstract base for data element values: Value forwards to the subclass's GetValue and SetValue,
 * and each subclass supplies cloning, JSON write and read, randomization and a null test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
	/// <summary>
	/// The KnownType list lets a DataContractSerializer working through this base type recognise
	/// and deserialize each listed subclass. A new subclass must be added here to be handled that
	/// way.
	/// </summary>
	[DataContract]
	[KnownType(typeof (ApdexDataElementValue))]
	[KnownType(typeof (AverageDataElementValue))]
	[KnownType(typeof (BoxPlotDataElementValue))]
	[KnownType(typeof (DoubleDataElementValue))]
	[KnownType(typeof (HistogramDataElementValue))]
	[KnownType(typeof (HistogramDataSampledElementValue))]
	[KnownType(typeof (HyperLogLogDataElementValue))]
	[KnownType(typeof (PredictionDataElementValue))]
	[KnownType(typeof (RatioDataElementValue))]
	[KnownType(typeof (SampledDataElementValue))]
	[KnownType(typeof (StringDataElementValue))]
	[KnownType(typeof (TraceRouteGraphDataElementValue))]
	[KnownType(typeof (WideHistogramDataElementValue))]
	[KnownType(typeof (WideHistogramDataSampledElementValue))]
	[Serializable]
	public abstract class BaseDataElementValue : BaseVersionedData, IDataElementValue
	{
		#region Properties
		/// <summary>
		/// Typed storage stays in the subclasses; this untyped property only forwards to them.
		/// </summary>
		public object Value
		{
			get { return GetValue(); }
			set { SetValue(value); }
		}

		/// <summary>
		/// Each subclass decides for itself what counts as holding no value.
		/// </summary>
		public abstract bool IsNull { get; }
		#endregion  Properties

		#region Creation
		protected BaseDataElementValue() {}

		protected BaseDataElementValue(BaseDataElementValue copyFrom) : base(copyFrom) {}
		#endregion  Creation

		#region Public methods
		public abstract object Clone();
		public abstract void Write(out JsonObject writer);
		public abstract void Read(JsonObject reader);
		public abstract void Randomize(IDictionary<string, RandomizeParameter> parameters);
		
		[SuppressMessage("Microsoft.Design", "CA1024")]
		public abstract object GetValue();

		public abstract void SetValue(object value);
		#endregion  Public methods
	}
}
