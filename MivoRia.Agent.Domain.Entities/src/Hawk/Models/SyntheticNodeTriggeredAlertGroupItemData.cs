/*
 * Holds one item of a synthetic-node alert group: alert type and subtype ids, error details, a
 * trigger value and its flag, host failure data, a list of bottleneck entries, the transaction
 * step and a version byte. Each value sits in a public auto-property with no checks. The explicit
 * read-only and mutable interface members forward to that property, so all three access paths
 * share one state. The parameterless constructor sets nothing, so reference members start as null
 * and numeric ones as zero.
 */
using System;
using System.Collections.Generic;
using System.Net;

using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

using Autofac;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
	internal class SyntheticNodeTriggeredAlertGroupItemData : ISyntheticNodeTriggeredAlertGroupItemData, ISyntheticNodeTriggeredAlertGroupItemDataMutable
	{
		#region Constructors
		public SyntheticNodeTriggeredAlertGroupItemData() { }
		#endregion

		#region Properties
		public int AlertGroupItemId { get; set; }
		int ISyntheticNodeTriggeredAlertGroupItemData.AlertGroupItemId => AlertGroupItemId;
		int ISyntheticNodeTriggeredAlertGroupItemDataMutable.AlertGroupItemId
		{
			get => AlertGroupItemId;
			set => AlertGroupItemId = value;
		}

		public ushort AlertSubTypeId { get; set; }
		ushort ISyntheticNodeTriggeredAlertGroupItemData.AlertSubTypeId => AlertSubTypeId;
		ushort ISyntheticNodeTriggeredAlertGroupItemDataMutable.AlertSubTypeId
		{
			get => AlertSubTypeId;
			set => AlertSubTypeId = value;
		}

		/// <summary>
		/// Stored apart from AlertSubTypeId. Setting one does not change the other, so writers must
		/// fill whichever ones readers expect.
		/// </summary>
		public byte AlertSubTypeIdOld { get; set; }
		byte ISyntheticNodeTriggeredAlertGroupItemData.AlertSubTypeIdOld => AlertSubTypeIdOld;
		byte ISyntheticNodeTriggeredAlertGroupItemDataMutable.AlertSubTypeIdOld
		{
			get => AlertSubTypeIdOld;
			set => AlertSubTypeIdOld = value;
		}

		public byte AlertTypeId { get; set; }
		byte ISyntheticNodeTriggeredAlertGroupItemData.AlertTypeId => AlertTypeId;
		byte ISyntheticNodeTriggeredAlertGroupItemDataMutable.AlertTypeId
		{
			get => AlertTypeId;
			set => AlertTypeId = value;
		}

		/// <summary>
		/// Starts as null. Readers through either interface get the same IPAddress instance that
		/// was assigned.
		/// </summary>
		public IPAddress ErrorAddress { get; set; }
		IPAddress ISyntheticNodeTriggeredAlertGroupItemData.ErrorAddress => ErrorAddress;
		IPAddress ISyntheticNodeTriggeredAlertGroupItemDataMutable.ErrorAddress
		{
			get => ErrorAddress;
			set => ErrorAddress = value;
		}

		public ushort ErrorCode { get; set; }
		ushort ISyntheticNodeTriggeredAlertGroupItemData.ErrorCode => ErrorCode;
		ushort ISyntheticNodeTriggeredAlertGroupItemDataMutable.ErrorCode
		{
			get => ErrorCode;
			set => ErrorCode = value;
		}

		public string ErrorKey { get; set; }
		string ISyntheticNodeTriggeredAlertGroupItemData.ErrorKey => ErrorKey;
		string ISyntheticNodeTriggeredAlertGroupItemDataMutable.ErrorKey
		{
			get => ErrorKey;
			set => ErrorKey = value;
		}

		public string ErrorValue { get; set; }
		string ISyntheticNodeTriggeredAlertGroupItemData.ErrorValue => ErrorValue;
		string ISyntheticNodeTriggeredAlertGroupItemDataMutable.ErrorValue
		{
			get => ErrorValue;
			set => ErrorValue = value;
		}

		/// <summary>
		/// The flag and TriggerValue are stored independently. The class does not set or clear one
		/// when the other changes, so a false flag can sit beside a nonzero value.
		/// </summary>
		public bool HasTriggerValue { get; set; }
		bool ISyntheticNodeTriggeredAlertGroupItemData.HasTriggerValue => HasTriggerValue;
		bool ISyntheticNodeTriggeredAlertGroupItemDataMutable.HasTriggerValue
		{
			get => HasTriggerValue;
			set => HasTriggerValue = value;
		}

		/// <summary>
		/// Null until assigned. The getter returns the stored object itself.
		/// </summary>
		public IHostFailureData HostFailures { get; set; }
		IHostFailureData ISyntheticNodeTriggeredAlertGroupItemData.HostFailures => HostFailures;
		IHostFailureData ISyntheticNodeTriggeredAlertGroupItemDataMutable.HostFailures
		{
			get => HostFailures;
			set => HostFailures = value;
		}

		public bool IsCritical { get; set; }
		bool ISyntheticNodeTriggeredAlertGroupItemData.IsCritical => IsCritical;
		bool ISyntheticNodeTriggeredAlertGroupItemDataMutable.IsCritical
		{
			get => IsCritical;
			set => IsCritical = value;
		}

		public IList<ISyntheticNodeTriggeredAlertBottleneckData> ListBottleneckData { get; set; }
		/// <summary>
		/// The read-only view is a cast of the same list object, so later edits through the mutable
		/// list show here too. The stored list must also implement IReadOnlyList, as List&lt;T&gt;
		/// and arrays do; otherwise the cast throws InvalidCastException on read. A null list comes
		/// back as null.
		/// </summary>
		IReadOnlyList<ISyntheticNodeTriggeredAlertBottleneckData> ISyntheticNodeTriggeredAlertGroupItemData.ListBottleneckData => (IReadOnlyList<ISyntheticNodeTriggeredAlertBottleneckData>)ListBottleneckData;
		IList<ISyntheticNodeTriggeredAlertBottleneckData> ISyntheticNodeTriggeredAlertGroupItemDataMutable.ListBottleneckData
		{
			get => ListBottleneckData;
			set => ListBottleneckData = value;
		}

		/// <summary>
		/// This is a byte, so step indexes range from 0 to 255. Assigning from an int needs an
		/// explicit cast, which wraps in unchecked code: for example, 256 becomes 0.
		/// </summary>
		public byte TransactionStepIndex { get; set; }
		byte ISyntheticNodeTriggeredAlertGroupItemData.TransactionStepIndex => TransactionStepIndex;
		byte ISyntheticNodeTriggeredAlertGroupItemDataMutable.TransactionStepIndex
		{
			get => TransactionStepIndex;
			set => TransactionStepIndex = value;
		}

		public string TransactionStepName { get; set; }
		string ISyntheticNodeTriggeredAlertGroupItemData.TransactionStepName => TransactionStepName;
		string ISyntheticNodeTriggeredAlertGroupItemDataMutable.TransactionStepName
		{
			get => TransactionStepName;
			set => TransactionStepName = value;
		}

		public float TriggerValue { get; set; }
		float ISyntheticNodeTriggeredAlertGroupItemData.TriggerValue => TriggerValue;
		float ISyntheticNodeTriggeredAlertGroupItemDataMutable.TriggerValue
		{
			get => TriggerValue;
			set => TriggerValue = value;
		}

		public byte Version { get; set; }
		byte ISyntheticNodeTriggeredAlertGroupItemData.Version => Version;
		byte ISyntheticNodeTriggeredAlertGroupItemDataMutable.Version
		{
			get => Version;
			set => Version = value;
		}
		#endregion
	}
}
