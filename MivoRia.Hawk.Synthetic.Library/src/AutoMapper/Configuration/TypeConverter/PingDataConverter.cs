using System;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using AutoMapper;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.TypeConverter
{
	/// <summary>
	/// Always returns an empty PingData without reading the source, so invalid test results can
	/// pass through the mapper without failing here.
	/// </summary>
	public class PingDataConverter : ITypeConverter<IMonitorTestResults, PingData>
	{
		#region ITypeConverter<IMonitorTestResults,PingData> Members

		public PingData Convert(IMonitorTestResults source, PingData destination, ResolutionContext context)
		{
			/* Created empty type converter to satisfy the mapper. Both invalid and valid IMonitorTestResult objects are passed on, so a converter
             * must exist even when the IMonitorTestResult is invalid.
             * 
             * Instead of checking the validity of the test results, destinations that would read from an invalid IMonitorTestResult get converters
             * that do not read from the IMonitorTestResult at all.
             * 
             * PingData is such a destination.
             */

			return new PingData();
		}

		#endregion
	}
}
