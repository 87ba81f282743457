/*
 * Classifies numeric transfer error codes and HTTP return codes for a waterfall metric, and reads
 * and writes the metric as versioned binary records. GetErrorType runs a code through the category
 * predicates in a fixed order, and the first match wins, so a code listed in more than one
 * category reports the earlier one. The redirect chain held in _metricRedirect is followed by
 * IsErrorNonCancelledAny, ToString, WriteNoEndOfRecord and ReadNoEndOfRecord. The write and read
 * methods must keep the same field order and version gates, because the stream holds no field
 * markers beyond the version byte and presence flags.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
  /// <summary>
  /// Waterfall reference data for HTTP based Synthetic11 tests
  /// </summary>
  public partial class SyntheticNodeWaterfallMetric : BaseWaterfallMetric, IEquatable<SyntheticNodeWaterfallMetric>, IReportAggregationResultsData,
                                                      ISyntheticNodeInsightData
  {

    /// <summary>
    /// Maps a raw code to one category; zero gives None and any non-zero code that no predicate
    /// matches gives Other.
    /// </summary>
    public static AvailableSyntheticErrorType GetErrorType(int errorCode)
    {
      AvailableSyntheticErrorType errorType = AvailableSyntheticErrorType.None;

      if (errorCode != 0)
      {
        // In the default unchecked context only the low 16 bits survive, so 65537 is tested as 1
        // and -1 as 65535.
        ushort errorCodeTest = (ushort)errorCode;
        // Order decides overlaps: WINHTTP_CONNECTION_DNS_ERROR is also an object/content/system
        // code but reports Dns, WINHTTP_FILTER_ERROR reports Connection, and OPERATION_TIMEDOUT
        // and WINHTTP_CONNECTION_NO_RESPONSE report NoResponse, so those codes never reach the
        // later branches.
        if (IsErrorDns(errorCodeTest))
        {
          errorType = AvailableSyntheticErrorType.Dns;
        }
        else if (IsErrorConnection(errorCodeTest))
        {
          errorType = AvailableSyntheticErrorType.Connection;
        }
        else if (IsErrorSsl(errorCodeTest))
        {
          errorType = AvailableSyntheticErrorType.Ssl;
        }
        else if (IsErrorNoResponse(errorCodeTest))
        {
          errorType = AvailableSyntheticErrorType.NoResponse;
        }
        else if (IsErrorResponse(errorCodeTest))
        {
          errorType = AvailableSyntheticErrorType.Response;
        }
        else if (IsErrorTimeout(errorCodeTest))
        {
          errorType = AvailableSyntheticErrorType.Timeout;
        }
        else if (IsErrorObjectContentSystem(errorCodeTest))
        {
          errorType = AvailableSyntheticErrorType.ObjectContentSystem;
        }
        else if (IsErrorTransaction(errorCodeTest))
        {
          errorType = AvailableSyntheticErrorType.Transaction;
        }
        else if (IsErrorPageContent(errorCodeTest))
        {
          errorType = AvailableSyntheticErrorType.PageContent;
        }
        else
        {
          errorType = AvailableSyntheticErrorType.Other;
        }
      }
      return errorType;
    }

    /// <summary>
    /// True only for the seven listed connection codes; zero is rejected before the enum cast, and
    /// a value with no enum member falls through the switch as false.
    /// </summary>
    public static bool IsErrorConnection(ushort errorCode)
    {
      // Flag as true and exit if scenario is the same as one below
      bool result = false;

      if (errorCode > 0)
      {
        WinHttpErrorCode errorCodeEnum = (WinHttpErrorCode)errorCode;
        switch (errorCodeEnum)
        {
          case WinHttpErrorCode.WINHTTP_CANNOT_CONNECT:
          case WinHttpErrorCode.WINHTTP_CANNOT_CONNECT_REMOTELY:
          case WinHttpErrorCode.CONNECTION_RESET_BY_REMOTE_PEER:
          case WinHttpErrorCode.WINHTTP_NOT_INITIALIZED:
          case WinHttpErrorCode.WINHTTP_FILTER_ERROR:
          case WinHttpErrorCode.WINHTTP_CONNECTION_GENERIC:
          case WinHttpErrorCode.WINHTTP_CONNECTION_TLS_FAILURE:
            result = true;
            break;
        }
      }

      return result;
    }

    /// <summary>
    /// True only for the two listed name-resolution codes; WINHTTP_CONNECTION_DNS_ERROR also
    /// appears in IsErrorObjectContentSystem.
    /// </summary>
    public static bool IsErrorDns(ushort errorCode)
    {
      // Flag as true and exit if scenario is the same as one below
      bool result = false;

      if (errorCode > 0)
      {
        WinHttpErrorCode errorCodeEnum = (WinHttpErrorCode)errorCode;
        switch (errorCodeEnum)
        {
          case WinHttpErrorCode.WINHTTP_CANNOT_RESOLVE:
          case WinHttpErrorCode.WINHTTP_CONNECTION_DNS_ERROR:
            result = true;
            break;
        }
      }

      return result;
    }


    /// <summary>
    /// Reports whether a request failed in a way that blocks use of its result, discounting
    /// failures where data still arrived. Example: an SSL error with return code 200 and 500
    /// content bytes gives false, while a timeout with the same content stays true.
    /// </summary>
    public static bool IsErrorExcludingCanContinueCase(ushort errorCode, ushort returnCode, int contentBytes, bool isCached)
    {
      // Any non-zero error code counts as an error unless one of the exemptions below clears it.
      bool result = errorCode > 0;
      // Exemptions apply only when content arrived or the item came from cache.
      if (result && ((contentBytes > 0) || isCached))
      {
        // Object/content/system and timeout errors are never exempted; otherwise the error is
        // cleared if the server sent an error return code, or if an SSL error still came with any
        // non-zero return code.
        if (!IsErrorObjectContentSystem(errorCode) &&
            !IsErrorTimeout(errorCode) &&
            (IsErrorReturnCode(returnCode) ||
             (IsErrorSsl(errorCode) && (returnCode != 0))))
        {
          result = false;
        }
      }
      else if (IsErrorCancelled(errorCode))
      {
        result = false;
      }

      return result;
    }

    /// <summary>
    /// NOT a 'real' error, processing aborted when not caused by an error below
    /// </summary>
    public static bool IsErrorNonCancelled(ushort errorCode)
    {
      // Zero is never an error; any other code counts unless IsErrorCancelled says it was
      // cancelled.
      return (errorCode > 0) && !IsErrorCancelled(errorCode);
    }

    /// <summary>
    /// NOT 'real' error, processing aborted when not caused by error
    /// </summary>
    public static bool IsErrorNonCancelled(SyntheticNodeWaterfallMetric metric)
    {
      // Same rule as the ushort overload but applied to the metric, using the IsErrorCancelled
      // overload that takes the metric.
      return (metric.ErrorCode > 0) && !IsErrorCancelled(metric);
    }

    /// <summary>
    /// Check overall metric and any potential redirects after it if included in this test type
    /// </summary>
    public static bool IsErrorNonCancelledAny(SyntheticNodeWaterfallMetric metric)
    {
      // Stops at the first link in the redirect chain that has a non-cancelled error and returns
      // false only if every link is clean.
      bool result = IsErrorNonCancelled(metric);
      if (!result && (metric._metricRedirect != null))
      {
        // Recursion depth equals the number of remaining redirects in the chain.
        result = IsErrorNonCancelledAny(metric._metricRedirect);
      }

      return result;
    }

    /// <summary>
    /// True for the four listed no-response codes; OPERATION_TIMEDOUT is listed here and in
    /// IsErrorTimeout.
    /// </summary>
    public static bool IsErrorNoResponse(ushort errorCode)
    {
      // Flag as true and exit if scenario is the same as one below
      bool result = false;

      if (errorCode > 0)
      {
        WinHttpErrorCode errorCodeEnum = (WinHttpErrorCode)errorCode;
        switch (errorCodeEnum)
        {
          case WinHttpErrorCode.WINHTTPTIMEOUT:
          case WinHttpErrorCode.OPERATION_TIMEDOUT:
          case WinHttpErrorCode.NORESPONSE:
          case WinHttpErrorCode.WINHTTP_CONNECTION_NO_RESPONSE:
            result = true;
            break;
        }
      }
      return result;
    }

    /// <summary>
    /// Broadest of the system-level sets; codes here are never exempted by
    /// IsErrorExcludingCanContinueCase even when content arrived.
    /// </summary>
    public static bool IsErrorObjectContentSystem(ushort errorCode)
    {
      bool result = false;

      if (errorCode > 0)
      {
        WinHttpErrorCode errorCodeEnum = (WinHttpErrorCode)errorCode;
        switch (errorCodeEnum)
        {
          case WinHttpErrorCode.WINHTTP_INVALID_URL:
          case WinHttpErrorCode.WINHTTP_OPTION_NOT_SETTABLE:
          case WinHttpErrorCode.WINHTTP_INTERNAL_ERROR:
          case WinHttpErrorCode.WINHTTP_NO_RESPONSE:
          case WinHttpErrorCode.WINHTTP_CONNECTION_LOST:
          case WinHttpErrorCode.WINHTTP_CONNECTION_DNS_ERROR:
          case WinHttpErrorCode.WINHTTP_FILTER_ERROR:
          case WinHttpErrorCode.WINHTTP_CONNECTION_NO_RESPONSE:
          case WinHttpErrorCode.WINHTTP_DEFLATE_ERROR:
          case WinHttpErrorCode.WINHTTP_GZIP_ERROR:
          case WinHttpErrorCode.WINHTTP_OPERATION_ABORTED:
          case WinHttpErrorCode.WINHTTP_BAD_AUTO_PROXY_SCRIPT:
          case WinHttpErrorCode.WINHTTP_LOGIN_FAILURE:
          case WinHttpErrorCode.HTTP_ALREADY_COMPLETE:
            result = true;
            break;
        }
      }

      return result;
    }

    /// <summary>
    /// A three-code subset of IsErrorObjectContentSystem, limited to the listed request-level
    /// codes.
    /// </summary>
    public static bool IsErrorObjectContentSystemRequest(ushort errorCode)
    {
      bool result = false;

      if (errorCode > 0)
      {
        WinHttpErrorCode errorCodeEnum = (WinHttpErrorCode)errorCode;
        switch (errorCodeEnum)
        {
          case WinHttpErrorCode.WINHTTP_INVALID_URL:
          case WinHttpErrorCode.WINHTTP_FILTER_ERROR:
          case WinHttpErrorCode.HTTP_ALREADY_COMPLETE:
            result = true;
            break;
        }
      }

      return result;
    }


    /// <summary>
    /// Splits at 50000: codes up to and including 50000 are Other when cancelled or outside the
    /// DNS, connection, SSL, no-response and timeout sets, while codes above 50000 count only if
    /// they match one of the listed members.
    /// </summary>
    public static bool IsErrorOther(ushort errorCode)
    {
      bool result = false;

      if (errorCode > 0)
      {
        if (errorCode <= 50000)
        {
          // A cancelled code counts as Other even if it also belongs to one of the excluded sets,
          // because the cancellation test is checked first.
          result = IsErrorCancelled(errorCode) ||
                   (!IsErrorDns(errorCode) &&
                    !IsErrorConnection(errorCode) &&
                    !IsErrorSsl(errorCode) &&
                    !IsErrorNoResponse(errorCode) &&
                    !IsErrorTimeout(errorCode));
        }
        else
        {
          // Above 50000 the result is driven only by the listed enum members; any unlisted value
          // gives false.
          WinHttpErrorCode errorCodeEnum = (WinHttpErrorCode)errorCode;
          switch (errorCodeEnum)
          {
            case WinHttpErrorCode.WINHTTP_INVALID_URL:
            case WinHttpErrorCode.WINHTTP_OPTION_NOT_SETTABLE:
            case WinHttpErrorCode.WINHTTP_FILTER_ERROR:
            case WinHttpErrorCode.HTTP_CONTENT_DECODING_FAILURE:
            case WinHttpErrorCode.CONTENT_MD5_MATCH_FAILURE:
            case WinHttpErrorCode.LOGIN_FAILURE:
            case WinHttpErrorCode.NO_RESPONSE_HEADER:
            case WinHttpErrorCode.HTTP_RANGE_NOT_SATISFIABLE:
            case WinHttpErrorCode.MAX_SESSIONS_EXHAUSTED:
            case WinHttpErrorCode.HTTP_SENTRY_ERROR:
              result = true;
              break;
          }
        }
      }

      return result;
    }

    public static bool IsErrorPageContent(ushort errorCode)
    {
      bool result = false;
      if (errorCode > 0)
      {
        WinHttpErrorCode errorCodeEnum = (WinHttpErrorCode)errorCode;
        // Inclusive range on the enum's numeric values, so every value between the two bounds
        // counts, including values with no named member.
        if ((errorCodeEnum >= WinHttpErrorCode.WINHTTP_ERROR_PAGE_Invalid) &&
            (errorCodeEnum <= WinHttpErrorCode.WINHTTP_ERROR_PAGE_11))
        {
          result = true;
        }
      }
      return result;
    }

    public static bool IsErrorResponse(ushort errorCode)
    {
      bool result;

      // Compares raw numbers with no zero guard; zero matches neither the listed codes nor the
      // range and so gives false.
      switch (errorCode)
      {
        case 50014:
        case 56003:
        case 56000:
        case 50121:
        case 12190:
        case 12191:
          result = true;
          break;
        default:
          // Half-open range: 55400 and 55599 are response errors, 55600 is not.
          result = (errorCode >= 55400) &&
                   (errorCode < 55600);
          break;
      }

      return result;
    }

    /// <summary>
    /// Any return code at or above the first client-error value counts, so every larger code is
    /// included as well.
    /// </summary>
    public static bool IsErrorReturnCode(ushort returnCode)
    {
      // This is a direct return code error!
      return returnCode >= (ushort)WinHttpReturnCode.ClientError_FirstErrorValue;
    }

    public static bool IsErrorSsl(ushort errorCode)
    {
      // Flag as true and exit if scenario is the same as one below
      bool result = false;

      if (errorCode > 0)
      {
        WinHttpErrorCode errorCodeEnum = (WinHttpErrorCode)errorCode;

        switch (errorCodeEnum)
        {
          case WinHttpErrorCode.ERROR_WINHTTP_SECURE_FAILURE:
          case WinHttpErrorCode.WINHTTP_CLIENT_AUTH_CERT_NEEDED:
          case WinHttpErrorCode.WINHTTP_SECURE_CERT_CN_INVALID:
          case WinHttpErrorCode.WINHTTP_SECURE_CERT_DATE_INVALID:
          case WinHttpErrorCode.WINHTTP_SECURE_INVALID_CA:
          case WinHttpErrorCode.WINHTTP_SECURE_CERT_REV_FAILED:
          case WinHttpErrorCode.WINHTTP_SECURE_CERT_REVOKED:
          case WinHttpErrorCode.WINHTTP_SECURE_CERT_WRONG_USAGE:
          case WinHttpErrorCode.WINHTTP_SECURE_CERT_WEAK_SIGNATURE:
          case WinHttpErrorCode.WINHTTP_SECURE_INVALID_CERT:
          case WinHttpErrorCode.WINHTTP_SECURE_CHANNEL_ERROR:
          case WinHttpErrorCode.WINHTTP_SECURE_INVALID_NAME:
          case WinHttpErrorCode.WINHTTP_SECURE_NO_INTERMEDIATE_CERT:
          case WinHttpErrorCode.WINHTTP_SECURE_NO_CERT:
          case WinHttpErrorCode.WINHTTP_SERVER_CERT_CERTIFICATE_CHAIN_ERROR:
          case WinHttpErrorCode.WINHTTP_INVALID_SERVER_CERT:
          case WinHttpErrorCode.HTTPS_CERTIFICATE_EXPIRED:
          case WinHttpErrorCode.HTTPS_CERTIFICATE_ERROR:
            result = true;
            break;
        }
      }
      return result;
    }

    /// <summary>
    /// Four listed timeout codes; a match here is never exempted in
    /// IsErrorExcludingCanContinueCase.
    /// </summary>
    public static bool IsErrorTimeout(ushort errorCode)
    {
      // Flag as true and exit if scenario is the same as one below
      bool result = false;

      if (errorCode > 0)
      {
        WinHttpErrorCode errorCodeEnum = (WinHttpErrorCode)errorCode;
        switch (errorCodeEnum)
        {
          case WinHttpErrorCode.WINHTTP_TIMEOUT:
          case WinHttpErrorCode.OPERATION_TIMEDOUT:
          case WinHttpErrorCode.WINHTTP_CONNECTION_TIMEOUT:
          case WinHttpErrorCode.WINHTTP_REQUEST_TIMEOUT:
            result = true;
            break;
        }
      }
      return result;
    }

    /// <summary>
    /// A two-code subset of IsErrorTimeout, omitting the connection and request timeout members.
    /// </summary>
    public static bool IsErrorTimeoutRequest(ushort errorCode)
    {
      // Flag as true and exit if scenario is the same as one below
      bool result = false;

      if (errorCode > 0)
      {
        WinHttpErrorCode errorCodeEnum = (WinHttpErrorCode)errorCode;
        switch (errorCodeEnum)
        {
          case WinHttpErrorCode.WINHTTP_TIMEOUT:
          case WinHttpErrorCode.OPERATION_TIMEDOUT:
            result = true;
            break;
        }
      }
      return result;
    }

    /// <summary>
    /// Ten listed handle, option, proxy, header and redirect codes; it is checked after the
    /// object/content/system set in GetErrorType.
    /// </summary>
    public static bool IsErrorTransaction(ushort errorCode)
    {
      bool result = false;
      if (errorCode > 0)
      {
        WinHttpErrorCode errorCodeEnum = (WinHttpErrorCode)errorCode;
        switch (errorCodeEnum)
        {
          case WinHttpErrorCode.WINHTTP_INCORRECT_HANDLE_STATE:
          case WinHttpErrorCode.WINHTTP_INCORRECT_HANDLE_TYPE:
          case WinHttpErrorCode.WINHTTP_INVALID_OPTION:
          case WinHttpErrorCode.WINHTTP_OPERATION_CANCELLED:
          case WinHttpErrorCode.WINHTTP_AUTO_PROXY_SERVICE_ERROR:
          case WinHttpErrorCode.WINHTTP_AUTODETECTION_FAILED:
          case WinHttpErrorCode.WINHTTP_HEADER_NOT_FOUND:
          case WinHttpErrorCode.WINHTTP_INVALID_QUERY_REQUEST:
          case WinHttpErrorCode.WINHTTP_HEADER_ALREADY_EXISTS:
          case WinHttpErrorCode.WINHTTP_REDIRECT_FAILED:
            result = true;
            break;
        }
      }
      return result;
    }

    /// <summary>
    /// Only the six listed redirect return codes count; any other value, including 3xx codes not
    /// listed, gives false.
    /// </summary>
    public static bool IsReturnCodeRedirect(ushort returnCode)
    {
      bool result = false;
      switch (returnCode)
      {
        case (ushort)WinHttpReturnCode.Redirect_0300_MultipleChoices:
        case (ushort)WinHttpReturnCode.Redirect_0301_MovedPermanently:
        case (ushort)WinHttpReturnCode.Redirect_0302_Found:
        case (ushort)WinHttpReturnCode.Redirect_0303_SeeOther:
        case (ushort)WinHttpReturnCode.Redirect_0305_UseProxy:
        case (ushort)WinHttpReturnCode.Redirect_0307_TemporaryRedirect:
          result = true;
          break;
      }

      return result;
    }

    /// <summary>
    /// Efficient way to have Metric decide if we would like to aggregate data or not.
    /// </summary>
    public static bool AggregateMeasurement(IMeasurement measurement, int value)
    {
      // Zero is treated as "no data" and never aggregated; the return tells the caller whether the
      // value was counted.
      bool result = value != 0;

      if (result)
      {
        measurement.Aggregate(value);
      }

      return result;
    }

    /// <summary>
    /// Efficient way to have Metric decide if we would like to aggregate data or not.
    /// </summary>
    public static bool AggregateMeasurement(IMeasurement measurement, double value)
    {
      // Negative zero equals zero and is skipped, while NaN compares unequal to zero and is passed
      // to Aggregate.
      bool result = 0 != value;

      if (result)
      {
        measurement.Aggregate(value);
      }

      return result;
    }

    // ***************
    // *NOTE: This function is NOT safe to use all the time since tags can technically not be named this! ONLY use for flags not broken down into categories!
    private static string ConvertSyntheticNodeTagWaterfallMetricFlagsToString(AvailableSyntheticNodeTagWaterfallMetricFlags flag)
    {
      string result = null;

      switch (flag)
      {
        case AvailableSyntheticNodeTagWaterfallMetricFlags.HttpVersion1_1Used:
          result = "HTTP-1.1";
          break;

        case AvailableSyntheticNodeTagWaterfallMetricFlags.HttpVersion1_2Used:
          result = "HTTP-2";
          break;

        case AvailableSyntheticNodeTagWaterfallMetricFlags.HttpVersion1_3Used:
          result = "HTTP-3";
          break;

        // Generic flags
        case AvailableSyntheticNodeTagWaterfallMetricFlags.IsGzipped:
          result = "GZ";
          break;
        case AvailableSyntheticNodeTagWaterfallMetricFlags.IsDeflate:
          result = "DEFLATE";
          break;
        case AvailableSyntheticNodeTagWaterfallMetricFlags.KeepAliveEnabledCalculated:
          result = "KEEP-ALIVE";
          break;
        case AvailableSyntheticNodeTagWaterfallMetricFlags.IsCached:
          result = "CACHED";
          break;
        case AvailableSyntheticNodeTagWaterfallMetricFlags.IsChunked:
          result = "CHUNKED";
          break;
        case AvailableSyntheticNodeTagWaterfallMetricFlags.CaptureHeaders:
          result = "CAP-HEADERS";
          break;
        case AvailableSyntheticNodeTagWaterfallMetricFlags.CaptureResponseContent:
          result = "CAP-RESP-CONTENT";
          break;
        case AvailableSyntheticNodeTagWaterfallMetricFlags.IsPreviousStep:
          result = "PREV-STEP";
          break;
        case AvailableSyntheticNodeTagWaterfallMetricFlags.CriticalPath:
          result = "CRIT_PATH";
          break;
        case AvailableSyntheticNodeTagWaterfallMetricFlags.RequestHeadersCaptured:
          result = "RESP-STOP";
          break;

        default:
          result = flag.ToString();
          break;
      }

      return result;
    }



    /// <summary>
    /// Clone function
    /// </summary>
    /// <returns></returns>
    public override object Clone()
    {
      // Delegates the copy to the copy constructor, so what is shared versus duplicated is decided
      // there.
      return new SyntheticNodeWaterfallMetric(this);
    }

    /// <summary>
    /// Debugging only, only converts top level item not deeper levels into a string
    /// </summary>
    public override string ToString()
    {
      // Starts with the common fields and then appends each redirect on its own line; the nested
      // ToString call repeats this, so the whole chain is printed.
      StringBuilder builder = new StringBuilder(GetCommonInfo());

      //Test Single URL item first
      if (_metricRedirect != null)
      {
        builder.AppendFormat(CultureInfo.InvariantCulture, "\r\n{0}", _metricRedirect.ToString());
      }

      return builder.ToString();
    }

    /// <summary>
    /// Writes this object in a raw binary format. Does not include EndOfRecord
    /// </summary>
    /// <param name="writer">Bianrywriter used to write this object</param>
    public override void WriteNoEndOfRecord(BinaryWriter writer)
    {
      // The base fields come first, so ReadNoEndOfRecord must call the base reader before reading
      // the version byte.
      base.WriteNoEndOfRecord(writer);

      const byte version = 10;

      // The call may adjust _versionFull through the ref, and every gate below tests that adjusted
      // value, so the written byte and the written layout always agree.
      writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionFull, version));

      // Version 0
      writer.Write(_errorCode);
      writer.Write(_returnCode);
      writer.Write(_headerBytes);
      writer.Write(_contentBytes);
      writer.Write(_contentBytesDecompressed);
      writer.Write(_blockedTimeMSec);
      writer.Write(_dnsTimeMSec);
      writer.Write(_connectTimeMSec);
      writer.Write(_sendTimeMSec);
      writer.Write(_waitTimeMSec);
      writer.Write(_receiveTimeMSec);
      writer.Write(_connectionIndex);
      writer.Write(_sslTimeMSec);
      // Flags are written as a 32-bit int and the HTTP method as one byte; the reader casts them
      // back with the same widths.
      writer.Write((int)_flags);
      writer.Write((byte)_httpMethod);
      BinaryFileUtility.WriteVarString1(writer, _contentType);
      // A missing address is passed as null to the var-binary writer, and the reader turns a null
      // buffer back into a null address.
      BinaryFileUtility.WriteVarBinary1(writer, (_ipAddress != null) ? _ipAddress.GetAddressBytes() : null);

      // VERSION 3: Removed
      if (_versionFull < 3)
      {
        // The parent URL exists only in records below version 3.
        BinaryFileUtility.WriteObject(writer, _parentUrl);
      }

      // Written unconditionally; the reader reads a presence boolean here and then the nested
      // redirect record.
      BinaryFileUtility.WriteObject(writer, _metricRedirect);
      writer.Write(_redirectLevel);

      BinaryFileUtility.WriteObject(writer, _cookieDictionary);
      BinaryFileUtility.WriteObject(writer, _cookieDictionaryRequest);

      BinaryFileUtility.WriteObject(writer, _customDataElements);

      // Each nested gate adds the fields of one later version, so a version N record contains
      // exactly the fields of every gate below N; the reader uses the same nesting.
      if (_versionFull > 1)
      {
        writer.Write(_waterfallIndex);
        if (_versionFull > 2)
        {
          writer.Write(_waterfallIndexParent);
          if (_versionFull > 3)
          {
            // The count goes out as one byte, so at most 255 zone ids are written and the loop
            // indexes the list up to that count.
            byte countAssociated = CountAssociatedContentZoneIds;
            writer.Write(countAssociated);
            for (byte i = 0; i < countAssociated; i++)
            {
              writer.Write(_listAssociatedContentZoneIds[i]);
            }

            if (_versionFull > 4)
            {
              // No marker says whether headers follow; the reader relies on HasRequestHeaders
              // evaluating the same after the earlier fields, including Flags, are restored.
              if (HasRequestHeaders)
              {
                // Validates the header text before it is written as a two-byte-length string.
                ValidateHttpRequestHeaders();
                BinaryFileUtility.WriteVarString2(writer, _httpRequestHeaders);
              }

              if (_versionFull > 5)
              {
                BinaryFileUtility.WriteNullable(writer, _waterfallIndexInitiator);

                if (_versionFull > 6)
                {
                  BinaryFileUtility.WriteVarString1(writer, _browserErrorString);

                  if (_versionFull > 8)
                  {
                    BinaryFileUtility.WriteShortCollection1(writer, _setInternetServicesUsed);
                    // Internet Service updated (broken out by services used vs services questioned)
                    if (_versionFull > 9)
                    {
                      BinaryFileUtility.WriteIntCollection1(writer, SetStackMapServicesUsed);
                    }
                  }
                  else if (_versionFull > 7)
                  {
                    writer.Write(GetFirstInternetServiceId());
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Reads this object in a raw binary format. Does not include EndOfRecord
    /// </summary>
    /// <param name="reader">BinaryReader used to read object</param>
    public override void ReadNoEndOfRecord(BinaryReader reader)
    {
      // Reverses WriteNoEndOfRecord field by field; any change to the order or widths there must
      // be mirrored here.
      base.ReadNoEndOfRecord(reader);
      _versionFull = reader.ReadByte();

      // Version 0
      _errorCode = reader.ReadUInt16();
      // ReturnCode and Flags are set through their properties rather than their fields, so any
      // logic in those setters runs during reading.
      ReturnCode = reader.ReadUInt16();
      _headerBytes = reader.ReadInt16();
      _contentBytes = reader.ReadInt32();
      _contentBytesDecompressed = reader.ReadInt32();
      _blockedTimeMSec = reader.ReadInt32();
      _dnsTimeMSec = reader.ReadInt32();
      _connectTimeMSec = reader.ReadInt32();
      _sendTimeMSec = reader.ReadInt32();
      _waitTimeMSec = reader.ReadInt32();
      _receiveTimeMSec = reader.ReadInt32();
      _connectionIndex = reader.ReadInt16();
      _sslTimeMSec = reader.ReadInt32();
      Flags = (AvailableSyntheticNodeTagWaterfallMetricFlags)reader.ReadInt32();
      _httpMethod = (WinHttpMethod)reader.ReadByte();
      BinaryFileUtility.ReadVarString1(reader, ref _contentType);
      byte[] ipAddressBuffer = null;
      // A null buffer yields a null address; IPAddress accepts 4-byte IPv4 or 16-byte IPv6
      // buffers.
      BinaryFileUtility.ReadVarBinary1(reader, ref ipAddressBuffer, true);
      _ipAddress = (ipAddressBuffer != null) ? new IPAddress(ipAddressBuffer) : null;

      // VERSION 3: Removed
      _parentUrl = null;
      if (_versionFull < 3)
      {
        BinaryFileUtility.ReadObject(reader, ref _parentUrl, false);
      }

      if (reader.ReadBoolean())
      {
        // The new redirect is linked back to this metric before it is read, so GetInitialMetric
        // and CountRedirectUrls can walk the chain during nested reads.
        _metricRedirect = new SyntheticNodeWaterfallMetric();
        _metricRedirect._metricParent = this;
        _metricRedirect._metricRedirectPrevious = this;

        // Reading stops with an exception once the chain from the initial metric holds more than
        // 64 redirects, which bounds recursion on deep or looping input.
        if (GetInitialMetric().CountRedirectUrls > 64)
        {
          throw new StackOverflowException("Too many redirections");
        }

        _metricRedirect.Read(reader);
      }
      else
      {
        _metricRedirect = null;
      }

      _redirectLevel = reader.ReadByte();

      BinaryFileUtility.ReadObject(reader, ref _cookieDictionary, false);
      BinaryFileUtility.ReadObject(reader, ref _cookieDictionaryRequest, false);

      BinaryFileUtility.ReadObject(reader, ref _customDataElements, false);

      // Every version-gated field is reset before the gates, so fields missing from an older
      // record keep defaults rather than values from an earlier read; a version 5 record, for
      // example, leaves _waterfallIndexInitiator and _browserErrorString null.
      _browserErrorString = null;

      SetStackMapServicesUsed = null;
      _waterfallIndex = 0;
      _setInternetServicesUsed = null;

      // Version 6
      _waterfallIndexInitiator = null;

      // Version 1
      _waterfallIndexParent = UInt16.MaxValue;
      _listAssociatedContentZoneIds = null;
      _httpRequestHeaders = null;
      if (_versionFull > 1)
      {
        _waterfallIndex = reader.ReadUInt16();
        if (_versionFull > 2)
        {
          _waterfallIndexParent = reader.ReadUInt16();
          if (_versionFull > 3)
          {
            byte count = reader.ReadByte();
            // A zero count leaves the list null rather than empty, so callers must handle null.
            if (0 < count)
            {
              _listAssociatedContentZoneIds = new List<int>(count);
              for (byte i = 0; i < count; i++)
              {
                _listAssociatedContentZoneIds.Add(reader.ReadInt32());
              }
            }

            if (_versionFull > 4)
            {
              if (HasRequestHeaders)
              {
                // Headers are read only when HasRequestHeaders, derived from the fields restored
                // earlier, says the writer wrote them.
                BinaryFileUtility.ReadVarString2(reader, ref _httpRequestHeaders);
              }

              if (_versionFull > 5)
              {
                BinaryFileUtility.ReadNullable(reader, out _waterfallIndexInitiator);
                if (_versionFull > 6)
                {
                  BinaryFileUtility.ReadVarString1(reader, ref _browserErrorString);
                  if (_versionFull > 8)
                  {
                    _setInternetServicesUsed = BinaryFileUtility.ReadShortHashSet1(reader);
                    // Internet Service updated (broken out by services used vs services questioned)
                    if (_versionFull > 9)
                    {
                      SetStackMapServicesUsed = BinaryFileUtility.ReadIntHashSet1(reader);
                    }
                  }
                  else if (_versionFull > 7)
                  {
                    // For version 8 the single stored id is added through AddInternetServiceUsed
                    // into the set that was reset to null above.
                    AddInternetServiceUsed(reader.ReadInt16());
                  }
                }
              }
            }
          }
        }
      }
    }
  }
}
