/*
 * Copies a webhook request header onto a FeederAssociatedRequestHeaderFlyweight, filling a
 * supplied destination or a new one. The source's RequestHeaderId is stored as
 * RequestHeaderTypeId, and the other three fields are copied by name.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using AutoMapper;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper.Configuration.TypeConverter
{
	public class TestInfoWebhookRequestHeaderConverter : ITypeConverter<TestInfoRequestHeader, FeederAssociatedRequestHeaderFlyweight>
	{
		#region ITypeConverter<TestInfoRequestHeader,FeederAssociatedRequestHeaderFlyweight> Members

		public FeederAssociatedRequestHeaderFlyweight Convert(TestInfoRequestHeader source, FeederAssociatedRequestHeaderFlyweight destination, ResolutionContext context)
		{
			if (destination == null)
			{
				destination = new FeederAssociatedRequestHeaderFlyweight();
			}
			// There are no null checks: each value, null included, overwrites the destination's.
			destination.ChildHostPattern = source.ChildHostPattern;
			destination.HeaderName = source.HeaderName;
			destination.RequestHeaderTypeId = source.RequestHeaderId;
			destination.RequestValue = source.RequestValue;
			return destination;
		}
		#endregion
	}
}
