/*
 * Holds the settings for posting test results to a web hook: the target URL and its format, the
 * attempt count before alerting, custom format data, the parent division, and summary alert groups
 * and request headers. Each public property is also exposed through explicit mutable-interface
 * members that read and write the same storage. The two summary collections are kept in protected
 * List fields, so the read-only and mutable views return one shared instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
	internal class WebHookPublishSettings : IWebHookPublishSettings, IWebHookPublishSettingsMutable
	{
		/// <summary>
		/// Backing list shared by the read-only and mutable alert group views; it stays null until
		/// a list is assigned.
		/// </summary>
		protected List<IAlertGroupItem> SummaryAlertGroupItemsMutable { get; private set; }
		protected List<IRequestHeader>  SummaryRequestHeadersMutable  { get; private set; }

		#region IWebHookPublishSettings Members

		public Uri PostUrl { get; set; }

		/// <inheritdoc />
		Uri IWebHookPublishSettingsMutable.PostUrl
		{
			get => PostUrl;
			set => PostUrl = value;
		}

		public AvailableApiPostFormatType PostUrlFormatType { get; set; }

		/// <inheritdoc />
		AvailableApiPostFormatType IWebHookPublishSettingsMutable.PostUrlFormatType
		{
			get => PostUrlFormatType;
			set => PostUrlFormatType = value;
		}

		public int PostUrlNumOfAttemptsBeforeAlert { get; set; }

		/// <inheritdoc />
		int IWebHookPublishSettingsMutable.PostUrlNumOfAttemptsBeforeAlert
		{
			get => PostUrlNumOfAttemptsBeforeAlert;
			set => PostUrlNumOfAttemptsBeforeAlert = value;
		}

		public string CustomizedFormatData { get; set; }

		/// <inheritdoc />
		string IWebHookPublishSettingsMutable.CustomizedFormatData
		{
			get => CustomizedFormatData;
			set => CustomizedFormatData = value;
		}

		public AvailableApiPostFormatType CustomizedFormatType { get; set; }

		/// <inheritdoc />
		AvailableApiPostFormatType IWebHookPublishSettingsMutable.CustomizedFormatType
		{
			get => CustomizedFormatType;
			set => CustomizedFormatType = value;
		}

		public DivisionId DivisionParentId { get; set; }

		/// <inheritdoc />
		DivisionId IWebHookPublishSettingsMutable.DivisionParentId
		{
			get => DivisionParentId;
			set => DivisionParentId = value;
		}

		public AvailableObjectType DivisionParentType { get; set; }

		/// <inheritdoc />
		AvailableObjectType IWebHookPublishSettingsMutable.DivisionParentType
		{
			get => DivisionParentType;
			set => DivisionParentType = value;
		}

		public IReadOnlyList<IAlertGroupItem> SummaryAlertGroupItems
		{
			get => SummaryAlertGroupItemsMutable;
			// Assigning copies the input with ToList, so later changes to the caller's collection
			// are not seen here; assigning null clears the list.
			set => SummaryAlertGroupItemsMutable = value?.ToList();
		}

		/// <inheritdoc />
		IList<IAlertGroupItem> IWebHookPublishSettingsMutable.SummaryAlertGroupItems
		{
			// Returns the backing list itself, so items added through this view also appear in
			// SummaryAlertGroupItems.
			get => SummaryAlertGroupItemsMutable;
			// The cast requires the assigned IList to also implement IReadOnlyList, as List<T> and
			// arrays do, or it throws InvalidCastException; the value is then copied by the public
			// setter.
			set => SummaryAlertGroupItems = (IReadOnlyList<IAlertGroupItem>) value;
		}

		public IReadOnlyList<IRequestHeader> SummaryRequestHeaders
		{
			get => SummaryRequestHeadersMutable;
			set => SummaryRequestHeadersMutable = value?.ToList();
		}

		/// <inheritdoc />
		IList<IRequestHeader> IWebHookPublishSettingsMutable.SummaryRequestHeaders
		{
			get => SummaryRequestHeadersMutable;
			// Same cast-then-copy path as the alert group setter above.
			set => SummaryRequestHeaders = (IReadOnlyList<IRequestHeader>) value;
		}

		public string TestName { get; set; }

		/// <inheritdoc />
		string IWebHookPublishSettingsMutable.TestName
		{
			get => TestName;
			set => TestName = value;
		}

		#endregion
	}
}
