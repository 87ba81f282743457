/*
 * Holds one queued outgoing web request (URL, header text, body, HTTP method, message key and
 * order) together with its attempt count and timestamps, serialized through DataContract and
 * protobuf. The static retry helpers turn the attempt count into a backoff wait. IsReadyForAttempt
 * and IsReadyForRemoval compare the stored timestamps against a caller-supplied current time, and
 * IncrementAttempts records each try. Instances sort by message key, then message order, then
 * creation time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Channels;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

using ProtoBuf;

namespace MivoRia.Common.Core.Net
{
	[DataContract]
	[CPDataContract(
		AllowByteKeySerialization = false,
		AllowProtoBufSerialization = true,
		ProtoContractContext = "Internal"
		)
	]
	[ProtoContract]
	public class WebEndpointData : BaseVersionedDataAutoMember, IComparable<WebEndpointData>, ICloneable, IEquatable<WebEndpointData>
	{
		private const string ClassName = "WebEndpointData";

		public const byte CurrentVersionValue = 1;

		public const string RandomizeVersionKey = ClassName + ".Version";

		private byte[] _postData;
		private string _headers;
		private string _messageKey;
		private string _url;

		#region AutoMembers

		/// <summary>
		/// The ProtoMember tags 1 to 9 identify fields in serialized protobuf data, so changing or
		/// reusing a tag makes previously stored data load into the wrong member.
		/// </summary>
		[AutoMember]
		[DataMember]
		[ProtoMember(1)]
		public byte CountAttempts { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoMember(2)]
		public DateTime CreateTimestampUtc { get; set; }

		[AutoMember(MonitorDisplayOverride = "GetMonitorContentHeaders")]
		[DataMember]
		[ProtoMember(3)]
		public string Headers
		{
			get { return _headers; }
			set { ConfigParameter.SetMember(ref _headers, value, 65535, ClassName + "." + "Headers", ConfigParameter.SetMemberOptions.None); }
		}

		[AutoMember]
		[DataMember]
		[ProtoMember(4)]
		public WinHttpMethod HttpMethod { get; set; } = WinHttpMethod.POST;

		[AutoMember]
		[DataMember]
		[ProtoMember(5)]
		public DateTime LastAttemptTimestampUtc { get; set; }

		[AutoMember]
		[DataMember]
		[ProtoMember(6)]
		public string MessageKey
		{
			get { return _messageKey; }
			set { ConfigParameter.SetMember(ref _messageKey, value, 65535, ClassName + "." + "MessageKey", ConfigParameter.SetMemberOptions.None); }
		}

		[AutoMember]
		[DataMember]
		[ProtoMember(7)]
		public long MessageOrder { get; set; }

		[AutoMember(MonitorDisplayOverride = "GetMonitorContentPostData")]
		[DataMember]
		[ProtoMember(8)]
		public byte[] PostData
		{
			get { return _postData; }
			set { _postData = value; }
		}

		[AutoMember]
		[DataMember]
		[ProtoMember(9)]
		public string Url
		{
			get { return _url; }
			set { ConfigParameter.SetMember(ref _url, value, 65535, ClassName + "." + "Url", ConfigParameter.SetMemberOptions.None); }
		}

		#endregion

		/// <summary>
		/// Stamps creation with the current UTC time, which IsReadyForRemoval uses as the start of
		/// the entry's age.
		/// </summary>
		public WebEndpointData()
			: this(DateTime.UtcNow)
		{
		}

		public WebEndpointData(DateTime createDateUtc)
		{
			CreateTimestampUtc = createDateUtc;
		}

		public WebEndpointData(WebEndpointData other)
		{
			this.CountAttempts = other.CountAttempts;
			this.CreateTimestampUtc = other.CreateTimestampUtc;
			_headers = other._headers;
			this.HttpMethod = other.HttpMethod;
			this.LastAttemptTimestampUtc = other.LastAttemptTimestampUtc;
			_messageKey = other._messageKey;
			this.MessageOrder = other.MessageOrder;
			// A null or zero-length body both leave the copy's _postData null. A non-empty body is
			// copied into a new array so the clone does not share it. DequeuedTimestampUtc is not
			// copied.
			var postDataLen = other._postData?.Length ?? 0;
			if (0 < postDataLen)
			{
				_postData = new byte[postDataLen];
				Array.Copy(other._postData, _postData, postDataLen);
			}

			_url = other._url;
		}

		/// <summary>
		/// Has no DataMember or ProtoMember attribute, so it is not serialized.
		/// </summary>
		internal DateTime DequeuedTimestampUtc { get; set; }

		public override byte CurrentVersion
		{
			get { return CurrentVersionValue; }
		}

		public override bool SerializeUsingProtobuf
		{
			get { return true; }
		}

		/// <summary>
		/// Scales the base wait by attempt count: 0 or 1 keep it, 2 doubles it, 3 quadruples it,
		/// and any other count, including negatives, multiplies it by 8. With a base of 30, 2
		/// attempts give 60, 3 give 120 and 5 give 240.
		/// </summary>
		public static int GetMaxWaitForRetrySec(int maxWaitForRetrySecBase, int countPushAttempts)
		{
			var maxWaitForRetrySec = maxWaitForRetrySecBase;
			switch (countPushAttempts)
			{
				case 2:
					maxWaitForRetrySec *= 2;
					break;
				case 3:
					maxWaitForRetrySec *= 4;
					break;
				case 0:
				case 1:
					break;
				default:
					maxWaitForRetrySec *= 8;
					break;
			}

			return maxWaitForRetrySec;
		}

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// An entry never attempted (MinValue) is ready at once. Otherwise, with the last attempt
		/// at 10:00:00, a base of 30 and 3 attempts, the wait is 120 s and the entry becomes ready
		/// at 10:02:00.
		/// </summary>
		public static bool IsReadyForAttempt(DateTime utcNow, int maxWaitForRetrySec, DateTime lastAttemptTimestampUtc, int countAttempts)
		{
			var readyForAttempt = lastAttemptTimestampUtc.Equals(DateTime.MinValue) || utcNow >= lastAttemptTimestampUtc.AddSeconds(GetMaxWaitForRetrySec(maxWaitForRetrySec, countAttempts));
			return readyForAttempt;
		}

		public override object Clone()
		{
			return new WebEndpointData(this);
		}

		public int CompareTo(WebEndpointData other)
		{
			var c = string.Compare(_messageKey, other._messageKey);
			if (0 == c)
			{
				c = this.MessageOrder.CompareTo(other.MessageOrder);
				if (0 == c)
				{
					c = this.CreateTimestampUtc.CompareTo(other.CreateTimestampUtc);
				}
			}

			return c;
		}

		public bool Equals(WebEndpointData other)
		{
			return ObjectUtility.AutoMemberEquals<WebEndpointData>(this, other);
		}

		/// <summary>
		/// Named by the MonitorDisplayOverride on Headers; each newline-separated header line
		/// becomes its own HTML line.
		/// </summary>
		public string GetMonitorContentHeaders()
		{
			return _headers?.Replace("\n", "<br/>");
		}

		public string GetMonitorContentPostData()
		{
			if (_postData == null)
			{
				return null;
			}

			// Shows only the body size, e.g. a 1234-byte body as "len=1,234" under a culture that
			// groups digits with commas.
			return string.Format("len={0:n0}", _postData?.Length ?? 0);
		}

		public bool IsReadyForAttempt(DateTime utcNow, int maxWaitForRetrySec)
		{
			return IsReadyForAttempt(utcNow, maxWaitForRetrySec, this.LastAttemptTimestampUtc, this.CountAttempts);
		}

		/// <summary>
		/// An entry is removable once it is at least maxAgeSec old or its attempts are used up;
		/// with maxPushAttempts 3, CountAttempts 3 is removable, and maxPushAttempts 0 makes every
		/// entry removable.
		/// </summary>
		public bool IsReadyForRemoval(DateTime utcNow, int maxAgeSec, int maxPushAttempts)
		{
			var readyForRemoval = utcNow >= CreateTimestampUtc.AddSeconds(maxAgeSec) || !(maxPushAttempts > CountAttempts);

			return readyForRemoval;
		}

		public void IncrementAttempts(DateTime utcPushAttemptTimestamp)
		{
			// Setting the timestamp together with the count makes the next IsReadyForAttempt wait
			// from this attempt, using the larger backoff.
			this.LastAttemptTimestampUtc = utcPushAttemptTimestamp;
			CountAttempts++;
		}
	}
}
