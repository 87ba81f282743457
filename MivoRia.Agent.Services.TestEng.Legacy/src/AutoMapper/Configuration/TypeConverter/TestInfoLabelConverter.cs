/*
 * Maps a label to a FeederLabel. The name becomes LabelKeyName, and each source value string
 * becomes one FeederLabelValue, kept in the same order.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Configuration.TypeConverter
{
    public class TestInfoLabelConverter : ITypeConverter<TestInfoLabel, FeederLabel>
    {
        public FeederLabel Convert(TestInfoLabel source, FeederLabel destination, ResolutionContext context)
        {
            if (destination == null)
                destination = new FeederLabel();

            destination.LabelKeyName = source.Name;

            // A fresh list is built and then assigned, replacing any values a supplied destination
            // already held; an empty source collection gives an empty list.
            List<FeederLabelValue> newList = new List<FeederLabelValue>();

            foreach (var item in source?.Values)
            {
                FeederLabelValue feederLabelValue = new FeederLabelValue()
                {
                    Name = item
                };
                newList.Add(feederLabelValue);
            }

            destination.Values = newList;
            return destination;
        }
    }
}
