/*
 * Resolves and caches the objects a test depends on (division, client, product, and its
 * data-webhook endpoint, alert group, push template and alert group items) by looking them up in
 * the feeder job singletons, and offers capped add methods for the test's id and header
 * collections. UpdateCachedObjects first sets division, client and product, then either clears
 * every webhook-related property or picks an endpoint and derives the rest from it. The add
 * methods create their collection on first use and refuse entries past a fixed size.
 */
using System;
using System.Collections.Generic;
using System.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder {
	public partial class FeederTest : FeederTestFlyweight, IEquatable<FeederTest>, IFeederTest {
		#region Methods
		public void UpdateCachedObjects(FeederDivision divisionObjectOverride = null, FeederClient clientObjectOverride = null) {
			//DO NOT use "_divisionId"!
			DivisionObject = divisionObjectOverride ?? FeederDivisionJob.Instance?[DivisionId];
			// A client is looked up only when the division is a parent client, using the
			// division's ObjectId as the client key; otherwise ClientObject stays null unless an
			// override is passed.
			ClientObject = clientObjectOverride ?? ((DivisionObject?.IsParentClient ?? false) ? FeederClientJob.Instance?[(int)DivisionObject.ObjectId] : null);
			ProductObject = FeederProductJob.Instance?[ProductId];

			// A missing division counts as suppressed because of the "?? true", while a missing
			// product does not block webhooks, since null == false is false.
			if (((DivisionObject?.DoSuppressRealTimeApi ?? true)) || ProductObject?.IsDataWebhookEnabled == false || !SyntheticUtility.HasMonitorType(MonitorTypeBitFlags, AvailableMonitorType.DataWebhook)) {
				AlertGroupApiRealTimeSummaryObject = null;
				ApiPushTemplateObject = null;
				ListApiRealTimeSummaryAlertGroupItems = null;
				PushApiEndpointObject = null;
				return;
			}

			FeederAlertGroup alertGroupToBeCachedObject = null;
			FeederApiPushTemplate apiPushTemplateObjectToBeCachedObject = null;
			FeederPushApiEndpoint pushApiEndpointObjectToBeCachedObject = null;
			List<FeederAlertGroupItem> listApiRealTimeSummaryAlertGroupItemsToBeCached = null;
			// A real-time post URL on the test itself builds an endpoint object in memory rather
			// than looking one up; only its alert group comes from the division's data endpoint.
			if (HasApiPostUrlRealTime) {
				pushApiEndpointObjectToBeCachedObject = new FeederPushApiEndpoint() { Url = ApiPostUrlRealTime, FormatType = ApiPostUrlRealTimeFormatType, CountPushAttemptsBeforeAlert = ApiPostUrlRealTimeNumOfAttemptsBeforeAlert, TemplateId = ApiPushTemplateRealTimeId };
				FeederPushApiEndpoint feederPushApiEndpoint = FeederPushApiEndpointJob.Instance?.FindDataEndpointByDivisionId(DivisionId);
				if (feederPushApiEndpoint != null) {
					alertGroupToBeCachedObject = FeederAlertGroupJob.Instance?[feederPushApiEndpoint.PushApiAlertGroupId];
				}
			} else {
				// Endpoint precedence is test, then folder chain, then product, then the
				// division's data endpoint.
				int pushApiEndpointId = DataWebhookPushApiEndpointId; //Test level push api endpoint
				if (0 >= pushApiEndpointId) {
					if (0 < TestFolderId) {
						//Go up the folder chain looking for a push api endpoint
						for (int folderId = TestFolderId, cycles = 0; 4 > cycles; cycles++) {
							FeederTestFolder testFolderObject = FeederTestFolderJob.Instance?[folderId];
							if (null == testFolderObject) {
								break;
							}
							if (0 < (pushApiEndpointId = testFolderObject.DataWebhookPushApiEndpointId)) {
								break;
							}
							folderId = testFolderObject.ParentId; // Get parent folder
						}
					}
					if (0 >= pushApiEndpointId) {
						//Product level push api endpoint
						pushApiEndpointId = ProductObject?.DataWebhookPushApiEndpointId ?? 0;
					}
				}
				// A non-positive id after all fallbacks means the division's data endpoint is used
				// instead.
				pushApiEndpointObjectToBeCachedObject = 0 < pushApiEndpointId ? FeederPushApiEndpointJob.Instance?[pushApiEndpointId] : FeederPushApiEndpointJob.Instance?.FindDataEndpointByDivisionId(DivisionId);
				if (null != pushApiEndpointObjectToBeCachedObject) {
					alertGroupToBeCachedObject = FeederAlertGroupJob.Instance?[pushApiEndpointObjectToBeCachedObject.PushApiAlertGroupId];
				}
			}

			// With a division override, the alert group items and the template are left null,
			// though the endpoint and alert group are still assigned below.
			if (null == divisionObjectOverride) {
				if (alertGroupToBeCachedObject != null) {
					if (!HasTestFlag(AvailableTestFlag.FailureAlertCancelled)) {
						//Initialize list of alert group items skipping those of disallowed types, if any
						SyntheticNodeTest.AssignListAlertGroupItemsInternal(out listApiRealTimeSummaryAlertGroupItemsToBeCached, alertGroupToBeCachedObject.ListItems, false, false);
					}
				}
				if (pushApiEndpointObjectToBeCachedObject?.TemplateId != null) {
					if (AvailableApiPostFormatType.Template == pushApiEndpointObjectToBeCachedObject.FormatType) {
						apiPushTemplateObjectToBeCachedObject = FeederApiPushTemplateJob.Instance?[pushApiEndpointObjectToBeCachedObject.TemplateId.Value];
					}
				}
			}

			// The four webhook properties are assigned only after all lookups finish, so they
			// change together.
			AlertGroupApiRealTimeSummaryObject = alertGroupToBeCachedObject;
			ApiPushTemplateObject = apiPushTemplateObjectToBeCachedObject;
			ListApiRealTimeSummaryAlertGroupItems = listApiRealTimeSummaryAlertGroupItemsToBeCached;
			PushApiEndpointObject = pushApiEndpointObjectToBeCachedObject;
		}
		#endregion


		#region IHasCustomTestDataElement, IHasRequestHeaders
		public bool AddCustomTestDataElementId(int id) {
			if (0 >= id)
				return false;
			if (null == _listCustomTestDataElementIds)
				_listCustomTestDataElementIds = new List<int>();
			// Byte.MaxValue is 255, so the list holds at most 255 ids and the 256th call returns
			// false; duplicates are not checked.
			bool result = (Byte.MaxValue > _listCustomTestDataElementIds.Count);
			if (result)
				_listCustomTestDataElementIds.Add(id);
			return result;
		}
		public bool AddRequestHeader(FeederAssociatedRequestHeaderFlyweight requestHeader) {
			if (null == requestHeader)
				return false;
			if (null == _listRequestHeaders)
				_listRequestHeaders = new List<FeederAssociatedRequestHeaderFlyweight>();
			bool result = (Byte.MaxValue > _listRequestHeaders.Count);
			if (result)
				_listRequestHeaders.Add(requestHeader);
			return result;
		}

		public bool AddSyntheticLocationGroupId(int id) {
			if (0 >= id)
				return false;
			if (null == _listSyntheticLocationGroupIds)
				_listSyntheticLocationGroupIds = new List<int>();
			bool result = (Byte.MaxValue > _listSyntheticLocationGroupIds.Count);
			if (result)
				_listSyntheticLocationGroupIds.Add(id);
			return result;
		}

		public bool AddSyntheticLocationId(short id) {
			if (0 >= id)
				return false;
			if (null == _dictionarySyntheticLocationIds)
				_dictionarySyntheticLocationIds = new SortedDictionary<short, bool>();
			// Keys are unique, so re-adding an id overwrites it without growing the count; the cap
			// is Int16.MaxValue, 32767 entries, kept in sorted order.
			bool result = (Int16.MaxValue > _dictionarySyntheticLocationIds.Count);
			if (result)
				_dictionarySyntheticLocationIds[id] = true;
			return result;
		}

		/// <summary>
		/// Unlike the other id adders, no positivity check is made, so zero and negative ids are
		/// stored.
		/// </summary>
		public bool AddAuthenticationId(int id) {
			if (null == _listAuthenticationIds)
				_listAuthenticationIds = new List<int>();
			bool result = (Byte.MaxValue > _listAuthenticationIds.Count);
			if (result)
				_listAuthenticationIds.Add(id);
			return result;
		}

		public bool AddProxyConfigId(int id) {
			return FeederInheritableTestSettingsUtility.AddProxyConfigId(this, id);
		}
		#endregion
	}
}
