/*
 * Wraps the native Windows DNS API (dnsapi) and turns each native status code into a bool, where
 * zero means success and any other code becomes false. A caller acquires a context handle, passes
 * it to ModifyRecordsInSet or RemoveRecordsInSet, then releases it with ReleaseContextHandle.
 * Query results are native linked lists that must be freed with DnsRecordListFree.
 * RemoveRecordsInSet combines these steps: it queries a name for CNAME records, deletes each
 * record it finds, and frees the list. DnsRecord mirrors the native record layout, using explicit
 * offsets so that overlapping fields form the type-specific data area.
 */
using System;
using System.Runtime.InteropServices;

namespace MivoRia.Hawk.Synthetic.Library
{
	/// <summary>
	/// This handles all the necessary calls to modify/query DNS.
	/// </summary>
	public static class DnsApi
	{
		/// <summary>
		/// The _A suffix selects the ANSI entry points, which match the default ANSI marshalling of
		/// string arguments such as the query name.
		/// </summary>
		[DllImport("dnsapi", EntryPoint = "DnsAcquireContextHandle_A", CallingConvention = CallingConvention.StdCall)]
		private static extern Int32 DnsAcquireContextHandle(UInt32 credentialFlags, IntPtr credentials, ref IntPtr contextHandle);
		[DllImport("dnsapi", EntryPoint = "DnsFree", CallingConvention = CallingConvention.StdCall)]
		public static extern void DnsFree(IntPtr data, DnsApiFreeType freeType);
		[DllImport("dnsapi", EntryPoint = "DnsModifyRecordsInSet_A", CallingConvention = CallingConvention.StdCall)]
		private static extern Int32 DnsModifyRecordsInSet(IntPtr addRecords, IntPtr deleteRecords, UInt32 options, IntPtr context, IntPtr extraList, IntPtr reserved);
		[DllImport("dnsapi", EntryPoint = "DnsQuery_A", CallingConvention = CallingConvention.StdCall)]
		private static extern Int32 DnsQuery(string name, UInt16 type, UInt32 options, IntPtr extra, ref IntPtr queryResultsSet, IntPtr reserved);
		[DllImport("dnsapi", EntryPoint = "DnsRecordListFree", CallingConvention = CallingConvention.StdCall)]
		public static extern void DnsRecordListFree(IntPtr recordList, DnsApiFreeType freeType);
		[DllImport("dnsapi", EntryPoint = "DnsReleaseContextHandle", CallingConvention = CallingConvention.StdCall)]
		private static extern void DnsReleaseContextHandle(IntPtr contextHandle);
		[DllImport("dnsapi", EntryPoint = "DnsFlushResolverCache", CallingConvention = CallingConvention.StdCall)]
		private static extern Int32 DnsFlushResolverCache();

		/// <summary>
		/// This retrieves the context handle.
		/// </summary>
		/// <param name="credentialFlags"></param>
		/// <param name="credentials"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		public static bool AcquireContextHandle(UInt32 credentialFlags, IntPtr credentials, ref IntPtr context)
		{
			// The native call writes the new handle through the ref argument. Any nonzero status
			// becomes false, and the specific error code is discarded.
			Int32 errorNo = DnsAcquireContextHandle(credentialFlags, credentials, ref context);
			return (0 == errorNo);
		}

		/// <summary>
		/// This flushes the resolver cache.
		/// </summary>
		/// <returns></returns>
		public static bool FlushResolverCache()
		{
			Int32 errorNo = DnsFlushResolverCache();
			return (0 == errorNo);
		}

		/// <summary>
		/// This adds and deletes records from a record set.
		/// </summary>
		/// <param name="addRecords"></param>
		/// <param name="deleteRecords"></param>
		/// <param name="options"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		public static bool ModifyRecordsInSet(IntPtr addRecords, IntPtr deleteRecords, DnsApiUpdateOption options, IntPtr context)
		{
			// The enum is cast to the native 32-bit options, and the extra-list and reserved
			// arguments are always passed as zero. Either record list may be IntPtr.Zero;
			// RemoveRecordsInSet passes zero for addRecords so that it only deletes.
			Int32 errorNo = DnsModifyRecordsInSet(addRecords, deleteRecords, (UInt32) options, context, IntPtr.Zero, IntPtr.Zero);
			return (0 == errorNo);
		}

		/// <summary>
		/// This queries the DNS.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="type"></param>
		/// <param name="options"></param>
		/// <param name="queryResultsSet"></param>
		/// <returns></returns>
		public static bool Query(string name, DnsApiType type, DnsApiQueryOptions options, ref IntPtr queryResultsSet)
		{
			// The type is narrowed to the native 16-bit record type. On success, queryResultsSet
			// points at a native record list that the caller must free with DnsRecordListFree.
			Int32 errorNo = DnsQuery(name, (UInt16) type, (UInt32) options, IntPtr.Zero, ref queryResultsSet, IntPtr.Zero);
			return (0 == errorNo);
		}

		/// <summary>
		/// This releases the context handle.
		/// </summary>
		/// <param name="context"></param>
		public static void ReleaseContextHandle(IntPtr context)
		{
			// Ends the context obtained from AcquireContextHandle, so the same handle must not be
			// passed to ModifyRecordsInSet afterward.
			DnsReleaseContextHandle(context);
		}

		/// <summary>
		/// This removes a record set.
		/// </summary>
		/// <param name="cname"></param>
		/// <param name="context"></param>
		public static void RemoveRecordsInSet(string cname, IntPtr context)
		{
			IntPtr queryResultsSet = IntPtr.Zero;
			IntPtr ptr = IntPtr.Zero;
			DnsRecord dnsRecord;
			// The same SecurityOff option is used for every delete in the loop below.
			DnsApiUpdateOption updateOptions = DnsApiUpdateOption.SecurityOff;

			// If the query fails, nothing is deleted or freed, and the method returns without
			// reporting any status.
			if (Query(cname, DnsApiType.CName, DnsApiQueryOptions.NoWireQuery, ref queryResultsSet))
			{
				// Check the values
				ptr = queryResultsSet;
				// The results form a singly linked chain ended by a zero Next pointer, so an empty
				// result skips the loop entirely.
				while (ptr != IntPtr.Zero)
				{
					// This retrieves the next item.
					dnsRecord = (DnsRecord)Marshal.PtrToStructure(ptr, typeof(DnsRecord));
					// delete the record
					ModifyRecordsInSet(IntPtr.Zero, ptr, updateOptions, context);

					// Next comes from the managed copy taken before the delete. The result of
					// ModifyRecordsInSet is ignored, so a failed delete still moves on to the
					// following record.
					ptr = dnsRecord.Next;
				}
				// The head pointer is freed here, not ptr, which is zero at this point. This
				// releases the whole list in one call.
				DnsRecordListFree(queryResultsSet, DnsApiFreeType.RecordList);
			}
		}
		
		/// <summary>
		/// This is specifically only used for the type 'CName'.
		/// 
		/// More information can be found directly on the Microsoft website:
		/// http://msdn.microsoft.com/en-us/library/ms682082(VS.85).aspx
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		public struct DnsRecord
		{
			/// <summary>
			/// The header fields occupy offsets 0 to 23. Every field from offset 24 on overlays one
			/// shared data area, and which group applies depends on Type.
			/// </summary>
			[FieldOffset(0)]
			public IntPtr Next;
			/// <summary>
			/// The native name pointer (char*). Kept as IntPtr: a string (object) field at offset 4
			/// makes the type unloadable in a 64-bit process, and reflection over the assembly fails.
			/// </summary>
			[FieldOffset(4)]
			public IntPtr Name;
			[FieldOffset(8)]
			public UInt16 Type;
			[FieldOffset(10)]
			public UInt16 DataLength;
			[FieldOffset(12)]
			public UInt32 Flags;
			[FieldOffset(16)]
			public UInt32 TimeToLive;
			[FieldOffset(20)]
			public UInt32 Reserved;
			/// <summary>
			/// AIpAddress and NamePrimaryServer share offset 24. An A record reads a 32-bit address
			/// there, while an SOA record reads a name pointer.
			/// </summary>
			[FieldOffset(24)]
			public UInt32 AIpAddress;
			[FieldOffset(24)]
			public IntPtr NamePrimaryServer;
			[FieldOffset(28)]
			public IntPtr NameAdministrator;
			[FieldOffset(32)]
			public UInt32 SerialNo;
			[FieldOffset(36)]
			public UInt32 Refresh;
			[FieldOffset(40)]
			public UInt32 Retry;
			[FieldOffset(44)]
			public UInt32 Expire;
			/// <summary>
			/// This offset follows Expire and closes the SOA members of the union that
			/// PtrToStructure reads from native memory.
			/// </summary>
			[FieldOffset(48)]
			public UInt32 DefaultTimeToLive;
			/// <summary>
			/// NameHost at 24 is the name pointer used by pointer-style records, including the
			/// CNAME records that RemoveRecordsInSet queries.
			/// </summary>
			[FieldOffset(24)]
			public IntPtr NameHost;
			[FieldOffset(24)]
			public IntPtr NameMailbox;
			[FieldOffset(28)]
			public IntPtr NameErrorsMailbox;
			[FieldOffset(24)]
			public IntPtr MxNameExchange;
			/// <summary>
			/// MxPreference follows the exchange name pointer at 28, and MxPad fills bytes 30 to
			/// 31.
			/// </summary>
			[FieldOffset(28)]
			public short MxPreference;
			[FieldOffset(30)]
			public short MxPad;
			[FieldOffset(24)]
			public UInt32 TextStringCount;
			[FieldOffset(28)]
			public IntPtr TextStringArray;
			[FieldOffset(24)]
			public UInt32 NullStringCount;
			[FieldOffset(28)]
			public IntPtr NullData;
			[FieldOffset(24)]
			public UInt32 WksIpAddress;
			[FieldOffset(28)]
			public byte WksChProtocol;
			[FieldOffset(29)]
			public byte WksBitMask;
			/// <summary>
			/// The IPv6 address is split into four 32-bit parts at offsets 24, 28, 32 and 36, for
			/// 16 bytes in total.
			/// </summary>
			[FieldOffset(24)]
			public UInt32 AaaaIp6pt1;
			[FieldOffset(28)]
			public UInt32 AaaaIp6pt2;
			[FieldOffset(32)]
			public UInt32 AaaaIp6pt3;
			[FieldOffset(36)]
			public UInt32 AaaaIp6pt4;
			[FieldOffset(24)]
			public UInt16 KeyFlags;
			[FieldOffset(26)]
			public byte KeyChProtocol;
			[FieldOffset(27)]
			public byte KeyChAlgorithm;
			[FieldOffset(28)]
			public byte KeyKey;
			[FieldOffset(24)]
			public IntPtr SigNameSigner;
			[FieldOffset(28)]
			public UInt16 SigTypeCovered;
			[FieldOffset(32)]
			public byte SigChAlgorithm;
			[FieldOffset(33)]
			public byte SigChLabelCount;
			/// <summary>
			/// SigOriginalTimeToLive covers bytes 34 to 37, so SigExpiration starts at 38 and
			/// SigTimeSigned at 42.
			/// </summary>
			[FieldOffset(34)]
			public UInt32 SigOriginalTimeToLive;
			[FieldOffset(38)]
			public UInt32 SigExpiration;
			[FieldOffset(42)]
			public UInt32 SigTimeSigned;
			[FieldOffset(46)]
			public UInt16 SigKeyTag;
			[FieldOffset(48)]
			public UInt16 SigPad;
			[FieldOffset(50)]
			public byte SigSignature;
			[FieldOffset(24)]
			public IntPtr NxtNameNext;
			[FieldOffset(28)]
			public UInt16 NxtNumTypes;
			[FieldOffset(30)]
			public UInt16 NxtTypes;
			[FieldOffset(24)]
			public IntPtr SrvNameTarget;
			[FieldOffset(28)]
			public short SrvPriority;
			[FieldOffset(30)]
			public short SrvWeight;
			[FieldOffset(32)]
			public short SrvPort;
			[FieldOffset(34)]
			public short SrvPad;
			/// <summary>
			/// The NAPTR order and preference share one 32-bit slot at 24 and 26. Four string
			/// pointers follow at 28, 32, 36 and 40.
			/// </summary>
			[FieldOffset(24)]
			public UInt16 NaptrOrder;
			[FieldOffset(26)]
			public UInt16 NaptrPreference;
			[FieldOffset(28)]
			public IntPtr NaptrFlags;
			[FieldOffset(32)]
			public IntPtr NaptrService;
			[FieldOffset(36)]
			public IntPtr NaptrRegularExpression;
			[FieldOffset(40)]
			public IntPtr NaptrReplacement;
			[FieldOffset(24)]
			public IntPtr TKeyNameAlgorithm;
			[FieldOffset(28)]
			public IntPtr TKeyAlgorithmPacket;
			[FieldOffset(32)]
			public IntPtr TKeyKey;
			[FieldOffset(36)]
			public IntPtr TKeyOtherData;
			[FieldOffset(40)]
			public UInt32 TKeyCreateTime;
			[FieldOffset(44)]
			public UInt32 TKeyExpireTime;
			[FieldOffset(48)]
			public UInt16 TKeyMode;
			[FieldOffset(50)]
			public UInt16 TKeyError;
			[FieldOffset(52)]
			public UInt16 TKeyKeyLength;
			[FieldOffset(54)]
			public UInt16 TKeyOtherLength;
			[FieldOffset(56)]
			public byte TKeyAlgorithmNameLength;
			[FieldOffset(57)]
			public bool TKeyPacketPointers;
			[FieldOffset(24)]
			public IntPtr TSigNameAlgorithm;
			[FieldOffset(28)]
			public IntPtr TSigAlgorithmPacket;
			[FieldOffset(32)]
			public IntPtr TSigSignature;
			[FieldOffset(36)]
			public IntPtr TSigOtherData;
			/// <summary>
			/// TSigCreateTime is a 64-bit value at 40, which covers bytes 40 to 47, so
			/// TSigFudgeTime lands at 48.
			/// </summary>
			[FieldOffset(40)]
			public long TSigCreateTime;
			[FieldOffset(48)]
			public UInt16 TSigFudgeTime;
			[FieldOffset(50)]
			public UInt16 TSigOriginalXid;
			[FieldOffset(52)]
			public UInt16 TSigError;
			[FieldOffset(54)]
			public UInt16 TSigSigLength;
			[FieldOffset(56)]
			public UInt16 TSigOtherLength;
			[FieldOffset(58)]
			public byte TSigAlgorithmNameLength;
			[FieldOffset(59)]
			public bool TSigPacketPointers;
			/// <summary>
			/// WINS and WINSR records both begin with a mapping flag, a lookup timeout and a cache
			/// timeout at 24, 28 and 32. They diverge at 36.
			/// </summary>
			[FieldOffset(24)]
			public UInt32 WinsMappingFlag;
			[FieldOffset(28)]
			public UInt32 WinsLookupTimeout;
			[FieldOffset(32)]
			public UInt32 WinsCacheTimeout;
			[FieldOffset(36)]
			public UInt32 WinsServerCount;
			[FieldOffset(40)]
			public UInt32 WinsServers;
			[FieldOffset(24)]
			public UInt32 WinsRMappingFlag;
			[FieldOffset(28)]
			public UInt32 WinsRLookupTimeout;
			[FieldOffset(32)]
			public UInt32 WinsRCacheTimeout;
			/// <summary>
			/// At offset 36, where a WINS record keeps its server count, a WINSR record holds a
			/// pointer to the result domain name.
			/// </summary>
			[FieldOffset(36)]
			public IntPtr WinsRNameResultDomain;
		}
	}
}
