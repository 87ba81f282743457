/*
 * Feeds device resolution rows to schedule and synthetic partition-updater machines, either as
 * every row or as only the rows created in a time window. CreateDate serves as the change date
 * both in the delta filter and in GetChangeDate, so the two agree on which rows count as new.
 */
using System;
using System.Linq;
using MivoRia.Common.Core.Threading;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// For feeding <see cref="FeederWebPageTestDeviceResolutionType"/> instances.
	/// </summary>
	public class FeederWebPageTestDeviceResolutionTypeJob : FeederGenericJob<byte, FeederWebPageTestDeviceResolutionType, WptDeviceResolutionType>
	{
		public const string ClassName = nameof(FeederWebPageTestDeviceResolutionTypeJob);

		public static FeederWebPageTestDeviceResolutionTypeJob Instance { get; private set; }

		public override FeederMachineJob.SendToMachineFlags ApplicationToReceiveFeed { get { return (FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic | FeederMachineJob.SendToMachineFlags.ScheduleServersWpt); } }

		public FeederWebPageTestDeviceResolutionTypeJob()
			: base(false)
		{
			ObjectType = AvailableObjectType.WptDeviceResolutionType;
		}

		public override IQueryable<WptDeviceResolutionType> GetFullFeederQuery(IHawkDataContext dataContext)
		{
			var query = dataContext.WptDeviceResolutionType;
			// Select(x => x) only turns the table set into an IQueryable over the same rows.
			return (query.Select(x => x));
		}

		public override IQueryable<WptDeviceResolutionType> GetDeltaFeederQuery(IHawkDataContext dataContext, DateTime maxChangeDatePrevUtcPlusBuffer, DateTime utcQueryEnd)
		{
			IQueryable<WptDeviceResolutionType> query = dataContext.WptDeviceResolutionType;
			// The window is half-open: for a window ending at 12:00, a row created exactly at
			// 12:00 is not part of this delta.
			query = query.Where(x => x.CreateDate >= maxChangeDatePrevUtcPlusBuffer && x.CreateDate < utcQueryEnd);
			return (query);
		}

		protected override DateTime GetChangeDate(FeederWebPageTestDeviceResolutionType value)
		{
			return (value.CreateDate);
		}
	}
}
