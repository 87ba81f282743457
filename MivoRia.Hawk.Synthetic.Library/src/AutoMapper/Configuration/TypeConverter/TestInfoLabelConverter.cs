/*
 * Maps a label to a FeederLabel, copying its name and wrapping each value string, in order, into
 * its own FeederLabelValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using AutoMapper;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.TypeConverter
{
	public class TestInfoLabelConverter : ITypeConverter<TestInfoLabel, FeederLabel>
	{
		#region ITypeConverter<TestInfoLabel,FeederLabel> Members

		public FeederLabel Convert(TestInfoLabel source, FeederLabel destination, ResolutionContext context)
		{
			if (destination == null)
			{
				destination = new FeederLabel();
			}
			destination.LabelKeyName = source.Name;
			List<FeederLabelValue> values = new List<FeederLabelValue>();
			// A null Values collection yields an empty list rather than null.
			foreach (String labelValue in source?.Values ?? Enumerable.Empty<string>())
			{
                FeederLabelValue value = new FeederLabelValue();
                value.Name = labelValue;
                values.Add(value);
            }
			// Always assigns a new list, so values already on a reused destination are replaced,
			// not merged.
			destination.Values = values;
			return destination;
		}
		#endregion
	}
}
