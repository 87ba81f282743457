/*
 * Converts a stored metric value of any type into T by turning it into a string and parsing that
 * with T's component-model type converter.
 */
using System.ComponentModel;
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.ValueResolver
{
    internal class NumericMetricValueResolver<T> : IMemberValueResolver<IMetricItem, object, string, T>
    {
        public T Resolve(IMetricItem source, object destination, string key, T destMember, ResolutionContext context)
        {
            // Fetch the metric data if exists
            if (source?.MetricData != null && source.MetricData.TryGetValue(key, out object value))
            {
                // Example: a stored int 42 with T as double becomes "42" and then 42.0. A string
                // the converter cannot parse makes it throw, and a null value leaves destMember
                // unchanged.
                System.ComponentModel.TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
                if (converter != null && value != null)
                {
                    // Perform any conversions necessary as/if necessary.
                    destMember = (T)converter.ConvertFromString(value.ToString());
                }
            }

            return destMember;
        }
    }
}
