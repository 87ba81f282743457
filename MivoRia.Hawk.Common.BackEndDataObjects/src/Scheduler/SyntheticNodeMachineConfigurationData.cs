/*
 * Holds one synthetic node machine's record (CPU, memory and drive capacities, four IP addresses,
 * OS and user names, boot and service start times, installed software versions and a location
 * edition) and moves it between JSON dictionaries, binary streams and HTML monitor rows. Binary
 * reading and writing branch on the version kept by the base class: version 1 uses a fixed field
 * order closed by an end-of-record marker, while any later version embeds the JSON dictionary as
 * BSON, so the short JSON keys are the stored layout. Version-string setters reorder
 * comma-separated dotted versions numerically. Randomize fills only the fields the chosen version
 * carries, and Equals checks the base version only when either side was read from binary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
	/// <summary>
	/// Versioned machine record; the base class supplies Version, the base binary header and the
	/// dictionary-level read used by Read(JsonObject).
	/// </summary>
	public class SyntheticNodeMachineConfigurationData : BaseVersionedData, ICloneable, IEquatable<SyntheticNodeMachineConfigurationData>, IJsonReaderWriter, IRandomize
	{
		#region Constants

		/// <summary>
		/// Randomize adds fields by tier: above 1 the IP addresses, above 2 VersionNET, above 3
		/// SyntheticLocationEdition. In binary form every version above 1 goes through BSON.
		/// </summary>
		public const byte CurrentVersionValue = 5;
		public const string ClassName = nameof(SyntheticNodeMachineConfigurationData);

		/// <summary>
		/// Each key is the class name plus the field name and is the key its RandomizeParameter is
		/// built with, for lookup in the parameters dictionary passed to Randomize.
		/// </summary>
		public const string RandomizeVersionKey = ClassName + ".Version";
		public const string RandomizeCapacityCPUKey = ClassName + ".CapacityCPU";
		public const string RandomizeCapacityDriveCKey = ClassName + ".CapacityDriveC";
		public const string RandomizeCapacityDriveDKey = ClassName + ".CapacityDriveD";
		public const string RandomizeCapacityMemoryKey = ClassName + ".CapacityMemory";
		public const string RandomizeIPAddressDnsKey = ClassName + ".IPAddressDns";
		public const string RandomizeIPAddressExternalKey = ClassName + ".IPAddressExternal";
		public const string RandomizeIPAddressInternalKey = ClassName + ".IPAddressInternal";
		public const string RandomizeIPAddressProxyKey = ClassName + ".IPAddressProxy";
		public const string RandomizeLastBootupTimeUtcKey = ClassName + ".LastBootupTimeUtc";
		public const string RandomizeLastServiceStartupTimeUtcKey = ClassName + ".LastServiceStartupTimeUtc";
		public const string RandomizeOSNameKey = ClassName + ".OSName";
		public const string RandomizeSyntheticLocationEditionKey = ClassName + ".SyntheticLocationEdition";
		public const string RandomizeUserNameKey = ClassName + ".UserName";
		public const string RandomizeVersionBrowserChromeKey = ClassName + ".VersionBrowserChrome";
		public const string RandomizeVersionBrowserIEKey = ClassName + ".VersionBrowserIE";
		public const string RandomizeVersionFlashChromeKey = ClassName + ".VersionFlashChrome";
		public const string RandomizeVersionFlashIEKey = ClassName + ".VersionFlashIE";
		public const string RandomizeVersionNETKey = ClassName + ".VersionNET";
		public const string RandomizeVersionSyntheticNodeKey = ClassName + ".VersionSyntheticNode";

		/// <summary>
		/// These short keys name the entries in the JSON dictionary and therefore in BSON-stored
		/// data; Read falls back to the default for a missing key, so renaming one makes older data
		/// read back as that default.
		/// </summary>
		private const string JsonKeyCapacityCPU = "cu";
		private const string JsonKeyCapacityDriveC = "cc";
		private const string JsonKeyCapacityDriveD = "cd";
		private const string JsonKeyCapacityMemory = "cm";
		private const string JsonKeyIPAddressDns = "ad";
		private const string JsonKeyIPAddressExternal = "ae";
		private const string JsonKeyIPAddressInternal = "ai";
		private const string JsonKeyIPAddressProxy = "ap";
		private const string JsonKeyLastBootupTimeUtc = "b";
		private const string JsonKeyLastServiceStartupTimeUtc = "s";
		private const string JsonKeyOSName = "o";
		private const string JsonKeySyntheticLocationEdition = "sle";
		private const string JsonKeyUserName = "u";
		private const string JsonKeyVersionBrowserChrome = "vbc";
		private const string JsonKeyVersionBrowserIE = "vbi";
		private const string JsonKeyVersionFlashChrome = "vfc";
		private const string JsonKeyVersionFlashIE = "vfi";
		private const string JsonKeyVersionNET = "vnet";
		private const string JsonKeyVersionSyntheticNode = "vn";

		#endregion Constants

		#region Static Storage

		/// <summary>
		/// Default ranges for Randomize: CPUs 1 to 16, drive C and D 100,000,000,000 to
		/// 1,000,000,000,000, memory 10,000,000,000 to 100,000,000,000, and each IP address 0 to
		/// uint.MaxValue. The version parameter is fixed at CurrentVersionValue.
		/// </summary>
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (byte)CurrentVersionValue);
		private static readonly RandomizeParameter RandomizeCapacityCPU = new RandomizeParameter(RandomizeCapacityCPUKey, (short)1, (short)16);
		private static readonly RandomizeParameter RandomizeCapacityDriveC = new RandomizeParameter(RandomizeCapacityDriveCKey, (long)100000000000, (long)1000000000000);
		private static readonly RandomizeParameter RandomizeCapacityDriveD = new RandomizeParameter(RandomizeCapacityDriveDKey, (long)100000000000, (long)1000000000000);
		private static readonly RandomizeParameter RandomizeCapacityMemory = new RandomizeParameter(RandomizeCapacityMemoryKey, (long)10000000000, (long)100000000000);
		private static readonly RandomizeParameter RandomizeIPAddressDns = new RandomizeParameter(RandomizeIPAddressDnsKey, (long)0, (long)uint.MaxValue);
		private static readonly RandomizeParameter RandomizeIPAddressExternal = new RandomizeParameter(RandomizeIPAddressExternalKey, (long)0, (long)uint.MaxValue);
		private static readonly RandomizeParameter RandomizeIPAddressInternal = new RandomizeParameter(RandomizeIPAddressInternalKey, (long)0, (long)uint.MaxValue);
		private static readonly RandomizeParameter RandomizeIPAddressProxy = new RandomizeParameter(RandomizeIPAddressProxyKey, (long)0, (long)uint.MaxValue);
		private static readonly RandomizeParameter RandomizeLastBootupTimeUtc = new RandomizeParameter(RandomizeLastBootupTimeUtcKey, 200, 1000);
		private static readonly RandomizeParameter RandomizeLastServiceStartupTimeUtc = new RandomizeParameter(RandomizeLastServiceStartupTimeUtcKey, 50, 200);
		private static readonly RandomizeParameter RandomizeOSName = new EnglishStringRandomizeParameter(RandomizeOSNameKey, RandomizeStringCase.AnyRandom, 16, 64);
		private static readonly RandomizeParameter RandomizeSyntheticLocationEdition = new RandomizeParameter(RandomizeSyntheticLocationEditionKey, (long)1, (long)2);
		private static readonly RandomizeParameter RandomizeUserName = new EnglishStringRandomizeParameter(RandomizeUserNameKey, RandomizeStringCase.AnyRandom, 8, 16);
		private static readonly RandomizeParameter RandomizeVersionBrowserChrome = new EnglishStringRandomizeParameter(RandomizeVersionBrowserChromeKey, RandomizeStringCase.AnyRandom, 8, 24);
		private static readonly RandomizeParameter RandomizeVersionBrowserIE = new EnglishStringRandomizeParameter(RandomizeVersionBrowserIEKey, RandomizeStringCase.AnyRandom, 8, 24);
		private static readonly RandomizeParameter RandomizeVersionFlashChrome = new EnglishStringRandomizeParameter(RandomizeVersionFlashChromeKey, RandomizeStringCase.AnyRandom, 8, 24);
		private static readonly RandomizeParameter RandomizeVersionFlashIE = new EnglishStringRandomizeParameter(RandomizeVersionFlashIEKey, RandomizeStringCase.AnyRandom, 8, 24);
		private static readonly RandomizeParameter RandomizeVersionSyntheticNode = new EnglishStringRandomizeParameter(RandomizeVersionSyntheticNodeKey, RandomizeStringCase.AnyRandom, 8, 24);
		private static readonly RandomizeParameter RandomizeVersionNET = new EnglishStringRandomizeParameter(RandomizeVersionNETKey, RandomizeStringCase.AnyRandom, 8, 24);

		#endregion Static Storage

		#region Storage

		/// <summary>
		/// DateTime.MinValue marks an unset time; Clear sets it, Write(IDictionary) omits it, and
		/// Read(IDictionary) restores it when the key is absent.
		/// </summary>
		private DateTime _lastBootupTimeUtc;
		private DateTime _lastServiceStartupTimeUtc;
		private short _capacityCPU;
		private long _capacityMemory;
		private long _capacityDriveC;
		private long _capacityDriveD;
		private string _ipAddressDns;
		private string _ipAddressExternal;
		private string _ipAddressInternal;
		private string _ipAddressProxy;
		private string _osName;
		/// <summary>
		/// Null means no edition; only a value is written to JSON and shown in the monitor row.
		/// </summary>
		private AvailableSyntheticLocationEdition? _syntheticLocationEdition;
		private string _userName;
		private string _versionBrowserIE;
		private string _versionBrowserChrome;
		private string _versionFlashChrome;
		private string _versionFlashIE;
		private string _versionNET;
		private string _versionSyntheticNode;
		/// <summary>
		/// True after Read(BinaryReader) and false after Read(JsonObject); Equals compares base
		/// state only when either side is true. Copy does not carry it.
		/// </summary>
		private bool _isBinaryData;

		#endregion Storage

		#region Properties

		public short CapacityCPU
		{
			set { _capacityCPU = value; }
			get { return _capacityCPU; }
		}

		public long CapacityDriveC
		{
			set { _capacityDriveC = value; }
			get { return _capacityDriveC; }
		}

		public long CapacityDriveD
		{
			set { _capacityDriveD = value; }
			get { return _capacityDriveD; }
		}

		public long CapacityMemory
		{
			set { _capacityMemory = value; }
			get { return _capacityMemory; }
		}

		/// <summary>
		/// True when the CPU count is positive or any one of the listed version or IP strings is
		/// non-empty. OSName, UserName, the Flash versions, VersionNET, the times and the edition
		/// do not count.
		/// </summary>
		public bool HasEnoughDataToRecordInMachineTable
		{
			get
			{
				// CapacityMemory, CapacityDriveC, CapacityDriveD aren't checked as they may never be set.
				return 0 < _capacityCPU ||
					!string.IsNullOrEmpty(_versionSyntheticNode) ||
					!string.IsNullOrEmpty(_versionBrowserChrome) ||
					!string.IsNullOrEmpty(_versionBrowserIE) ||
					!string.IsNullOrEmpty(_ipAddressDns) ||
					!string.IsNullOrEmpty(_ipAddressExternal) ||
					!string.IsNullOrEmpty(_ipAddressInternal) ||
					!string.IsNullOrEmpty(_ipAddressProxy);
			}
		}

		public DateTime LastBootupTimeUtc
		{
			set { _lastBootupTimeUtc = value; }
			get { return _lastBootupTimeUtc; }
		}

		public DateTime LastServiceStartupTimeUtc
		{
			set { _lastServiceStartupTimeUtc = value; }
			get { return _lastServiceStartupTimeUtc; }
		}

		public string IPAddressDns
		{
			set
			{
				// The IP, user-name and OS setters pass a length limit (64 here, 255 for OSName
				// and the version strings) and the randomize key to ConfigParameter.SetMember,
				// which stores the value into the field.
				ConfigParameter.SetMember(ref _ipAddressDns, value, 64, RandomizeIPAddressDnsKey, ConfigParameter.SetMemberOptions.None);
			}
			get { return _ipAddressDns; }
		}

		public string IPAddressExternal
		{
			set
			{
				ConfigParameter.SetMember(ref _ipAddressExternal, value, 64, RandomizeIPAddressExternalKey, ConfigParameter.SetMemberOptions.None);
			}
			get { return _ipAddressExternal; }
		}

		public string IPAddressInternal
		{
			set
			{
				ConfigParameter.SetMember(ref _ipAddressInternal, value, 64, RandomizeIPAddressInternalKey, ConfigParameter.SetMemberOptions.None);
			}
			get { return _ipAddressInternal; }
		}

		public string IPAddressProxy
		{
			set
			{
				ConfigParameter.SetMember(ref _ipAddressProxy, value, 64, RandomizeIPAddressProxyKey, ConfigParameter.SetMemberOptions.None);
			}
			get { return _ipAddressProxy; }
		}

		public string OSName
		{
			set
			{
				ConfigParameter.SetMember(ref _osName, value, 255, RandomizeOSNameKey, ConfigParameter.SetMemberOptions.None);
			}
			get { return _osName; }
		}

		public AvailableSyntheticLocationEdition? SyntheticLocationEdition
		{
			set { _syntheticLocationEdition = value; }
			get { return _syntheticLocationEdition; }
		}

		public string UserName
		{
			set
			{
				ConfigParameter.SetMember(ref _userName, value, 64, RandomizeUserNameKey, ConfigParameter.SetMemberOptions.None);
			}
			get { return _userName; }
		}

		public string VersionBrowserChrome
		{
			set
			{
				ConfigParameter.SetMember(ref _versionBrowserChrome, value, 255, RandomizeVersionBrowserChromeKey, ConfigParameter.SetMemberOptions.None);
				// After SetMember stores the value, the field is replaced by its sorted form. For
				// example "10.2,9.11, 9.2" becomes "9.2, 9.11, 10.2"; text that does not parse is
				// kept unchanged.
				_versionBrowserChrome = GetSortedCommaSeparatedVersionStrings(_versionBrowserChrome);
			}
			get { return _versionBrowserChrome; }
		}

		public string VersionBrowserIE
		{
			set
			{
				ConfigParameter.SetMember(ref _versionBrowserIE, value, 255, RandomizeVersionBrowserIEKey, ConfigParameter.SetMemberOptions.None);
				_versionBrowserIE = GetSortedCommaSeparatedVersionStrings(_versionBrowserIE);
			}
			get { return _versionBrowserIE; }
		}

		public string VersionFlashChrome
		{
			set
			{
				ConfigParameter.SetMember(ref _versionFlashChrome, value, 255, RandomizeVersionFlashChromeKey, ConfigParameter.SetMemberOptions.None);
				_versionFlashChrome = GetSortedCommaSeparatedVersionStrings(_versionFlashChrome);
			}
			get { return _versionFlashChrome; }
		}

		public string VersionFlashIE
		{
			set
			{
				ConfigParameter.SetMember(ref _versionFlashIE, value, 255, RandomizeVersionFlashIEKey, ConfigParameter.SetMemberOptions.None);
				_versionFlashIE = GetSortedCommaSeparatedVersionStrings(_versionFlashIE);
			}
			get { return _versionFlashIE; }
		}

		public string VersionNET
		{
			set
			{
				// Unlike the browser and Flash setters, VersionNET and VersionSyntheticNode store
				// the value without reordering it.
				ConfigParameter.SetMember(ref _versionNET, value, 255, RandomizeVersionNETKey, ConfigParameter.SetMemberOptions.None);
			}
			get { return _versionNET; }
		}

		public string VersionSyntheticNode
		{
			set
			{
				ConfigParameter.SetMember(ref _versionSyntheticNode, value, 255, RandomizeVersionSyntheticNodeKey, ConfigParameter.SetMemberOptions.None);
			}
			get { return _versionSyntheticNode; }
		}

		#endregion Properties

		public override byte CurrentVersion
		{
			get { return CurrentVersionValue; }
		}

		public override int DictionaryCapacity
		{
			get
			{
				return 37;
			}
		}

		#region Constructors

		public SyntheticNodeMachineConfigurationData()
		{ }

		/// <summary>
		/// Base state is copied by the base constructor, then Copy copies every field of this
		/// class; Clone relies on this.
		/// </summary>
		public SyntheticNodeMachineConfigurationData(SyntheticNodeMachineConfigurationData copyFrom)
			: base(copyFrom)
		{
			Copy(copyFrom);
		}

		#endregion Constructors

		/// <summary>
		/// Delegates to RandomizeUtility with this class's current version and version key.
		/// </summary>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// Joins node id and machine name with a pipe using invariant culture: node 7 and "HOST1"
		/// give "7|HOST1", and a null name gives "7|".
		/// </summary>
		public static string GetKey(short nodeId, string machineName)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}|{1}", nodeId, machineName);
		}

		/// <summary>
		/// Parses the list, sorts it numerically and rebuilds it with ", " between items. For
		/// "10.2, 9.11, 9.02" the parse gives [10,2], [9,11], [9,2]; the sort gives [9,2], [9,11],
		/// [10,2]; the result is "9.2, 9.11, 10.2". Numbers are reprinted, so "9.02" becomes "9.2".
		/// Input that fails to parse is returned as it came.
		/// </summary>
		public static string GetSortedCommaSeparatedVersionStrings(string commaSeparatedVersionStrings)
		{
			int[][] parsedVersions;
			if (TryParseCommaSeparatedVersionStrings(commaSeparatedVersionStrings, out parsedVersions))
			{
				SortParsedVersions(parsedVersions);

				StringBuilder builder = new StringBuilder();
				int count = parsedVersions.Length;
				// A successful parse has at least one item, so count - 1 is a valid index; all but
				// the last item get a ", " after them.
				for (int i = 0; i < count - 1; i++)
				{
					ConstructVersionString(builder, parsedVersions[i]);
					builder.Append(", ");
				}

				// last item is added without an ending comma.
				ConstructVersionString(builder, parsedVersions[count - 1]);
				return builder.ToString();
			}
			return commaSeparatedVersionStrings;

			// Writes one parsed version with dots between its numbers, so [9,11] gives "9.11".
			// Every parsed row has at least one number because String.Split always returns at
			// least one element.
			void ConstructVersionString(StringBuilder builder, int[] parsedVersion)
			{
				int len = parsedVersion.Length;
				int i;
				for (i = 0; i < len - 1; i++)
				{
					builder.Append(parsedVersion[i]);
					builder.Append('.');
				}
				builder.Append(parsedVersion[i]);
			}
		} // GetSortedCommaSeparatedVersionStrings

		/// <summary>
		/// Splits on commas, dropping empty entries, then splits each entry on dots and parses
		/// every trimmed piece as an int. Returns false with a null result when there are no
		/// entries or when any piece fails to parse. For example "1..2" has an empty piece and "1,
		/// ,2" has a blank entry, and either one fails.
		/// </summary>
		private static bool TryParseCommaSeparatedVersionStrings(string commaSeparatedVersionStrings, out int[][] parsedVersions)
		{
			string[] versionStrings = commaSeparatedVersionStrings?.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			int len = versionStrings.SafeCount();
			if (0 < len)
			{
				parsedVersions = new int[len][];
				for (int i = 0; i < len; i++)
				{
					string[] sourceDigits = versionStrings[i].Split(new char[] { '.' }, StringSplitOptions.None);
					int digitCount = sourceDigits.Length;
					if (0 < digitCount)
					{
						int[] targetDigits = parsedVersions[i] = new int[digitCount];
						for (int j = 0; j < digitCount; j++)
						{
							int digit;
							if (int.TryParse(sourceDigits[j].Trim(), out digit))
							{
								targetDigits[j] = digit;
							}
							else
							{
								// One bad piece fails the whole list, so the caller keeps the
								// original text instead of a partly sorted one.
								parsedVersions = null;
								return false;
							}
						}
					}
				}
				return true;
			}
			parsedVersions = null;
			return false;
		} // TryParseCommaSeparatedVersionStrings

		private static void SortParsedVersions(int[][] parsedVersions)
		{
			// Compares numbers position by position, then puts the shorter version first: [9,2]
			// sorts before [9,11] (2 < 11, unlike text order) and before [9,2,1]. Array.Sort is
			// not stable, but equal arrays print the same, so the output does not change.
			Array.Sort(parsedVersions, (a, b) =>
				{
					int ac = a.Length;
					int bc = b.Length;
					int min = Math.Min(ac, bc);
					for (int i = 0; i < min; i++)
					{
						int ai = a[i];
						int bi = b[i];
						int delta = ai.CompareTo(bi);
						if (0 != delta) return delta;
					}
					return ac - bc;
				}
			);
		} // SortParsedVersions

		#region IJsonReaderWriter Members

		/// <summary>
		/// Deep enough for this type because every field is a value type or an immutable string.
		/// </summary>
		public object Clone()
		{
			return new SyntheticNodeMachineConfigurationData(this);
		}

		#region IJsonWriter Members

		/// <summary>
		/// Times are written as Iso8601Cp19 strings, and only when they are not DateTime.MinValue,
		/// so an unset time leaves no key. The edition is written as its byte value only when it is
		/// set.
		/// </summary>
		public override void Write(IDictionary<string, JsonObject> writer)
		{
			JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);
			builder
				.AddEntry(JsonKeyCapacityCPU, _capacityCPU, (short)0)
				.AddEntry(JsonKeyCapacityDriveC, _capacityDriveC, (long)0)
				.AddEntry(JsonKeyCapacityDriveD, _capacityDriveD, (long)0)
				.AddEntry(JsonKeyCapacityMemory, _capacityMemory, (long)0)
				.AddEntry(JsonKeyIPAddressDns, _ipAddressDns, null)
				.AddEntry(JsonKeyIPAddressExternal, _ipAddressExternal, null)
				.AddEntry(JsonKeyIPAddressInternal, _ipAddressInternal, null)
				.AddEntry(JsonKeyIPAddressProxy, _ipAddressProxy, null)
				;

			if (!DateTime.MinValue.Equals(_lastBootupTimeUtc)) builder.AddEntry(JsonKeyLastBootupTimeUtc, DateTimeUtility.GetString(_lastBootupTimeUtc, DateTimeUtility.Format.Iso8601Cp19), null);
			if (!DateTime.MinValue.Equals(_lastServiceStartupTimeUtc)) builder.AddEntry(JsonKeyLastServiceStartupTimeUtc, DateTimeUtility.GetString(_lastServiceStartupTimeUtc, DateTimeUtility.Format.Iso8601Cp19), null);

			builder
				.AddEntry(JsonKeyOSName, _osName, null)
				.AddEntry(JsonKeyUserName, _userName, null)
				.AddEntry(JsonKeyVersionBrowserChrome, _versionBrowserChrome, null)
				.AddEntry(JsonKeyVersionBrowserIE, _versionBrowserIE, null)
				.AddEntry(JsonKeyVersionFlashChrome, _versionFlashChrome, null)
				.AddEntry(JsonKeyVersionFlashIE, _versionFlashIE, null)
				.AddEntry(JsonKeyVersionNET, _versionNET, null)
				.AddEntry(JsonKeyVersionSyntheticNode, _versionSyntheticNode, null)
				;
			if (_syntheticLocationEdition.HasValue) builder.AddEntry(JsonKeySyntheticLocationEdition, (byte)_syntheticLocationEdition.Value, (byte)0);
		}

		/// <summary>
		/// Assigns fields directly, bypassing the setters, so stored version text is kept as
		/// written and not re-sorted. Missing keys give 0, null or default(DateTime), which equals
		/// DateTime.MinValue, matching what Clear sets.
		/// </summary>
		public override void Read(IDictionary<string, JsonObject> reader)
		{
			JsonDeserializer deserializer = new JsonDeserializer(reader);
			_capacityCPU = deserializer.GetShort(JsonKeyCapacityCPU, 0);
			_capacityDriveC = deserializer.GetLong(JsonKeyCapacityDriveC, 0);
			_capacityDriveD = deserializer.GetLong(JsonKeyCapacityDriveD, 0);
			_capacityMemory = deserializer.GetLong(JsonKeyCapacityMemory, 0);
			_ipAddressDns = deserializer.GetString(JsonKeyIPAddressDns, null);
			_ipAddressExternal = deserializer.GetString(JsonKeyIPAddressExternal, null);
			_ipAddressInternal = deserializer.GetString(JsonKeyIPAddressInternal, null);
			_ipAddressProxy = deserializer.GetString(JsonKeyIPAddressProxy, null);
			_lastBootupTimeUtc = deserializer.GetDateTime(JsonKeyLastBootupTimeUtc, default);
			_lastServiceStartupTimeUtc = deserializer.GetDateTime(JsonKeyLastServiceStartupTimeUtc, default);
			_osName = deserializer.GetString(JsonKeyOSName, null);
			// A stored byte becomes the enum value by a plain cast, with no check that it is a
			// defined member; a missing key leaves the edition null.
			_syntheticLocationEdition = deserializer.GetByteNullable(JsonKeySyntheticLocationEdition, null) is byte slei ? (AvailableSyntheticLocationEdition?)slei : null;
			_userName = deserializer.GetString(JsonKeyUserName, null);
			_versionBrowserChrome = deserializer.GetString(JsonKeyVersionBrowserChrome, null);
			_versionBrowserIE = deserializer.GetString(JsonKeyVersionBrowserIE, null);
			_versionFlashChrome = deserializer.GetString(JsonKeyVersionFlashChrome, null);
			_versionFlashIE = deserializer.GetString(JsonKeyVersionFlashIE, null);
			_versionNET = deserializer.GetString(JsonKeyVersionNET, null);
			_versionSyntheticNode = deserializer.GetString(JsonKeyVersionSyntheticNode, null);
		}

		#endregion IJsonWriter Members

		#region IBinaryReader Members

		/// <summary>
		/// The base header, which carries Version, is written first so Read can choose the layout
		/// before reading the body. Any version above 1 writes the JSON dictionary as BSON and
		/// stops.
		/// </summary>
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);

			byte version = Version;
			if (1 < version)
			{
				JsonObject.WriteBson(this, writer, true, 4);
				return;
			}

			// Version 1 layout. The IP addresses, VersionNET and edition are not part of it, and
			// the order must match Read(BinaryReader) field for field.
			writer.Write(_capacityCPU);
			writer.Write(_capacityDriveC);
			writer.Write(_capacityDriveD);
			writer.Write(_capacityMemory);
			BinaryFileUtility.WriteDateTime(writer, _lastBootupTimeUtc);
			BinaryFileUtility.WriteDateTime(writer, _lastServiceStartupTimeUtc);
			BinaryFileUtility.WriteVarString1(writer, _osName);
			BinaryFileUtility.WriteVarString1(writer, _userName);
			BinaryFileUtility.WriteVarString1(writer, _versionSyntheticNode);
			BinaryFileUtility.WriteVarString1(writer, _versionBrowserChrome);
			BinaryFileUtility.WriteVarString1(writer, _versionBrowserIE);
			BinaryFileUtility.WriteVarString1(writer, _versionFlashChrome);
			BinaryFileUtility.WriteVarString1(writer, _versionFlashIE);

			// Write the end of record marker.
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		/// <summary>
		/// Builds a fresh dictionary through Write(IDictionary) and wraps it in a JsonObject.
		/// </summary>
		public void Write(out JsonObject json)
		{
			Dictionary<string, JsonObject> dataDictionary = new Dictionary<string, JsonObject>(17);
			Write(dataDictionary);
			json = new JsonObject(dataDictionary);
		}

		/// <summary>
		/// The flag is set before the base read. Version is known only after base.Read, so the
		/// layout is chosen after it. The version 1 path does not clear first, so fields outside
		/// its layout keep their earlier values.
		/// </summary>
		public override void Read(BinaryReader reader)
		{
			_isBinaryData = true;
			base.Read(reader);

			byte version = Version;
			if (1 < version)
			{
				JsonObject.ReadBson(this, reader, true);
				return;
			}

			_capacityCPU = reader.ReadInt16();
			_capacityDriveC = reader.ReadInt64();
			_capacityDriveD = reader.ReadInt64();
			_capacityMemory = reader.ReadInt64();
			BinaryFileUtility.ReadDateTime(reader, ref _lastBootupTimeUtc);
			BinaryFileUtility.ReadDateTime(reader, ref _lastServiceStartupTimeUtc);
			// Strings are read straight into the fields, so the setters' length limits and version
			// sorting are not applied.
			BinaryFileUtility.ReadVarString1(reader, ref _osName);
			BinaryFileUtility.ReadVarString1(reader, ref _userName);
			BinaryFileUtility.ReadVarString1(reader, ref _versionSyntheticNode);
			BinaryFileUtility.ReadVarString1(reader, ref _versionBrowserChrome);
			BinaryFileUtility.ReadVarString1(reader, ref _versionBrowserIE);
			BinaryFileUtility.ReadVarString1(reader, ref _versionFlashChrome);
			BinaryFileUtility.ReadVarString1(reader, ref _versionFlashIE);

			// Check for the end of record marker.
			BinaryFileUtility.ReadEndOfRecord(reader);
		}

		/// <summary>
		/// Validates that the object is a dictionary, clears every field so absent keys cannot keep
		/// old values, and marks the data as non-binary before handing the dictionary to the base
		/// read.
		/// </summary>
		public void Read(JsonObject reader)
		{
			reader.ValidateDictionary();
			IDictionary<string, JsonObject> readerDictionary = reader.DictionaryObject;
			Clear(true);
			_isBinaryData = false;
			base.Read(readerDictionary);
		}

		/// <summary>
		/// If either side came from binary, base.Equals must also hold; otherwise only the fields
		/// are compared. So two JSON-read records with equal fields but different versions are
		/// equal, while the same pair is unequal once one of them was read from binary.
		/// </summary>
		public bool Equals(SyntheticNodeMachineConfigurationData other)
		{
			bool versionMustAlsoBeEqual = _isBinaryData || other._isBinaryData;
			bool same = (!versionMustAlsoBeEqual || base.Equals(other)) && EqualsLight(other);
			return same;
		}

		/// <summary>
		/// Compares all 19 fields of this class with ordinal string equality and value equality for
		/// the rest. It compares none of the base class state and not the binary flag.
		/// </summary>
		public bool EqualsLight(SyntheticNodeMachineConfigurationData other)
		{
			bool match = _capacityCPU.Equals(other._capacityCPU) &&
						_capacityDriveC.Equals(other._capacityDriveC) &&
						_capacityDriveD.Equals(other._capacityDriveD) &&
						_capacityMemory.Equals(other._capacityMemory) &&
						string.Equals(_ipAddressDns, other._ipAddressDns) &&
						string.Equals(_ipAddressExternal, other._ipAddressExternal) &&
						string.Equals(_ipAddressInternal, other._ipAddressInternal) &&
						string.Equals(_ipAddressProxy, other._ipAddressProxy) &&
						_lastBootupTimeUtc.Equals(other._lastBootupTimeUtc) &&
						_lastServiceStartupTimeUtc.Equals(other._lastServiceStartupTimeUtc) &&
						string.Equals(_osName, other._osName) &&
						object.Equals(_syntheticLocationEdition, other._syntheticLocationEdition) &&
						string.Equals(_userName, other._userName) &&
						string.Equals(_versionBrowserIE, other._versionBrowserIE) &&
						string.Equals(_versionBrowserChrome, other._versionBrowserChrome) &&
						string.Equals(_versionFlashChrome, other._versionFlashChrome) &&
						string.Equals(_versionFlashIE, other._versionFlashIE) &&
						string.Equals(_versionNET, other._versionNET) &&
						string.Equals(_versionSyntheticNode, other._versionSyntheticNode);
			return match;
		}

		#endregion IBinaryReader Members

		#endregion IJsonReaderWriter Members

		#region IMonitor Members

		#region BaseConfigurationData Members

		/// <summary>
		/// Emits 19 header cells; their order must match the 19 cells in GetMonitorContent.
		/// </summary>
		public override string GetMonitorHeader(MonitorFormat format)
		{
			HtmlWriter html = new HtmlWriter();
			html
				.Th("CPUs")
				.Th("Drive-C<br/>Capcity")
				.Th("Drive-D<br/> Capcity")
				.Th("Memory<br/>Capacity")
				.Th("Version<br/>Synthetic-Node")
				.Th("Version<br/>Browser-Chrome")
				.Th("Version<br/>Browser-IE")
				.Th("Version<br/>Flash-Chrome")
				.Th("Version<br/>Flash-IE")
				.Th("Version<br/>.NET")
				.Th("Last-Bootup<br/>Time (UTC)")
				.Th("Last-Service-Startup<br/>Time (UTC)")
				.Th("IP-Address<br/>DNS")
				.Th("IP-Address<br/>External")
				.Th("IP-Address<br/>Internal")
				.Th("IP-Address<br/>Proxy")
				.Th("User-Name")
				.Th("OS-Name")
				.Th("Synthetic-Location-Edition-ID");
			return html.ToString();
		}

		/// <summary>
		/// Emits one row of cells in the header's column order. The IP cells get the raw field
		/// values, and both times are formatted even when they still hold DateTime.MinValue.
		/// </summary>
		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter html = new HtmlWriter();
			// Zero capacities, null versions and empty names show as &nbsp; so the table cell
			// keeps its shape. The capacities use the "n0" invariant format, so 16000000000 shows
			// as "16,000,000,000".
			html
				.Td(0 < _capacityCPU ? _capacityCPU.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;", "right")
				.Td(0 < _capacityDriveC ? _capacityDriveC.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;", "right")
				.Td(0 < _capacityDriveD ? _capacityDriveD.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;", "right")
				.Td(0 < _capacityMemory ? _capacityMemory.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;", "right")
				.Td(_versionSyntheticNode ?? "&nbsp;")
				.Td(_versionBrowserChrome ?? "&nbsp;")
				.Td(_versionBrowserIE ?? "&nbsp;")
				.Td(_versionFlashChrome ?? "&nbsp;")
				.Td(_versionFlashIE ?? "&nbsp;")
				.Td(_versionNET ?? "&nbsp;")
				.Td(HtmlUtility.Nobr(DateTimeUtility.GetString(_lastBootupTimeUtc, DateTimeUtility.Format.DateTime)))
				.Td(HtmlUtility.Nobr(DateTimeUtility.GetString(_lastServiceStartupTimeUtc, DateTimeUtility.Format.DateTime)))
				.Td(_ipAddressDns)
				.Td(_ipAddressExternal)
				.Td(_ipAddressInternal)
				.Td(_ipAddressProxy)
				.Td(!string.IsNullOrEmpty(_userName) ? HtmlUtility.Nobr(_userName) : "&nbsp;")
				.Td(!string.IsNullOrEmpty(_osName) ? HtmlUtility.Nobr(_osName) : "&nbsp;")
				.Td(_syntheticLocationEdition.HasValue ? _syntheticLocationEdition.ToString() : "&nbsp;");
			return html.ToString();
		}

		#endregion BaseConfigurationData Members

		#endregion IMonitor Members

		#region ARandomize Implementation

		/// <summary>
		/// The version is picked first, because the tiers below depend on it; Clear(true) then
		/// wipes old values so fields outside the chosen version stay empty. Strings go through the
		/// property setters, so the random version strings also pass the sorter and the length
		/// limits.
		/// </summary>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			byte version = Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			Clear(true);
			_capacityCPU = RandomizeUtility.RandomByte(parameters, RandomizeCapacityCPU);
			_capacityDriveC = RandomizeUtility.RandomLong(parameters, RandomizeCapacityDriveC);
			_capacityDriveD = RandomizeUtility.RandomLong(parameters, RandomizeCapacityDriveD);
			_capacityMemory = RandomizeUtility.RandomLong(parameters, RandomizeCapacityMemory);
			_lastBootupTimeUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeLastBootupTimeUtc);
			_lastServiceStartupTimeUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeLastServiceStartupTimeUtc);
			OSName = RandomizeUtility.RandomString(parameters, RandomizeOSName);
			UserName = RandomizeUtility.RandomString(parameters, RandomizeUserName);
			VersionBrowserIE = RandomizeUtility.RandomString(parameters, RandomizeVersionBrowserIE);
			VersionBrowserChrome = RandomizeUtility.RandomString(parameters, RandomizeVersionBrowserChrome);
			VersionFlashChrome = RandomizeUtility.RandomString(parameters, RandomizeVersionFlashChrome);
			VersionFlashIE = RandomizeUtility.RandomString(parameters, RandomizeVersionFlashIE);
			VersionSyntheticNode = RandomizeUtility.RandomString(parameters, RandomizeVersionSyntheticNode);
			if (1 < version)
			{
				// The random int is cast to uint and turned into dotted IPv4 text through
				// IPAddress.
				IPAddressDns = new IPAddress((uint)RandomizeUtility.RandomInt(parameters, RandomizeIPAddressDns)).ToString();
				IPAddressExternal = new IPAddress((uint)RandomizeUtility.RandomInt(parameters, RandomizeIPAddressExternal)).ToString();
				IPAddressInternal = new IPAddress((uint)RandomizeUtility.RandomInt(parameters, RandomizeIPAddressInternal)).ToString();
				IPAddressProxy = new IPAddress((uint)RandomizeUtility.RandomInt(parameters, RandomizeIPAddressProxy)).ToString();
				if (2 < version)
				{
					VersionNET = RandomizeUtility.RandomString(parameters, RandomizeVersionNET);
					if (3 < version)
					{
						SyntheticLocationEdition = (AvailableSyntheticLocationEdition)RandomizeUtility.RandomByte(parameters, RandomizeSyntheticLocationEdition);
					}
				}
			}
		}

		#endregion ARandomize Implementation

		#region Public Methods

		/// <summary>
		/// With all set to false, the browser, Flash and synthetic-node version strings are kept;
		/// VersionNET and every other field are still reset.
		/// </summary>
		public void Clear(bool all = true)
		{
			_capacityCPU = 0;
			_capacityDriveC = 0;
			_capacityDriveD = 0;
			_capacityMemory = 0;
			_ipAddressDns = null;
			_ipAddressExternal = null;
			_ipAddressInternal = null;
			_ipAddressProxy = null;
			_lastBootupTimeUtc = DateTime.MinValue;
			_lastServiceStartupTimeUtc = DateTime.MinValue;
			_osName = null;
			_syntheticLocationEdition = null;
			_userName = null;
			_versionNET = null;
			if (all)
			{
				_versionBrowserChrome = null;
				_versionBrowserIE = null;
				_versionFlashChrome = null;
				_versionFlashIE = null;
				_versionSyntheticNode = null;
			}
		} // Clear

		/// <summary>
		/// Copies all 19 fields but neither base state nor the binary flag; the copy constructor
		/// handles base state through its base call.
		/// </summary>
		public void Copy(SyntheticNodeMachineConfigurationData copyFrom)
		{
			_capacityCPU = copyFrom._capacityCPU;
			_capacityDriveC = copyFrom._capacityDriveC;
			_capacityDriveD = copyFrom._capacityDriveD;
			_capacityMemory = copyFrom._capacityMemory;
			_ipAddressDns = copyFrom._ipAddressDns;
			_ipAddressExternal = copyFrom._ipAddressExternal;
			_ipAddressInternal = copyFrom._ipAddressInternal;
			_ipAddressProxy = copyFrom._ipAddressProxy;
			_lastBootupTimeUtc = copyFrom._lastBootupTimeUtc;
			_lastServiceStartupTimeUtc = copyFrom._lastServiceStartupTimeUtc;
			_osName = copyFrom._osName;
			_syntheticLocationEdition = copyFrom._syntheticLocationEdition;
			_userName = copyFrom._userName;
			_versionBrowserChrome = copyFrom._versionBrowserChrome;
			_versionBrowserIE = copyFrom._versionBrowserIE;
			_versionFlashChrome = copyFrom._versionFlashChrome;
			_versionFlashIE = copyFrom._versionFlashIE;
			_versionNET = copyFrom._versionNET;
			_versionSyntheticNode = copyFrom._versionSyntheticNode;
		}

		#endregion Public Methods
	}
}
