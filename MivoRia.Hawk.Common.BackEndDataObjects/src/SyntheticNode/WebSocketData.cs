/*
 * Holds the measurements of one synthetic WebSocket check: the URL and resolved address, per-phase
 * timings for DNS, connect, SSL and handshake, the list of transferred data items, an error code
 * and an optional link to a follow-on redirection record. Linked records form a doubly linked
 * chain. Most derived properties compute a value for this record, and their Full variants add the
 * same value from each later hop by recursion. The record is persisted as versioned binary and
 * JSON arrays whose length and field order depend on Version, and it can also be rendered as a CSV
 * row, an HTML monitor row or a text line. Randomize builds consistent sample data by stopping the
 * phase sequence at the first simulated failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Each instance is one hop. Redirection points to the next hop and PreviousRedirection points
    /// back to the hop that led here, so FirstRedirection, FinalRedirection, CountRedirections and
    /// every Full property walk the chain through these two links.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WebSocketData : BaseVersionedData, ICloneable, IDiagnosticData, IEquatable<WebSocketData>, IJsonReaderWriter, IRandomize, ITextWriter
    {
        /// <summary>
        /// This is exposed to the data contract, while the binary and JSON formats store the raw
        /// address bytes and rebuild a new IPAddress from them when reading.
        /// </summary>
        [DataMember]
        public IPAddress Address
        {
            get
            {
                return this._address;
            }
            set
            {
                this._address = value;
            }
        }

        /// <summary>
        /// This returns null when no address is set, otherwise the address bytes (4 for IPv4, 16
        /// for IPv6).
        /// </summary>
        [DataMember]
        public Byte[] AddressBytes
        {
            get
            {
                return Address?.GetAddressBytes();
            }
            set
            {
            }
        }

        /// <summary>
        /// This sums header plus payload bytes of receive items only. It returns null rather than 0
        /// when no item is a receive, so "no receive items" stays distinct from "received zero
        /// bytes".
        /// </summary>
        public Int32? BytesReceived
        {
            get
            {
                return GetTransferBytes(WebSocketDataItem.TransferType.Receive, true);
            }
        }

        /// <summary>
        /// This counterpart to BytesReceived sums the TotalBytes of send items and returns null
        /// when no send item exists.
        /// </summary>
        public Int32? BytesSent
        {
            get
            {
                return GetTransferBytes(WebSocketDataItem.TransferType.Send, true);
            }
        }

        /// <summary>
        /// A null transfer type makes GetTransferBytes match every item regardless of direction, so
        /// this is null only when the list is empty.
        /// </summary>
        public Int32? BytesTotal
        {
            get
            {
                return GetTransferBytes(null, true);
            }
        }

        [DataMember]
        public UInt16 CloseStatusCode
        {
            get
            {
                return this._closeStatusCode;
            }
            set
            {
                this._closeStatusCode = value;
            }
        }

        [DataMember]
        public Int32? ConnectTimeMSec
        {
            get
            {
                return this._connectTimeMSec;
            }
            set
            {
                this._connectTimeMSec = value;
            }
        }

        /// <summary>
        /// A missing connect time stays null instead of becoming 0, so callers can tell "not
        /// measured" apart from a zero duration.
        /// </summary>
        public Int32? ConnectTimeMSecNormalized
        {
            get
            {
                if (!_connectTimeMSec.HasValue)
                {
                    return null;
                }
                return BaseWaterfallMetric.GetNormalizedMSec(_connectTimeMSec.Value);
            }
        }
        
        /// <summary>
        /// This adds this hop's normalized connect time to the next hop's Full value, which
        /// recurses to the end of the chain. Example: this hop 10 and redirection 5 gives 15; this
        /// hop null and redirection 5 gives 5, because GetValueOrDefault turns the missing value
        /// into 0; both null gives null.
        /// </summary>
        public Int32? ConnectTimeMSecNormalizedFull
        {
            get
            {
                Int32? result = ConnectTimeMSecNormalized;

                if (_redirection != null)
                {
                    Int32? redirection = _redirection.ConnectTimeMSecNormalizedFull;
                    if (redirection.HasValue)
                    {
                        result = result.GetValueOrDefault() + redirection.Value;
                    }
                }

                return result;
            }
        }
        
        /// <summary>
        /// This hop contributes a value only when both connect and handshake times exist, and
        /// otherwise it contributes null. Example: connect 20 with handshake null and a redirection
        /// whose combined value is 30 gives 30. Connect 20, handshake 7 and no redirection gives
        /// 27.
        /// </summary>
        public Int32? ConnectHandshakeTimeMSecNormalizedFull
        {
            get
            {
                Int32? result;
                Int32? connectTimeMSec = ConnectTimeMSecNormalized;
                Int32? handshakeTimeMSec = HandshakeTimeMSecNormalized;
                if (!connectTimeMSec.HasValue || !handshakeTimeMSec.HasValue)
                {
                    result = null;
                }
                else
                {
                    result = connectTimeMSec.GetValueOrDefault() + handshakeTimeMSec.GetValueOrDefault();
                }

                if (_redirection != null)
                {
                    Int32? redirection = _redirection.ConnectHandshakeTimeMSecNormalizedFull;
                    if (redirection.HasValue)
                    {
                        result = result.GetValueOrDefault() + redirection.Value;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// The Content properties pass includeHeader false, so they sum each item's TransferBytes
        /// instead of TotalBytes.
        /// </summary>
        public Int32? ContentBytesReceived
        {
            get
            {
                return GetTransferBytes(WebSocketDataItem.TransferType.Receive, false);
            }
        }

        public Int32? ContentBytesSent
        {
            get
            {
                return GetTransferBytes(WebSocketDataItem.TransferType.Send, false);
            }
        }

        public Int32? ContentBytesTotal
        {
            get
            {
                return GetTransferBytes(null, false);
            }
        }

        /// <summary>
        /// The count is a Byte built up item by item in GetTransferItems. The Add method keeps the
        /// list at most MaxItems (255) long.
        /// </summary>
        public Byte CountItemsReceived
        {
            get
            {
                return GetTransferItems(WebSocketDataItem.TransferType.Receive);
            }
        }

        public Byte CountItemsSent
        {
            get
            {
                return GetTransferItems(WebSocketDataItem.TransferType.Send);
            }
        }
        
        /// <summary>
        /// This is the raw Int32 list count, unlike the direction-filtered Byte counts above.
        /// </summary>
        public Int32 CountItemsTotal
        {
            get
            {
                return this._listDataItems.Count;
            }
        }

        /// <summary>
        /// This counts the hops after this one by recursion. For a chain A→B→C, C gives 0, B gives
        /// 1 and A gives 2. Read and Read(JsonObject) use this on the first hop to cap nesting
        /// depth.
        /// </summary>
        public Byte CountRedirections
        {
            get
            {
                Byte result = 0;

                if (_redirection != null)
                {
                    result 
                        = (Byte) 
                          (
                            1 
                            + _redirection.CountRedirections
                          );
                }

                return result;
            }
        }

        /// <summary>
        /// This must stay equal to CurrentVersionValue. The version checks in both Write and both
        /// Read methods treat 4 as the highest layout.
        /// </summary>
        public override Byte CurrentVersion
        {
            get
            {
                return (Byte) 4;
            }
        }

        [DataMember]
        public Int32? DnsTimeMSec
        {
            get
            {
                return this._dnsTimeMSec;
            }
            set
            {
                this._dnsTimeMSec = value;
            }
        }

        /// <summary>
        /// This follows the same rule as the connect time: a null stays null, and only a present
        /// value goes through GetNormalizedMSec.
        /// </summary>
        public Int32? DnsTimeMSecNormalized
        {
            get
            {
                if (!_dnsTimeMSec.HasValue)
                {
                    return null;
                }
                return BaseWaterfallMetric.GetNormalizedMSec(_dnsTimeMSec.Value);
            }
        }
        
        /// <summary>
        /// This sums normalized DNS time along the chain. A hop with no DNS value counts as 0 once
        /// a later hop supplies one.
        /// </summary>
        public Int32? DnsTimeMSecNormalizedFull
        {
            get
            {
                Int32? result = DnsTimeMSecNormalized;

                if (_redirection != null)
                {
                    Int32? redirection = _redirection.DnsTimeMSecNormalizedFull;
                    if (redirection.HasValue)
                    {
                        result = result.GetValueOrDefault() + redirection.Value;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// This uses ErrorCodeAny, so an error recorded on any later redirection makes the first
        /// hop report an error too.
        /// </summary>
        public Boolean HasError
        {
            get
            {
                return (ErrorCodeAny != AvailableWebSocketErrorCode.None);
            }
        }

        [DataMember]
        public Int32? HandshakeTimeMSec
        {
            get
            {
                return this._handshakeTimeMSec;
            }
            set
            {
                this._handshakeTimeMSec = value;
            }
        }

        public Int32? HandshakeTimeMSecNormalized
        {
            get
            {
                if (!_handshakeTimeMSec.HasValue)
                {
                    return null;
                }
                return BaseWaterfallMetric.GetNormalizedMSec(_handshakeTimeMSec.Value);
            }
        }
        
        /// <summary>
        /// This recursive handshake sum follows the same null handling as
        /// DnsTimeMSecNormalizedFull.
        /// </summary>
        public Int32? HandshakeTimeMSecNormalizedFull
        {
            get
            {
                Int32? result = HandshakeTimeMSecNormalized;

                if (_redirection != null)
                {
                    Int32? redirection = _redirection.HandshakeTimeMSecNormalizedFull;
                    if (redirection.HasValue)
                    {
                        result = result.GetValueOrDefault() + redirection.Value;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// This returns this when there is no redirection, so it never returns null.
        /// GetLastRedirection returns null in that case.
        /// </summary>
        public WebSocketData FinalRedirection
        {
            get
            {
                WebSocketData result 
                    = (this._redirection == null) ? this : this._redirection.FinalRedirection;

                return result;
            }
        }

        /// <summary>
        /// This walks the back links that the Redirection setter creates. A hop that was never
        /// assigned as another hop's redirection is its own first hop.
        /// </summary>
        public WebSocketData FirstRedirection
        {
            get
            {
                WebSocketData result 
                    = (this._previousRedirection == null) ? this : this._previousRedirection.FirstRedirection;

                return result;
            }
        }

        public Boolean HasDataItems
        {
            get
            {
                return 0 < this._listDataItems.Count;
            }
        }

        public Boolean HasRedirection
        {
            get
            {
                return (this._redirection != null);
            }
        }

        /// <summary>
        /// The Host, IsWebSocketSecure and Name getters read _urlCompact without a null check.
        /// Every constructor creates that object.
        /// </summary>
        public String Host
        {
            get
            {
                return this._urlCompact.Host;
            }
        }
        
        [DataMember]
        public UInt16 HttpReturnCode
        {
            get
            {
                return this._httpReturnCode;
            }
            set
            {
                this._httpReturnCode = value;
            }
        }

        /// <summary>
        /// This combines the four raw, non-normalized setup phases through
        /// BaseSyntheticNodeRawData.GetSummedValue.
        /// </summary>
        public Int32? InitializationTimeMSec
        {
            get
            {
                return BaseSyntheticNodeRawData.GetSummedValue(_dnsTimeMSec, _connectTimeMSec, _sslTimeMSec, _handshakeTimeMSec);
            }
        }
        
        /// <summary>
        /// This normalizes the summed setup time and keeps a null sum as null.
        /// </summary>
        public Int32? InitializationTimeMSecNormalized
        {
            get
            {
                Int32? result = InitializationTimeMSec;
                if (!result.HasValue)
                {
                    return null;
                }
                return BaseWaterfallMetric.GetNormalizedMSec(result.Value);
            }
        }
        
        /// <summary>
        /// This adds this hop's InitializationTimeMSec to the recursive Full value of the next hop.
        /// A null on this hop counts as 0 when a later hop provides a value.
        /// </summary>
        public Int32? InitializationTimeMSecNormalizedFull
        {
            get
            {
                Int32? result = InitializationTimeMSec;

                if (_redirection != null)
                {
                    Int32? redirection = _redirection.InitializationTimeMSecNormalizedFull;
                    if (redirection.HasValue)
                    {
                        result = result.GetValueOrDefault() + redirection.Value;
                    }
                }

                return result;
            }
        }
        
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly")]
        public Boolean IsWebSocketSecure
        {
            get
            {
                return this._urlCompact.IsSchemeWss;
            }
        }

        /// <summary>
        /// The getter returns the live list. The setter ignores null so the field stays non-null,
        /// because the counting and transfer helpers index it without checks.
        /// </summary>
        [DataMember]
        public List<WebSocketDataItem> ListDataItems
        {
            get
            {
                return this._listDataItems;
            }
            set
            {
                if (null != value)
                {
                    this._listDataItems = value;
                }
            }
        }

        /// <summary>
        /// The getter returns the full URL text. The setter parses into the existing UrlCompact
        /// when there is one, or creates a new one from the value.
        /// </summary>
        [DataMember]
        public String Name
        {
            get
            {
                return this._urlCompact.FullUrl;
            }
            set
            {
                if (null != this._urlCompact)
                {
                    this._urlCompact.Parse(value);
                }
                else
                {
                    this._urlCompact = new UrlCompact(value);
                }
            }
        }

        public WebSocketData PreviousRedirection
        {
            get
            {
                return this._previousRedirection;
            }
        }

        /// <summary>
        /// This sums the time of receive items only and is null when there are none. See
        /// GetTransferTimeMSec.
        /// </summary>
        public Int32? ReceiveTimeMSec
        {
            get
            {
                return GetTransferTimeMSec(WebSocketDataItem.TransferType.Receive);
            }
        }

        public Int32? ReceiveTimeMSecNormalized
        {
            get
            {
                Int32? result = ReceiveTimeMSec;
                if (!result.HasValue)
                {
                    return null;
                }
                return BaseWaterfallMetric.GetNormalizedMSec(result.Value);
            }
        }

        public Int32? ReceiveTimeMSecNormalizedFull
        {
            get
            {
                Int32? result = ReceiveTimeMSecNormalized;

                if (_redirection != null)
                {
                    Int32? redirection = _redirection.ReceiveTimeMSecNormalizedFull;
                    if (redirection.HasValue)
                    {
                        result = result.GetValueOrDefault() + redirection.Value;
                    }
                }

                return result;
            }
        }
        
        /// <summary>
        /// Assigning a hop also sets that hop's PreviousRedirection to this, and the depth check in
        /// both Read methods relies on that back link. Assigning the instance to itself is ignored.
        /// Assigning null clears only this hop's forward link.
        /// </summary>
        [DataMember]
        public WebSocketData Redirection
        {
            get
            {
                return this._redirection;
            }
            set
            {
                if (null != value)
                {
                    if (value != this)
                    {
                        this._redirection 
                            = value;

                        this._redirection._previousRedirection 
                            = this;
                    }
                }
                else
                {
                    this._redirection 
                        = null;
                }
            }
        }

        /// <summary>
        /// This measures from this hop's start to the last hop's start, clamped at 0, and is null
        /// without a redirection. Example: this start 100 and last start 350 gives 250; a last
        /// start of 50 gives 0.
        /// </summary>
        public Int32? RedirectTimeMSecFull
        {
            get
            {
                Int32? result = null;

                WebSocketData lastRedirection = GetLastRedirection();
                if (lastRedirection != null)
                {
                    result = Math.Max(0, lastRedirection.StartTimeMSec - this.StartTimeMSec);
                }

                return result;
            }
        }

        /// <summary>
        /// The request and response header strings are not written by the binary, JSON or CSV
        /// writers and are not compared by Equals.
        /// </summary>
        public String RequestHeaders
        {
            get
            {
                return this._requestHeaders;
            }
            set
            {
                this._requestHeaders = value;
            }
        }

        public String ResponseHeaders
        {
            get
            {
                return this._responseHeaders;
            }
            set
            {
                this._responseHeaders = value;
            }
        }

        /// <summary>
        /// This sums the time of send items only and is null when there are none.
        /// </summary>
        public Int32? SendTimeMSec
        {
            get
            {
                return GetTransferTimeMSec(WebSocketDataItem.TransferType.Send);
            }
        }

        public Int32? SendTimeMSecNormalized
        {
            get
            {
                Int32? result = SendTimeMSec;
                if (!result.HasValue)
                {
                    return null;
                }
                return BaseWaterfallMetric.GetNormalizedMSec(result.Value);
            }
        }

        public Int32? SendTimeMSecNormalizedFull
        {
            get
            {
                Int32? result = SendTimeMSecNormalized;

                if (_redirection != null)
                {
                    Int32? redirection = _redirection.SendTimeMSecNormalizedFull;
                    if (redirection.HasValue)
                    {
                        result = result.GetValueOrDefault() + redirection.Value;
                    }
                }

                return result;
            }
        }
        
        /// <summary>
        /// This combines connect, SSL and total transfer time and leaves out DNS and handshake.
        /// </summary>
        public Int32? ServerResponseTimeMSec
        {
            get
            {
                return BaseSyntheticNodeRawData.GetSummedValue(_connectTimeMSec, _sslTimeMSec, TransferTimeMSec);
            }
        }
        
        public Int32? ServerResponseTimeMSecNormalized
        {
            get
            {
                Int32? result = ServerResponseTimeMSec;
                if (!result.HasValue)
                {
                    return null;
                }
                return BaseWaterfallMetric.GetNormalizedMSec(result.Value);
            }
        }
        
        public Int32? ServerResponseTimeMSecNormalizedFull
        {
            get
            {
                Int32? result = ServerResponseTimeMSecNormalized;

                if (_redirection != null)
                {
                    Int32? redirection = _redirection.ServerResponseTimeMSecNormalizedFull;
                    if (redirection.HasValue)
                    {
                        result = result.GetValueOrDefault() + redirection.Value;
                    }
                }
                
                return result;
            }
        }

        [DataMember]
        public Int32 SpanMSec
        {
            get
            {
                return this._spanMSec;
            }
            set
            {
                this._spanMSec = value;
            }
        }
        
        /// <summary>
        /// This sums the five normalized phases with missing ones counted as 0, so it always yields
        /// a number. Example: normalized values 10, 20, none, 5 and 100 give 135. Randomize stores
        /// this sum into SpanMSec.
        /// </summary>
        public Int32 SpanMSecFromTimings
        {
            get
            {
                return DnsTimeMSecNormalized.GetValueOrDefault() 
                       + ConnectTimeMSecNormalized.GetValueOrDefault()
                       + SslTimeMSecNormalized.GetValueOrDefault()
                       + HandshakeTimeMSecNormalized.GetValueOrDefault()
                       + TransferTimeMSecNormalized.GetValueOrDefault();
            }
        }
        
        /// <summary>
        /// This is an Int32 sum, so unlike the nullable Full properties it adds every hop's value
        /// directly.
        /// </summary>
        public Int32 SpanMSecFromTimingsFull
        {
            get
            {
                Int32 result = SpanMSecFromTimings;

                if (_redirection != null)
                {
                    result += _redirection.SpanMSecFromTimingsFull;
                }

                return result;
            }
        }

        public Int32 SpanMSecNormalized
        {
            get
            {
                return BaseWaterfallMetric.GetNormalizedMSec(this._spanMSec);
            }
        }
        
        /// <summary>
        /// This recursively adds each later hop's normalized span to this hop's.
        /// </summary>
        public Int32 SpanMSecNormalizedFull
        {
            get
            {
                Int32 result = SpanMSecNormalized;

                if (_redirection != null)
                {
                    result += _redirection.SpanMSecNormalizedFull;
                }

                return result;
            }
        }

        /// <summary>
        /// In Randomize, the next hop's start is set to one millisecond after this hop's span.
        /// </summary>
        [DataMember]
        public Int32 StartTimeMSec
        {
            get
            {
                return this._startTimeMSec;
            }
            set
            {
                this._startTimeMSec = value;
            }
        }
        
        [DataMember]
        [SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly")]
        public Int32? SslTimeMSec
        {
            get
            {
                return this._sslTimeMSec;
            }
            set
            {
                this._sslTimeMSec = value;
            }
        }

        public Int32? SslTimeMSecNormalized
        {
            get
            {
                if (!_sslTimeMSec.HasValue)
                {
                    return null;
                }
                return BaseWaterfallMetric.GetNormalizedMSec(_sslTimeMSec.Value);
            }
        }
        
        public Int32? SslTimeMSecNormalizedFull
        {
            get
            {
                Int32? result = SslTimeMSecNormalized;

                if (_redirection != null)
                {
                    Int32? redirection = _redirection.SslTimeMSecNormalizedFull;
                    if (redirection.HasValue)
                    {
                        result = result.GetValueOrDefault() + redirection.Value;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// A null transfer type makes GetTransferTimeMSec include every item regardless of
        /// direction.
        /// </summary>
        public Int32? TransferTimeMSec
        {
            get
            {
                return GetTransferTimeMSec(null);
            }
        }

        public Int32? TransferTimeMSecNormalized
        {
            get
            {
                Int32? result = TransferTimeMSec;
                if (!result.HasValue)
                {
                    return null;
                }
                return BaseWaterfallMetric.GetNormalizedMSec(result.Value);
            }
        }
        
        /// <summary>
        /// This recursive transfer time sum follows the same null handling as the other nullable
        /// Full properties.
        /// </summary>
        public Int32? TransferTimeMSecNormalizedFull
        {
            get
            {
                Int32? result = TransferTimeMSecNormalized;

                if (_redirection != null)
                {
                    Int32? redirection = _redirection.TransferTimeMSecNormalizedFull;
                    if (redirection.HasValue)
                    {
                        result = result.GetValueOrDefault() + redirection.Value;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// This exposes the live UrlCompact instance that the Name, Host and IsWebSocketSecure
        /// getters read.
        /// </summary>
        public UrlCompact UrlCompactObject
        {
            get
            {
                return this._urlCompact;
            }
        }

        /// <summary>
        /// The setter stores any value not defined in AvailableWebSocketErrorCode as Unknown. The
        /// constructor, both Read methods and Randomize assign the field directly and do not go
        /// through this mapping.
        /// </summary>
        [DataMember]
        public AvailableWebSocketErrorCode ErrorCode
        {
            get
            {
                return _errorCode;
            }
            set
            {
                if (Enum.IsDefined(typeof(AvailableWebSocketErrorCode), value))
                {
                    _errorCode = value;
                }
                else
                {
                    _errorCode = AvailableWebSocketErrorCode.Unknown;
                }
            }
        }

        /// <summary>
        /// This returns the first code other than None found walking forward from this hop.
        /// Example: this hop None, next hop None and third hop Timeout gives Timeout. An error on
        /// this hop hides any error further along.
        /// </summary>
        public AvailableWebSocketErrorCode ErrorCodeAny
        {
            get
            {
                AvailableWebSocketErrorCode result = _errorCode;

                if ((_errorCode == AvailableWebSocketErrorCode.None) && null != _redirection)
                {
                    result = _redirection.ErrorCodeAny;
                }

                return result;
            }
        }

        /// <summary>
        /// Each Has*Failure property casts ErrorCodeAny to Int32 and classifies it with the
        /// matching static Is* helper, so all of them see errors from later hops as well.
        /// </summary>
        public Boolean HasConnectionFailure
        {
            get
            {
                return IsErrorConnection((Int32) ErrorCodeAny);
            }
        }
        
        public Boolean HasDnsFailure
        {
            get
            {
                return IsErrorDns((Int32) ErrorCodeAny);
            }
        }

        public Boolean HasPageContentFailure
        {
            get
            {
                return IsErrorPageContent((Int32) ErrorCodeAny);
            }
        }
        
        public Boolean HasSslFailure
        {
            get
            {
                return IsErrorSsl((Int32) ErrorCodeAny);
            }
        }

        public Boolean HasSystemLimitFailure
        {
            get
            {
                return IsErrorSystemLimit((Int32) ErrorCodeAny);
            }
        }

        public Boolean HasTimeoutFailure
        {
            get
            {
                return IsErrorTimeout((Int32) ErrorCodeAny);
            }
        }

        public Boolean HasTransactionFailure
        {
            get
            {
                return IsErrorTransaction((Int32) ErrorCodeAny);
            }
        }

        /// <summary>
        /// This gives the JSON array length for the current Version: 9 for versions up to 1, 12 for
        /// 2, 13 for 3 and 14 for 4 or above. These match the entries Write(out JsonObject) adds,
        /// and the count is used as the list's initial capacity.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly")]
        public virtual Int32 JsonSize 
        {
            get
            {
                Int32 result;

                Byte version = this.Version;
                if (version <= 3)
                {
                    if (version <= 2)
                    {
                        if (version <= 1)
                        {
                            result = JsonSizeV1;
                        }
                        else
                        {
                            result = JsonSizeV2;
                        }
                    }
                    else
                    {
                        result = JsonSizeV3;
                    }
                }
                else
                {
                    result = JsonSizeV4;
                }

                return result;
            }
        }

        /// <summary>
        /// This is the default for RandomizeVersion and the current-version argument passed to
        /// GetVersionParameters.
        /// </summary>
        public const Byte CurrentVersionValue = 4;

        private const String ThisClass = "WebSocketData";

        /// <summary>
        /// These keys name entries in the parameter dictionary passed to Randomize and
        /// GetVersionParameters, so callers can override the default parameters defined below.
        /// </summary>
        public const String RandomizeVersionKey = "WebSocketData.Version";

        public const String RandomizeAddressKey = "WebSocketData.Address";

        public const String RandomizeCloseStatusCodeKey = "WebSocketData.CloseStatusCode";

        public const String RandomizeConnectTimeMSecKey = "WebSocketData.ConnectTimeMSec";
        
        public const String RandomizeCountItemsKey = "WebSocketData.CountItems";
        
        public const String RandomizeDnsTimeMSecKey = "WebSocketData.DnsTimeMSec";

        public const String RandomizeErrorCodeKey = "WebSocketData.ErrorCode";

        public const String RandomizeHandshakeTimeMSecKey = "WebSocketData.HandshakeTimeMSec";

        public const String RandomizeHasCloseStatusCodeKey = "WebSocketData.HasCloseStatusCode";
        
        public const String RandomizeHasRedirectionKey = "WebSocketData.HasRedirection";

        public const String RandomizeSpanMSecKey = "WebSocketData.SpanMSec";

        public const String RandomizeSslTimeMSecKey = "WebSocketData.SslTimeMSec";

        public const String RandomizeStartTimeMSecKey = "WebSocketData.StartTimeMSec";

        public const String RandomizeUrlKey = "WebSocketData.Url";

        /// <summary>
        /// By default, randomized records use the current layout version.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion 
            = new RandomizeParameter(RandomizeVersionKey, (Int64) CurrentVersionValue);
        
        private static readonly RandomizeParameter RandomizeAddress 
            = new RandomizeParameter(RandomizeAddressKey, "192.168.1.1", "203.0.113.56", "127.0.0.1");
        
        private static readonly RandomizeParameter RandomizeCloseStatusCode 
            = new RandomizeParameter(RandomizeCloseStatusCodeKey, 1000, 1011);

        private static readonly RandomizeParameter RandomizeConnectTimeMSec 
            = new RandomizeParameter(RandomizeConnectTimeMSecKey, 1, 500);

        private static readonly RandomizeParameter RandomizeCountItems 
            = new RandomizeParameter(RandomizeCountItemsKey, 1, 10);

        private static readonly RandomizeParameter RandomizeDnsTimeMSec
            = new RandomizeParameter(RandomizeDnsTimeMSecKey, 1, 1000);

        /// <summary>
        /// Randomize casts the chosen value straight to AvailableWebSocketErrorCode, without the
        /// ErrorCode setter's mapping.
        /// </summary>
        private static readonly RandomizeParameter RandomizeErrorCode
            = new RandomizeParameter(RandomizeErrorCodeKey, 0, 0, 0, 0, 0, 0, 0, 0, 0, 2, 1, 58, 3, 4, 5, 6);

        private static readonly RandomizeParameter RandomizeHandshakeTimeMSec
            = new RandomizeParameter(RandomizeHandshakeTimeMSecKey, 1, 1000);

        /// <summary>
        /// Randomize draws this and RandomizeHasRedirection through RandomizeUtility.RandomBoolean.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasCloseStatusCode 
            = new RandomizeParameter(RandomizeHasCloseStatusCodeKey, 0, 0, 0, 0, 1);
        
        private static readonly RandomizeParameter RandomizeHasRedirection 
            = new RandomizeParameter(RandomizeHasRedirectionKey, 0, 0, 0, 0, 1);

        private static readonly RandomizeParameter RandomizeSpanMSec 
            = new RandomizeParameter(RandomizeSpanMSecKey, (Int64) 500, (Int64) 5000);

        private static readonly RandomizeParameter RandomizeSslTimeMSec
            = new RandomizeParameter(RandomizeSslTimeMSecKey, 1, 1000);

        private static readonly RandomizeParameter RandomizeUrl
            = new RandomizeParameter(RandomizeUrlKey, "ws://ws.mivoria.com", "ws://ws.xyz.com", "ws://ws.abc.com", "ws://ws.mivoria.com", "wss://www.secure.com", "wss://ws.amazonaws.com");

        /// <summary>
        /// These are cumulative entry counts of the JSON array per version: the 9 base entries,
        /// plus start time, HTTP code and redirection (12), plus close status (13), plus handshake
        /// (14).
        /// </summary>
        private const Int32 JsonSizeV1 = 9;

        private const Int32 JsonSizeV2 = 12;

        private const Int32 JsonSizeV3 = 13;

        private const Int32 JsonSizeV4 = 14;

        /// <summary>
        /// 255 is the largest Byte value, which keeps the Byte counts from GetTransferItems in
        /// range for lists built through Add. Add refuses items beyond it.
        /// </summary>
        private const Int32 MaxItems = 255;

        private AvailableWebSocketErrorCode _errorCode;

        private Int32 _startTimeMSec;

        private Int32? _connectTimeMSec;

        private Int32? _dnsTimeMSec;

        private Int32? _handshakeTimeMSec;

        private Int32 _spanMSec;

        private Int32? _sslTimeMSec;

        private IPAddress _address;

        /// <summary>
        /// The list is non-null after every constructor, and the ListDataItems setter ignores null.
        /// </summary>
        private List<WebSocketDataItem> _listDataItems;
        
        private UrlCompact _urlCompact;

        private UInt16 _closeStatusCode;

        private UInt16 _httpReturnCode;

        /// <summary>
        /// This forward link to the next hop is paired with _previousRedirection. Both are kept in
        /// step only when hops are linked through the Redirection property.
        /// </summary>
        private WebSocketData _redirection;

        private WebSocketData _previousRedirection;
        
        private String _requestHeaders;

        private String _responseHeaders;

        /// <summary>
        /// The URL holder and item list are created up front, because most members dereference them
        /// without null checks.
        /// </summary>
        public WebSocketData()
        {
            _urlCompact = new UrlCompact();
            _listDataItems = new List<WebSocketDataItem>();
        }

        [SuppressMessage("Microsoft.Design", "CA1054:UriParametersShouldNotBeStrings")]
        public WebSocketData(String url, AvailableWebSocketErrorCode errorCode)
        {
            this._errorCode 
                = errorCode;

            if (null != url)
            {
                this._urlCompact
                    = new UrlCompact(url);
            }
            else
            {
                this._urlCompact 
                    = new UrlCompact();
            }

            this._listDataItems 
                = new List<WebSocketDataItem>();
        }

        /// <summary>
        /// This makes a deep copy: a new UrlCompact, a new IPAddress built from the address bytes,
        /// a copy of each item, and a recursive copy of the redirection chain. Hops before copyFrom
        /// are not copied, so the copy's PreviousRedirection starts out null.
        /// </summary>
        public WebSocketData(WebSocketData copyFrom) : base(copyFrom)
        {
            this._urlCompact 
                = new UrlCompact(copyFrom._urlCompact);

            if (copyFrom._address != null)
            {
                _address = new IPAddress(copyFrom._address.GetAddressBytes());
            }

            this._startTimeMSec 
                = copyFrom._startTimeMSec;

            this._closeStatusCode
                = copyFrom._closeStatusCode;
            
            this._httpReturnCode 
                = copyFrom._httpReturnCode;

            this._errorCode 
                = copyFrom._errorCode;

            this._connectTimeMSec 
                = copyFrom._connectTimeMSec;

            this._dnsTimeMSec 
                = copyFrom._dnsTimeMSec;

            this._sslTimeMSec 
                = copyFrom._sslTimeMSec;

            this._handshakeTimeMSec
                = copyFrom._handshakeTimeMSec;

            this._spanMSec 
                = copyFrom._spanMSec;

            // The new list is presized to the source count, and each item is copied through the
            // WebSocketDataItem copy constructor.
            Int32 count = copyFrom.CountItemsTotal;
            if (0 < count)
            {
                Int32 index;

                this._listDataItems = new List<WebSocketDataItem>(count);

                for (index = 0; index < count; index++)
                {
                    this._listDataItems.Add(new WebSocketDataItem(copyFrom._listDataItems[index]));
                }
            }
            else
            {
                this._listDataItems = new List<WebSocketDataItem>();
            }

            // Assigning through the Redirection property points the copied next hop's back link at
            // this copy, not at the source. Recursion depth equals the number of hops after
            // copyFrom.
            this.Redirection 
                = copyFrom._redirection == null ? (WebSocketData) null : new WebSocketData(copyFrom._redirection);
        }
        
        /// <summary>
        /// This delegates to RandomizeUtility with this class's current version and version key.
        /// </summary>
        public static IDictionary<String, RandomizeParameter> GetVersionParameters(Byte version, IDictionary<String, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public static String GetCsvHeader()
        {
            return "start-time,name,http-ret-code,close-status-code,address,error,dns-time,connect-time,ssl-time,hndshk-time,xfr-time,xfr-items,span\r\n";
        }

        /// <summary>
        /// Unknown is counted as a connection error as well, so Randomize stops before SSL and
        /// handshake when it draws either code.
        /// </summary>
        public static Boolean IsErrorConnection(Int32 errorCode)
        {
            Boolean result = false;

            switch ((AvailableWebSocketErrorCode) errorCode)
            {
                case AvailableWebSocketErrorCode.ConnectFailure:
                case AvailableWebSocketErrorCode.Unknown:
                {
                    result = true;
                    break;
                }
            }

            return result;
        }
        
        /// <summary>
        /// This matches DnsFailure only. Randomize checks it to skip every phase after DNS.
        /// </summary>
        public static Boolean IsErrorDns(Int32 errorCode)
        {
            return (errorCode == (Int32) AvailableWebSocketErrorCode.DnsFailure);
        }
        
        /// <summary>
        /// This matches SslHandshakeFailure only. Randomize checks it to skip handshake, items and
        /// redirection.
        /// </summary>
        public static Boolean IsErrorSsl(Int32 errorCode)
        {
            return (errorCode == (Int32) AvailableWebSocketErrorCode.SslHandshakeFailure);
        }
        
        /// <summary>
        /// This groups handshake, permission and content-mismatch codes under one page-content
        /// category.
        /// </summary>
        public static Boolean IsErrorPageContent(Int32 errorCode)
        {
            Boolean result = false;

            switch ((AvailableWebSocketErrorCode) errorCode)
            {
                case AvailableWebSocketErrorCode.HandshakeFailure:
                case AvailableWebSocketErrorCode.NoPermission:
                case AvailableWebSocketErrorCode.PageContentMismatch:
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// NoMoreDataItems, which Add sets when the list is full, counts as a system-limit failure.
        /// </summary>
        public static Boolean IsErrorSystemLimit(Int32 errorCode)
        {
            Boolean result = false;

            switch ((AvailableWebSocketErrorCode) errorCode)
            {
                case AvailableWebSocketErrorCode.CloseTimeout:
                case AvailableWebSocketErrorCode.IoFailure:
                case AvailableWebSocketErrorCode.NoMoreDataItems:
                case AvailableWebSocketErrorCode.UnknownState:
                {
                    result = true;
                    break;
                }
            }

            return result;
        }
        
        /// <summary>
        /// Transaction, transfer and send failures share this category.
        /// </summary>
        public static Boolean IsErrorTransaction(Int32 errorCode)
        {
            Boolean result = false;

            switch ((AvailableWebSocketErrorCode) errorCode)
            {
                case AvailableWebSocketErrorCode.TransactionFailure:
                case AvailableWebSocketErrorCode.TransferFailure:
                case AvailableWebSocketErrorCode.SendFailure:
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// ReceiveTimeout and Timeout are counted as timeouts. CloseTimeout falls under
        /// IsErrorSystemLimit instead.
        /// </summary>
        public static Boolean IsErrorTimeout(Int32 errorCode)
        {
            Boolean result = false;

            switch ((AvailableWebSocketErrorCode) errorCode)
            {
                case AvailableWebSocketErrorCode.ReceiveTimeout:
                case AvailableWebSocketErrorCode.Timeout:
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// This produces one line per hop. The start time is shown in seconds with three decimals,
        /// so 1500 ms prints as "1.500&gt;". Optional fields appear only when set or nonzero, and
        /// each redirection follows on its own line by recursion.
        /// </summary>
        public override String ToString()
        {
            StringBuilder result = new StringBuilder();

            result.AppendFormat(CultureInfo.InvariantCulture, "{0:f3}> name=\"{1}\"", ((Double) this._startTimeMSec / 1000.0), this.Name);

            if (_address != null)
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", addr={0}", _address);
            }

            if (_errorCode != AvailableWebSocketErrorCode.None)
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", error={0}", _errorCode);
            }

            if (_httpReturnCode != 0)
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", http-ret-code={0}", _httpReturnCode);
            }

            if (_closeStatusCode != 0)
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", close-status-code={0}", _closeStatusCode);
            }

            if (_dnsTimeMSec.HasValue)
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", dns={0}", BaseWaterfallMetric.GetTimingString(_dnsTimeMSec.Value, true));
            }

            if (_connectTimeMSec.HasValue)
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", conn={0}", BaseWaterfallMetric.GetTimingString(_connectTimeMSec.Value, true));
            }

            if (_sslTimeMSec.HasValue)
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", ssl={0}", BaseWaterfallMetric.GetTimingString(_sslTimeMSec.Value, true));
            }

            if (_handshakeTimeMSec.HasValue)
            {
                result.AppendFormat(CultureInfo.InvariantCulture, ", hndshk={0}", BaseWaterfallMetric.GetTimingString(_handshakeTimeMSec.Value, true));
            }

            // The transfer field uses the raw TransferTimeMSec of all items and shows the item
            // count next to it.
            if (HasDataItems)
            {
                Int32 count = _listDataItems.Count;
                Int32 span = TransferTimeMSec.GetValueOrDefault();
                result.AppendFormat(CultureInfo.InvariantCulture, ", xfr={0} (n={1})", BaseWaterfallMetric.GetTimingString(span, true), count);
            }
            
            result.AppendFormat(CultureInfo.InvariantCulture, ", span={0}", BaseWaterfallMetric.GetTimingString(_spanMSec, true));

            if (_redirection != null)
            {
                result.AppendFormat(CultureInfo.InvariantCulture, "\r\n{0}", _redirection.ToString());
            }

            return result.ToString();
        }

        /// <summary>
        /// Clone goes through the copy constructor, so it returns a deep copy of this hop and every
        /// later hop.
        /// </summary>
        public Object Clone()
        {
            return new WebSocketData(this);
        }

        /// <summary>
        /// The field order must match Read exactly. The base fields come first so that Read
        /// restores Version before the version checks. Version 1 stops after the span; version 2
        /// adds start time, HTTP code and redirection; version 3 adds close status; version 4 adds
        /// handshake time.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            _urlCompact.Write(writer);

            // A null address is written as a null var-binary value, and Read turns it back into a
            // null address.
            writer.WriteVarBinary1(_address != null ? _address.GetAddressBytes() : null);

            // The error code is written as a single byte.
            writer.Write((Byte) _errorCode);

            writer.WriteNullable(_dnsTimeMSec);

            writer.WriteNullable(_connectTimeMSec);

            writer.WriteNullable(_sslTimeMSec);

            writer.WriteCollection1(_listDataItems);

            writer.Write(_spanMSec);

            Byte version = this.Version;

            if (1 < version)
            {
                writer.Write(_startTimeMSec);

                writer.Write(_httpReturnCode);

                // The nested hop is written here. Read pairs this position with a Boolean presence
                // flag followed by the nested record.
                writer.WriteObject(_redirection);

                if (2 < version)
                {
                    writer.Write(_closeStatusCode);

                    if (3 < version)
                    {
                        writer.WriteNullable(_handshakeTimeMSec);
                    }
                }
            }

            // This writes the end-of-record marker that Read consumes with ReadEndOfRecord.
            writer.WriteEndOfRecord();
        }

        /// <summary>
        /// This mirrors Write field for field. The Version restored by base.Read decides how many
        /// trailing fields are present.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            _urlCompact.Read(reader);

            Byte[] address = null;
            reader.ReadVarBinary1(ref address);
            if (address != null)
            {
                _address = new IPAddress(address);
            }
            else
            {
                _address = null;
            }

            // The byte is cast straight to the enum, without the ErrorCode setter's Unknown
            // mapping.
            _errorCode 
                = (AvailableWebSocketErrorCode) reader.ReadByte();

            reader.ReadNullable(out _dnsTimeMSec);

            reader.ReadNullable(out _connectTimeMSec);

            reader.ReadNullable(out _sslTimeMSec);

            reader.ReadList1(ref _listDataItems);

            _spanMSec 
                = reader.ReadInt32();

            Byte version = this.Version;

            // The version-gated fields are reset before the gates, so a record of an older version
            // read into a reused instance keeps no values from an earlier Read. A version 2
            // record, for example, leaves close status 0 and handshake time null.
            _closeStatusCode = 0;

            _handshakeTimeMSec = null;
            
            _httpReturnCode = 0;

            _redirection = null;

            _startTimeMSec = 0;
            if (1 < version)
            {
                _startTimeMSec = reader.ReadInt32();

                _httpReturnCode = reader.ReadUInt16();

                // This flag tells whether a nested record follows for the next hop.
                Boolean hasRedirect = reader.ReadBoolean();
                if (hasRedirect)
                {
                    // FirstRedirection walks back to the head of the chain, and CountRedirections
                    // counts the hops from the head up to this one, because this hop's forward
                    // link was just reset. A hop with 64 hops before it that carries a further
                    // redirection therefore throws, which caps the chain at 65 records.
                    if (this.FirstRedirection.CountRedirections >= 64)
                    {
                        throw new StackOverflowException("Too many redirections");
                    }

                    // The new hop is assigned through the property before its nested Read, so its
                    // back link exists when the nested depth check calls FirstRedirection.
                    Redirection = new WebSocketData();
                    _redirection.Read(reader);
                }

                if (2 < version)
                {
                    _closeStatusCode = reader.ReadUInt16();

                    if (3 < version)
                    {
                        reader.ReadNullable(out _handshakeTimeMSec);
                    }
                }
            }

            reader.ReadEndOfRecord();
        }

        /// <summary>
        /// This builds a positional JSON array rather than an object with names, so entry order is
        /// the format. A version 4 record produces 14 entries: version, url, address, error, dns,
        /// connect, ssl, items, span, start, http code, redirection, close status and handshake.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            var items = new List<JsonObject>(JsonSize);

            // Version comes first so the reader knows which trailing entries to expect.
            items.Add(new JsonObject(Version));

            items.Add(JsonObject.ConvertObjectToJsonObject(_urlCompact));

            if (_address != null)
            {
                // The address is stored as a hex string of its bytes. Read converts it back, and
                // treats a null or empty string as no address.
                items.Add(new JsonObject(StringUtility.ConvertByteArrayToHexString(_address.GetAddressBytes())));
            }
            else
            {
                items.Add(JsonObject.Null);
            }

            items.Add(new JsonObject((UInt32) _errorCode));

            // Missing timings become JSON null. Read maps any entry that is not an integer back to
            // null.
            items.Add(_dnsTimeMSec.HasValue ? new JsonObject(_dnsTimeMSec.Value) : JsonObject.Null);

            items.Add(_connectTimeMSec.HasValue ? new JsonObject(_connectTimeMSec.Value) : JsonObject.Null);

            items.Add(_sslTimeMSec.HasValue ? new JsonObject(_sslTimeMSec.Value) : JsonObject.Null);

            items.Add(JsonObject.ConvertListToJsonObject(_listDataItems));

            items.Add(new JsonObject(_spanMSec));

            Byte version = this.Version;

            if (1 < version)
            {
                items.Add(new JsonObject(_startTimeMSec));

                items.Add(new JsonObject(_httpReturnCode));

                // A nested hop is written as a full nested array, and a missing hop as JSON null.
                items.Add((_redirection != null) ? JsonObject.ConvertObjectToJsonObject(_redirection) : JsonObject.Null);

                if (2 < version)
                {
                    items.Add(new JsonObject(_closeStatusCode));

                    if (3 < version)
                    {
                        items.Add(_handshakeTimeMSec.HasValue ? new JsonObject(_handshakeTimeMSec.Value) : JsonObject.Null);
                    }
                }
            }

            writer = new JsonObject(items);
        }
        
        /// <summary>
        /// Entries are consumed positionally with a running index in the order Write(out
        /// JsonObject) emits them.
        /// </summary>
        public void Read(JsonObject reader)
        {
            // Validation uses the version 1 length, because only the version entry read next tells
            // how many more entries follow.
            reader.ValidateArray(JsonSizeV1);

            IList<JsonObject> items = reader.ArrayObject;
            Int32 index = 0;

            // Version is set first because the gates below depend on it.
            Version = (Byte) items[index++].IntegerObject;

            _urlCompact.Read(items[index++]);
            String tempString = items[index++].StringObject;
            if (tempString != null && 0 < tempString.Length)
            {
                _address = new IPAddress(StringUtility.ConvertHexStringToByteArray(tempString));
            }
            else
            {
                _address = null;
            }

            // The integer is cast through Byte before the enum cast, and it does not pass through
            // the ErrorCode setter.
            _errorCode = (AvailableWebSocketErrorCode) (Byte) items[index++].IntegerObject;

            JsonObject temp = items[index++];
            if (temp.IsInteger)
            {
                _dnsTimeMSec = (Int32) temp.IntegerObject;
            }
            else
            {
                _dnsTimeMSec = null;
            }

            temp = items[index++];
            if (temp.IsInteger)
            {
                _connectTimeMSec = (Int32) temp.IntegerObject;
            }
            else
            {
                _connectTimeMSec = null;
            }

            temp = items[index++];
            if (temp.IsInteger)
            {
                _sslTimeMSec = (Int32) temp.IntegerObject;
            }
            else
            {
                _sslTimeMSec = null;
            }

            JsonObject.ConvertJsonObjectToList(items[index++], ref _listDataItems);

            _spanMSec = (Int32) items[index++].IntegerObject;

            Byte version = this.Version;

            // The version-gated fields are reset here for the same reason as in the binary Read.
            _closeStatusCode = 0;

            _handshakeTimeMSec = null;
            
            _httpReturnCode = 0;

            _redirection = null;

            _startTimeMSec = 0;
            if (1 < version)
            {
                _startTimeMSec = (Int32) items[index++].IntegerObject;

                _httpReturnCode = (UInt16) items[index++].IntegerObject;

                temp = items[index++];
                if (!temp.IsNull)
                {
                    // This is the same depth guard as in the binary Read. It works because the
                    // Redirection assignment below links the new hop back to this one before its
                    // nested Read runs.
                    if (this.FirstRedirection.CountRedirections >= 64)
                    {
                        throw new StackOverflowException("Too many redirections");
                    }

                    Redirection = new WebSocketData();
                    _redirection.Read(temp);
                }

                if (2 < version)
                {
                    _closeStatusCode = (UInt16) items[index++].IntegerObject;

                    if (3 < version)
                    {
                        // A value that is not an integer leaves the handshake time at the null set
                        // by the reset above.
                        temp = items[index++];
                        if (temp.IsInteger)
                        {
                            _handshakeTimeMSec = (Int32) temp.IntegerObject;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This writes one CSV row in GetCsvHeader's column order. A missing name or address
        /// becomes "NA", and missing or zero numeric values become empty fields. Phase timings are
        /// normalized, and the span is formatted through GetTimingString. Redirection hops are not
        /// included in this row.
        /// </summary>
        public void Write(TextFile writer)
        {
            writer.WriteNextField(_startTimeMSec.ToString(CultureInfo.InvariantCulture));

            writer.WriteNextField(Name ?? "NA");

            writer.WriteNextField(_httpReturnCode > 0 ? _httpReturnCode.ToString(CultureInfo.InvariantCulture) : String.Empty);

            writer.WriteNextField(_closeStatusCode > 0 ? _closeStatusCode.ToString(CultureInfo.InvariantCulture) : String.Empty);

            writer.WriteNextField(_address != null ? _address.ToString() : "NA");

            // The error code is written by enum name, including None when there is no error.
            writer.WriteNextField(_errorCode.ToString());

            Int32? localMSec = DnsTimeMSecNormalized;
            writer.WriteNextField(localMSec != null ? localMSec.Value.ToString(CultureInfo.InvariantCulture) : String.Empty);

            localMSec = ConnectTimeMSecNormalized;
            writer.WriteNextField(localMSec != null ? localMSec.Value.ToString(CultureInfo.InvariantCulture) : String.Empty);

            localMSec = SslTimeMSecNormalized;
            writer.WriteNextField(localMSec != null ? localMSec.Value.ToString(CultureInfo.InvariantCulture) : String.Empty);

            localMSec = HandshakeTimeMSecNormalized;
            writer.WriteNextField(localMSec != null ? localMSec.Value.ToString(CultureInfo.InvariantCulture) : String.Empty);

            // The transfer time covers all items. The item count field is left empty when the list
            // is empty.
            Int32 count = _listDataItems.Count;
            localMSec = TransferTimeMSecNormalized;
            writer.WriteNextField(localMSec != null ? localMSec.Value.ToString(CultureInfo.InvariantCulture) : String.Empty);
            writer.WriteNextField(count > 0 ? count.ToString(CultureInfo.InvariantCulture) : String.Empty);

            writer.WriteNextField(BaseWaterfallMetric.GetTimingString(_spanMSec, true));
        }

        /// <summary>
        /// This emits an HTML table header with 12 columns, matching the cells GetMonitorContent
        /// writes.
        /// </summary>
        public override String GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            writer.Table()
                .Tr()
                .Th("Start<br/>Time (msec)")
                .Th("Name")
                .Th("HTTP<br/>Return-Code")
                .Th("Close<br/>Status-Code")
                .Th("Address")
                .Th("Error<br/>Code")
                .Th("DNS<br/>Time (msec)")
                .Th("Connect<br/>Time (msec)")
                .Th("SSL<br/>Time (msec)")
                .Th("Handshake<br/>Time (msec)")
                .Th("Transfer<br/>Items")
                .Th("Span (msec)")
                .TrEnd();

            return writer.ToString();
        }
        
        /// <summary>
        /// This emits one HTML row for this hop only. Missing values render as a non-breaking
        /// space, timing cells are right-aligned, and the transfer cell nests the monitor rendering
        /// of the item list.
        /// </summary>
        public override String GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            writer.Tr()
                .Td(_startTimeMSec)
                .Td(Name)
                .Td(_httpReturnCode > 0 ? _httpReturnCode.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
                .Td(_closeStatusCode > 0 ? _closeStatusCode.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
                .Td(_address != null ? _address.ToString() : "&nbsp;")
                .Td(HasError ? _errorCode.ToString() : "&nbsp;")
                .Td(_dnsTimeMSec.HasValue ? BaseWaterfallMetric.GetTimingString(_dnsTimeMSec.Value, false, false) : "&nbsp;", "right")
                .Td(_connectTimeMSec.HasValue ? BaseWaterfallMetric.GetTimingString(_connectTimeMSec.Value, false, false) : "&nbsp;", "right")
                .Td(_sslTimeMSec.HasValue ? BaseWaterfallMetric.GetTimingString(_sslTimeMSec.Value, false, false) : "&nbsp;", "right")
                .Td(_handshakeTimeMSec.HasValue ? BaseWaterfallMetric.GetTimingString(_handshakeTimeMSec.Value, false, false) : "&nbsp;", "right")
                .Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listDataItems))
                .Td(BaseWaterfallMetric.GetTimingString(_spanMSec, false, false), "right")
                .TrEnd();

            return writer.ToString();
        }

        /// <summary>
        /// Equality covers the base fields, every measured field of this hop and, through
        /// ObjectUtility.Equals, the whole forward redirection chain. Addresses are compared by
        /// string form, so two null addresses are equal. The items are compared in order only after
        /// the counts match.
        /// </summary>
        public Boolean Equals(WebSocketData other)
        {
            Boolean result;

            if (
                    base.Equals(other)
                    && _startTimeMSec.Equals(other._startTimeMSec)
                    && _urlCompact.Equals(other._urlCompact)
                    && _httpReturnCode.Equals(other._httpReturnCode)
                    && _closeStatusCode.Equals(other._closeStatusCode)
                    && String.Equals(_address != null ? _address.ToString() : String.Empty, other._address != null ? other._address.ToString() : String.Empty)
                    && _errorCode.Equals(other._errorCode)
                    && ObjectUtility.Equals(_dnsTimeMSec, other._dnsTimeMSec)
                    && ObjectUtility.Equals(_connectTimeMSec, other._connectTimeMSec)
                    && ObjectUtility.Equals(_sslTimeMSec, other._sslTimeMSec)
                    && ObjectUtility.Equals(_handshakeTimeMSec, other._handshakeTimeMSec)
                    && (this.CountItemsTotal.Equals(other.CountItemsTotal))
                    && _spanMSec.Equals(other._spanMSec)
                    && ObjectUtility.Equals(_redirection, other._redirection)
               )
            {
                // The counts are already known to be equal here, so indexing other's list by the
                // same index stays in range.
                result = true;
                Int32 count = this.CountItemsTotal;
                if (result && 0 < count)
                {
                    for (Int32 index = 0; index < count; index++)
                    {
                        if (!_listDataItems[index].Equals(other._listDataItems[index]))
                        {
                            result = false;
                            break;
                        }
                    }
                }
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// This builds a consistent random record. The phase sequence stops at the first simulated
        /// failure: a DNS failure leaves connect and the later phases unset, and a connection
        /// failure leaves SSL and the later phases unset. A hop either gets items and code 200, or
        /// code 302 and a random nested redirection. Finally the span is computed from the timings.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
        public void Randomize(IDictionary<String, RandomizeParameter> parameters)
        {
            // Clear resets the measured fields first, so branches that are skipped leave their
            // fields at the defaults.
            this.Clear();

            Version 
                = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            this._urlCompact.Parse(RandomizeUtility.RandomString(parameters, RandomizeUrl));

            // If parsing fails, TryParse sets _address to null.
            IPAddress.TryParse(RandomizeUtility.RandomString(parameters, RandomizeAddress), out _address);
            
            _errorCode 
               = (AvailableWebSocketErrorCode) RandomizeUtility.RandomByte(parameters, RandomizeErrorCode);

            _dnsTimeMSec
                = RandomizeUtility.RandomInt(parameters, RandomizeDnsTimeMSec);

            // Version is read back after assignment, and it decides which version-gated fields are
            // filled.
            Byte version = this.Version;

            if (!HasDnsFailure)
            {
                _connectTimeMSec 
                    = RandomizeUtility.RandomInt(parameters, RandomizeConnectTimeMSec);

                if (!HasConnectionFailure)
                {
                    // SSL time is drawn only for wss URLs, so a plain ws record keeps a null SSL
                    // time.
                    if (IsWebSocketSecure)
                    {
                        _sslTimeMSec
                            = RandomizeUtility.RandomInt(parameters, RandomizeSslTimeMSec);
                    }

                    if (!HasSslFailure)
                    {
                        // Handshake time exists only in the version 4 layout, so older versions
                        // leave it null.
                        if (3 < version)
                        {
                            _handshakeTimeMSec 
                                = RandomizeUtility.RandomInt(parameters, RandomizeHandshakeTimeMSec);
                        }

                        // Version 1 has no redirection field. Because of the short-circuit, the
                        // redirection flag is not drawn at all for it.
                        if (2 > version || !RandomizeUtility.RandomBoolean(parameters, RandomizeHasRedirection))
                        {
                            if (1 < version)
                            {
                                this._httpReturnCode 
                                    = 200;
                            }

                            // The item list is filled with a randomly chosen number of random
                            // items.
                            RandomizeUtility.RandomizeList(ref _listDataItems, RandomizeUtility.RandomInt(parameters, RandomizeCountItems));

                            // Close status exists from version 3, and it is set only when the
                            // separate flag comes up true.
                            if (2 < version && RandomizeUtility.RandomBoolean(parameters, RandomizeHasCloseStatusCode))
                            {
                                _closeStatusCode = RandomizeUtility.RandomUShort(parameters, RandomizeCloseStatusCode);
                            }
                        }
                        else
                        {
                            // A redirecting hop gets code 302 and no items, and its next hop is
                            // another randomized record linked through the Redirection property.
                            _httpReturnCode = 302;
                            Redirection = RandomizeUtility.RandomizeObject<WebSocketData>(parameters);
                        }
                    }
                }
            }

            // The span covers this hop only. Example: normalized phase values 10, 20, 5 and 100
            // give 135.
            _spanMSec 
                = this.SpanMSecFromTimings;
            
            // The next hop starts one millisecond after this hop's span ends. A span of 135 gives
            // a start of 136.
            if (_redirection != null)
            {
                _redirection.StartTimeMSec 
                        = this._spanMSec + 1;
            }
        }

        /// <summary>
        /// This resets the URL, the address, every timing, both status codes, the error code, the
        /// items and the forward link. Version and the header strings are left unchanged.
        /// </summary>
        public void Clear()
        {
            _urlCompact.Clear();

            _startTimeMSec 
                = 0;

            _address
                = null;

            _errorCode 
                = AvailableWebSocketErrorCode.None;

            _dnsTimeMSec
                = null;

            _connectTimeMSec
                = null;

            _closeStatusCode
                = 0;
            
            _handshakeTimeMSec
                = null;

            _httpReturnCode
                = 0;

            _spanMSec
                = 0;

            _sslTimeMSec 
                = null;

            // The list is cleared in place, so the same list instance is kept.
            _listDataItems.Clear();

            _redirection
                = null;
        }

        /// <summary>
        /// Validation covers the base fields, each item, the URL and, recursively, every later hop.
        /// </summary>
        public override void ValidateVersion()
        {
            base.ValidateVersion();

            BinaryFileUtility.ValidateListVersion(_listDataItems);

            _urlCompact?.ValidateVersion();

            _redirection?.ValidateVersion();
        }

        /// <summary>
        /// A null item throws. When the list already holds MaxItems entries, the item is dropped,
        /// the error code becomes NoMoreDataItems and the method returns false.
        /// </summary>
        public Boolean Add(WebSocketDataItem item)
        {
            if (null == item)
            {
                throw new ArgumentNullException("item");
            }

            Boolean result 
                = (this._listDataItems.Count < MaxItems);

            if (result)
            {
                _listDataItems.Add(item);
            }
            else
            {
                _errorCode 
                    = AvailableWebSocketErrorCode.NoMoreDataItems;
            }

            return result;
        }
        
        /// <summary>
        /// Unlike FinalRedirection, this returns null when there is no redirection, and otherwise
        /// follows forward links to the end. RedirectTimeMSecFull relies on the null to report no
        /// redirect time.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public WebSocketData GetLastRedirection()
        {
            WebSocketData result = this._redirection;

            if (null != result)
            {
                while (true)
                {
                    if (null == result._redirection)
                    {
                        break;
                    }

                    result = result._redirection;
                }
            }

            return result;
        }

        /// <summary>
        /// A null transfer type matches every item, and includeHeader chooses TotalBytes over
        /// TransferBytes. Example: a receive item with 100 total and 80 payload bytes and a send
        /// item with 50 and 40 give BytesReceived 100, ContentBytesReceived 80 and BytesTotal 150.
        /// The result is null when no item matches.
        /// </summary>
        internal Int32? GetTransferBytes(WebSocketDataItem.TransferType? transferType, Boolean includeHeader)
        {
            Int32? result = null;

            Int32 count = this._listDataItems.Count;
            if (0 < count)
            {
                WebSocketDataItem itemData;
                Int32 index;
                Int32 bytes = 0;
                Int32 countMatch = 0;
                for (index = 0; index < count; index++)
                {
                    itemData = this._listDataItems[index];
                    if (!transferType.HasValue || (transferType.Value == itemData.TransferTypeValue))
                    {
                        countMatch++;
                        if (includeHeader)
                        {
                            bytes += itemData.TotalBytes;
                        }
                        else
                        {
                            bytes += itemData.TransferBytes;
                        }
                    }
                }

                if (0 < countMatch)
                {
                    result = bytes;
                }
            }

            return result;
        }

        /// <summary>
        /// This joins the non-empty TransferData strings of the matching items, one per line, and
        /// returns null when none has content. The builder is created lazily and sized from the
        /// first piece of content.
        /// </summary>
        public String GetTransferContentData(WebSocketDataItem.TransferType? transferType)
        {
            StringBuilder result = null;

            Int32 count = this._listDataItems.Count;
            if (0 < count)
            {
                WebSocketDataItem itemData;
                String contentData;
                for (Int32 index = 0; index < count; index++)
                {
                    itemData = this._listDataItems[index];
                    if (!transferType.HasValue || (transferType.Value == itemData.TransferTypeValue))
                    {
                        contentData = itemData.TransferData;
                        if (!String.IsNullOrEmpty(contentData))
                        {
                            if (null == result)
                            {
                                result 
                                    = new StringBuilder(contentData.Length * 2);
                            }

                            result.AppendLine(contentData);
                        }
                    }
                }
            }

            if (null == result)
            {
                return null;
            }
            else
            {
                return result.ToString();
            }
        }

        /// <summary>
        /// A specific direction is counted item by item. A null direction returns the list count
        /// capped at MaxItems before the cast, so a count of 300 gives 255 rather than wrapping.
        /// </summary>
        internal Byte GetTransferItems(WebSocketDataItem.TransferType? transferType)
        {
            Byte result = 0;

            Int32 count = this._listDataItems.Count;

            if (transferType.HasValue)
            {
                WebSocketDataItem itemData;

                for (Int32 index = 0; index < count; index++)
                {
                    itemData = this._listDataItems[index];
                    if (transferType.Value == itemData.TransferTypeValue)
                    {
                        result++;
                    }
                }
            }
            else
            {
                result = (Byte) Math.Min(MaxItems, count);
            }

            return result;
        }

        /// <summary>
        /// Matching items' times are accumulated through
        /// BaseWaterfallMetric.GetDenormalizedSumMSec, starting from 0. The result is null when no
        /// item matches, so an empty direction differs from zero time.
        /// </summary>
        internal Int32? GetTransferTimeMSec(WebSocketDataItem.TransferType? transferType)
        {
            Int32? result = null;

            Int32 count = this._listDataItems.Count;
            if (0 < count)
            {
                WebSocketDataItem itemData;
                Int32 index;
                Int32 span = 0;
                Int32 countMatch = 0;
                for (index = 0; index < count; index++)
                {
                    itemData = this._listDataItems[index];
                    if (!transferType.HasValue || (transferType.Value == itemData.TransferTypeValue))
                    {
                        countMatch++;
                        // Each step passes the running total back in, so the helper decides how an
                        // item's time is combined with the sum so far.
                        span = BaseWaterfallMetric.GetDenormalizedSumMSec(itemData.TransferTimeMSec, span);
                    }
                }

                if (0 < countMatch)
                {
                    result = span;
                }
            }

            return result;
        }
    }
}
