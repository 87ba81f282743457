/*
 * Resolves and caches the division, client and product a test belongs to, then decides whether
 * real-time API push data applies and, if it does, which push endpoint, alert group, summary items
 * and push template to keep. The endpoint comes from the test's own real-time URL if it has one.
 * Otherwise it comes from a data-webhook endpoint id found on the test, its folder chain or its
 * product, and failing those from the division's data endpoint. The Add methods create their
 * collections lazily, enforce a size cap and report whether the item was stored.
 */
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using SystemTimeTimeZoneItemDataContract = MivoRia.Hawk.Common.BackEndDataObjects.Feeder.SystemTimeTimeZoneItemDataContract;
using FeederConstants = MivoRia.Hawk.Common.BackEndDataObjects.Feeder.FeederConstants;
using SyntheticUtility = MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility;
using AvailableMonitorType = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableMonitorType;
using AvailableTestFlag = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableTestFlag;
using ObjectStatus = MivoRia.Hawk.Common.Interfaces.DataObjects.ObjectStatus;
using AvailableApiPostFormatType = MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableApiPostFormatType;
using SyntheticNodeTest = MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTest;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
  public partial class FeederTest : FeederTestFlyweight, IEquatable<FeederTest>, IFeederTest, IAssociatedAdvancedSettingsLight, IIsActive, ITestRunSettings, IHasBulkUrls, IHasCustomTestDataElement, IHasMiniHarGzip, IHasRequestHeaders, IHasSyntheticLocations, ITestAuthenticationSettings, IAssociatedAdvancedSettings
  {
    /// <summary>
    /// Overrides take the place of the job lookups. When a division override is passed, the summary
    /// items and push template stay null.
    /// </summary>
    public void UpdateCachedObjects(FeederDivision divisionObjectOverride = null, FeederClient clientObjectOverride = null)
    {
      DivisionObject = divisionObjectOverride ?? FeederDivisionJob.Instance?[DivisionId];
      // The client is looked up only when the division reports IsParentClient, using the
      // division's ObjectId cast to int.
      ClientObject = clientObjectOverride ?? (DivisionObject?.IsParentClient == true ? FeederClientJob.Instance?[(int)DivisionObject.ObjectId] : null);
      ProductObject = FeederProductJob.Instance?[ProductId];

      // Push data is cleared in three cases. The first is a missing division, because null !=
      // false is true. The second is a product that explicitly disables data webhooks; a missing
      // product does not clear. The third is a test without the HTTP monitor type bit.
      if (DivisionObject?.DoSuppressRealTimeApi != false || ProductObject?.IsDataWebhookEnabled == false || !SyntheticUtility.HasMonitorType(MonitorTypeBitFlags, AvailableMonitorType.Http))
      {
        AlertGroupApiRealTimeSummaryObject = null;
        ApiPushTemplateObject = null;
        ListApiRealTimeSummaryAlertGroupItems = null;
        PushApiEndpointObject = null;
      }
      else
      {
        FeederAlertGroup alertGroupSummaryObject = null;
        FeederApiPushTemplate apiPushTemplateObject = null;
        FeederPushApiEndpoint pushApiEndpointObject = null;
        List<FeederAlertGroupItem> listSummaryItems = null;

        if (HasApiPostUrlRealTime)
        {
          // This endpoint is built from the test's own fields, but its alert group still comes
          // from the endpoint stored for the division.
          pushApiEndpointObject = new FeederPushApiEndpoint { Url = ApiPostUrlRealTime, FormatType = ApiPostUrlRealTimeFormatType, CountPushAttemptsBeforeAlert = ApiPostUrlRealTimeNumOfAttemptsBeforeAlert, TemplateId = ApiPushTemplateRealTimeId };
          FeederPushApiEndpoint assignedPushApiEndpointObject = FeederPushApiEndpointJob.Instance?.FindDataEndpointByDivisionId(DivisionId);
          if (assignedPushApiEndpointObject != null)
            alertGroupSummaryObject = FeederAlertGroupJob.Instance?[assignedPushApiEndpointObject.PushApiAlertGroupId];
        }
        else
        {
          int dataWebhookPushApiEndpointId = DataWebhookPushApiEndpointId;
          // A value of zero or below means the test itself names no endpoint.
          if (!(0 < dataWebhookPushApiEndpointId))
          {
            if (0 < TestFolderId)
            {
              int testFolderId = TestFolderId;
              // Walks at most four folders upward and stops at a missing folder or the first
              // positive id. Example: a test in folder 7 whose parent 3 holds id 12 reads folder
              // 7, finds nothing, moves to 3, then takes 12 on the second pass.
              for (int unwindAttempt = 0; unwindAttempt < 4; ++unwindAttempt)
              {
                FeederTestFolder testFolder = FeederTestFolderJob.Instance?[testFolderId];
                if (testFolder == null)
                  break;

                dataWebhookPushApiEndpointId = testFolder.DataWebhookPushApiEndpointId;
                if (0 < dataWebhookPushApiEndpointId)
                  break;

                testFolderId = testFolder.ParentId;
              }
            }

            // The product is the last source. With no product the id becomes 0.
            if (!(0 < dataWebhookPushApiEndpointId))
              dataWebhookPushApiEndpointId = ProductObject?.DataWebhookPushApiEndpointId ?? 0;
          }

          // A positive id is looked up directly; otherwise the division's data endpoint is used.
          pushApiEndpointObject = 0 < dataWebhookPushApiEndpointId ? FeederPushApiEndpointJob.Instance?[dataWebhookPushApiEndpointId] : FeederPushApiEndpointJob.Instance?.FindDataEndpointByDivisionId(DivisionId);
          if (pushApiEndpointObject != null)
            alertGroupSummaryObject = FeederAlertGroupJob.Instance?[pushApiEndpointObject.PushApiAlertGroupId];
        }

        if (divisionObjectOverride == null)
        {
          // Summary items are copied only for tests without the screenshot flag.
          if (alertGroupSummaryObject != null && !HasTestFlag(AvailableTestFlag.HasScreenShot))
            SyntheticNodeTest.AssignListAlertGroupItemsInternal(out listSummaryItems, alertGroupSummaryObject.ListItems, false, false);

          int? assignedId =
            pushApiEndpointObject?.TemplateId;
          // A template is loaded only for the CustomWithContentSummary format.
          if (assignedId != null && pushApiEndpointObject.FormatType == AvailableApiPostFormatType.CustomWithContentSummary)
            apiPushTemplateObject = FeederApiPushTemplateJob.Instance?[assignedId.Value];
        }

        // All four fields are assigned together at the end, so each call replaces every one of
        // them.
        AlertGroupApiRealTimeSummaryObject = alertGroupSummaryObject;
        ApiPushTemplateObject = apiPushTemplateObject;
        ListApiRealTimeSummaryAlertGroupItems = listSummaryItems;
        PushApiEndpointObject = pushApiEndpointObject;
      }
    }

    public bool AddCustomTestDataElementId(int id)
    {
      // Ids of zero or below are rejected before the list is created.
      if (0 >= id)
        return false;

      if (_listCustomTestDataElementIds == null)
        _listCustomTestDataElementIds = new();

      // The cap is 255 entries, so the 256th call returns false. Duplicates are not checked.
      bool added = byte.MaxValue > _listCustomTestDataElementIds.Count;
      if (added)
        _listCustomTestDataElementIds.Add(id);

      return added;
    }

    public bool AddRequestHeader(FeederAssociatedRequestHeaderFlyweight requestHeader)
    {
      if (requestHeader == null)
        return false;

      if (_listRequestHeaders == null)
        _listRequestHeaders = new();

      // Headers share the 255 cap, and null is rejected.
      bool added = byte.MaxValue > _listRequestHeaders.Count;
      if (added)
        _listRequestHeaders.Add(requestHeader);

      return added;
    }

    public bool AddSyntheticLocationGroupId(int id)
    {
      if (0 >= id)
        return false;

      if (_listSyntheticLocationGroupIds == null)
        _listSyntheticLocationGroupIds = new();

      bool added = byte.MaxValue > _listSyntheticLocationGroupIds.Count;
      if (added)
        _listSyntheticLocationGroupIds.Add(id);

      return added;
    }

    public bool AddSyntheticLocationId(short id)
    {
      if (0 >= id)
        return false;

      if (_dictionarySyntheticLocationIds == null)
        _dictionarySyntheticLocationIds = new();

      // Locations are keyed by id, so re-adding an existing id just sets it to true again. The
      // count check against 32767 runs first, though, so at the cap even an existing id returns
      // false.
      bool added = short.MaxValue > _dictionarySyntheticLocationIds.Count;
      if (added)
        _dictionarySyntheticLocationIds[id] = true;

      return added;
    }

    //// ITestAuthenticationSettings

    public bool AddAuthenticationId(int id)
    {
      // Any id is accepted here, including zero or negative values, up to the 255 cap.
      if (_listAuthenticationIds == null)
        _listAuthenticationIds = new();

      bool added = byte.MaxValue > _listAuthenticationIds.Count;
      if (added)
        _listAuthenticationIds.Add(id);

      return added;
    }

    //// IAssociatedAdvancedSettingsLight
    public bool AddProxyConfigId(int id)
    {
      // Delegates to the shared utility, passing this test.
      return FeederInheritableTestSettingsUtility.AddProxyConfigId(this, id);
    }
  }
}
