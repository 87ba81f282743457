/*
 * Holds one user's push-notification state: a user id, an email, an active flag, a count of
 * unacknowledged alerts and a list of nested DeviceData entries capped at MaxDeviceData. Each
 * level saves itself as a dictionary under short JSON keys, and the binary form wraps that
 * dictionary in BSON after the base class's own data. UpdateDeviceDataViaDelta matches another
 * instance's device list against this one by token. It appends unknown active devices and deletes
 * this list's inactive devices by their recorded positions. Randomize builds test instances, and
 * DeviceDataFull adds user fields to a device entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	/// <summary>
	/// This is the complete compilation of all device data that can be corralated to a user for my front-end devices (the data from APN or FCM)
	/// providing them the capability to also know the devices intent
	/// </summary>
	[DataContract]
	public class FeederPushNotificationsUser : BaseVersionedData, IDataValidator, IEquatable<FeederPushNotificationsUser>, IIsActive, IKey, IName, IRandomize
	{
		public const byte CurrentVersionValue = 1;
		/// <summary>
		/// @see DeviceData
		/// </summary>
		public const byte MaxDeviceData = 16;
		public new const string ClassName = "FeederPushNotificationsUser";
		/// <summary>
		/// Key strings handed to the static RandomizeParameter instances below; RandomizeEmailKey
		/// is also passed to ConfigParameter.SetMember in the Email setter.
		/// </summary>
		public const string RandomizeVersionKey = "FeederPushNotificationsUser.Version";
		public const string RandomizeCountAlertNotificationsUnacknowledgedKey = "FeederPushNotificationsUser.CountAlertNotificationsUnacknowledged";
		public const string RandomizeCountDeviceDataKey = "FeederPushNotificationsUser.CountDeviceData";
		public const string RandomizeEmailKey = "FeederPushNotificationsUser.Email";
		public const string RandomizeIsActiveKey = "FeederPushNotificationsUser.IsActive";
		public const string RandomizeUserIdKey = "FeederPushNotificationsUser.UserId";

		/// <summary>
		/// Write and Read must use the same key for each field, so renaming one of these makes
		/// previously written data read back as defaults. DeviceData reuses "A" in its own separate
		/// dictionary.
		/// </summary>
		private const string JsonKeyIsActive = "A";
		private const string JsonKeyCountAlertNotificationsUnacknowledged = "CA";
		private const string JsonKeyEmail = "E";
		private const string JsonKeyListDeviceData = "LD";
		private const string JsonKeyUserId = "U";

		private bool _isActive;
		private int _userId;
		private List<DeviceData> _listDeviceData;
		private string _email;
		/// <summary>
		/// A ushort, so the count is limited to the range 0 to 65535.
		/// </summary>
		private ushort _countAlertNotificationsUnacknowledged;

		/// <summary>
		/// For the associated user, if they have unacknowledged notifications, this is their count. This is a vehicle to display the number inside the notifications number
		/// </summary>
		[DataMember]
		public ushort CountAlertNotificationsUnacknowledged
		{
			get
			{
				return _countAlertNotificationsUnacknowledged;
			}
			set
			{
				_countAlertNotificationsUnacknowledged = value;
			}
		}

		public int CountDeviceData
		{
			get
			{
				// Returns 0 for a null list, so callers and the loops below need no separate null
				// check.
				return _listDeviceData?.Count ?? 0;
			}
		}

		/// <summary>
		/// @see FeederUsers.Email
		/// </summary>
		[DataMember]
		public string Email
		{
			get { return _email; }
			set
			{
				// Delegates to ConfigParameter.SetMember with a limit of 255 and the NullIsOk
				// option; the constructor and Read assign through this property rather than the
				// field so they get the same handling.
				ConfigParameter.SetMember(ref _email, value, 255, RandomizeEmailKey, ConfigParameter.SetMemberOptions.NullIsOk);
			}
		}

		/// <summary>
		/// @see DeviceData
		/// the list of device data. (max number defined by MaxDeviceData)
		/// </summary>
		[DataMember]
		public List<DeviceData> ListDeviceData
		{
			get
			{
				return _listDeviceData;
			}
			set
			{
				// Keeps the caller's list reference and truncates it in place: a 20-item list
				// loses entries 16 to 19, and the caller's own list shrinks too. A null value is
				// stored as is, because CountDeviceData then returns 0.
				_listDeviceData = value;
				if (CountDeviceData > MaxDeviceData)
					_listDeviceData.RemoveRange(MaxDeviceData, _listDeviceData.Count - MaxDeviceData);
			}
		}

		/// <summary>
		/// the associated user id. 0 indicates an invalid user id
		/// </summary>
		[DataMember]
		public int UserId
		{
			get
			{
				return _userId;
			}
			set 
			{
				// No check here; IsDataValid is what rejects a zero or negative id.
				_userId = value;
			}
		}

		#region From BaseVersionedData

		public override byte CurrentVersion 
		{ 
			get 
			{ 
				return CurrentVersionValue; 
			} 
		}

		public override int DictionaryCapacity 
		{ 
			get 
			{ 
				return 11;
			} 
		}

		#endregion From BaseVersionedData 

		#region From IIsActive

		[DataMember]
		public bool IsActive
		{
			get
			{
				return _isActive;
			}
			set
			{
				_isActive = value;
			}
		}

		#endregion From IIsActive

		#region From IKey

		/// <summary>
		/// Users are keyed by their boxed numeric id, not by email.
		/// </summary>
		public object Key
		{
			get
			{
				return _userId;
			}
		}
		#endregion From IKey

		#region From IName

		public string Name 
		{
			get
			{
				// The email doubles as the display name and may be null.
				return _email;
			}
		}

		#endregion From IName

		public FeederPushNotificationsUser()
		{

		}


		/// <summary>
		/// 
		/// </summary>
		/// <param name="userId"></param>
		/// <param name="email"></param>
		/// <param name="isActive"></param>
		public FeederPushNotificationsUser(int userId, string email, bool isActive)
		{
			// The id and flag go straight to the fields while the email passes through its setter;
			// the device list stays null until Add, Read, Randomize or the ListDeviceData setter
			// supplies one.
			_userId = userId;
			Email = email;
			_isActive = isActive;
		}


		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// Delegates with this class's own current version and version key.
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
		static readonly RandomizeParameter RandomizeIsActive = new BooleanRandomizeParameter(RandomizeIsActiveKey);
		static readonly RandomizeParameter RandomizeCountAlertNotificationsUnacknowledged = new RandomizeParameter(RandomizeCountAlertNotificationsUnacknowledgedKey, 0, 20);
		static readonly RandomizeParameter RandomizeCountDeviceData = new RandomizeParameter(RandomizeCountDeviceDataKey, 0, 1, 1, 1, 1, 1, 1, 2, 2, 3);
		/// <summary>
		/// Public so other types can reuse it; Randomize appends a fixed domain suffix to the
		/// generated lower-case text.
		/// </summary>
		public static readonly RandomizeParameter RandomizeEmail = new EnglishStringRandomizeParameter(RandomizeEmailKey, RandomizeStringCase.Lower, 5, 10);
		static readonly RandomizeParameter RandomizeUserId = new RandomizeParameter(RandomizeUserIdKey, 1, 10000);
		

		public bool IsDataValid()
		{
			// Only a positive user id makes the record valid; email, flags and devices are not
			// checked.
			return (0 < _userId);
		}

		public override void Write(IDictionary<string, JsonObject> writer)
		{
			// Writes the fields directly, so no setter logic runs on the way out.
			new JsonSerializationBuilder(writer).AddEntry(JsonKeyUserId, _userId)
				.AddEntry(JsonKeyEmail, _email)
				.AddEntry(JsonKeyIsActive, _isActive)
				.AddEntry(JsonKeyCountAlertNotificationsUnacknowledged, _countAlertNotificationsUnacknowledged)
				.AddEntry(JsonKeyListDeviceData, _listDeviceData);
		}

		public override void Read(IDictionary<string, JsonObject> reader)
		{
			var deserializer = new JsonDeserializer(reader);
			// Missing keys fall back to defaults: an absent user id gives 0, which IsDataValid
			// treats as invalid, and an absent email gives null. The device list is written into
			// the field through an out parameter, so the ListDeviceData setter's cap of 16 is not
			// applied on this path.
			_userId = deserializer.GetInt(JsonKeyUserId, 0);
			Email = deserializer.GetString(JsonKeyEmail, null);
			_isActive = deserializer.GetBool(JsonKeyIsActive, false);
			_countAlertNotificationsUnacknowledged = deserializer.GetUShort(JsonKeyCountAlertNotificationsUnacknowledged, 0);
			deserializer.GetListWithObjects(JsonKeyListDeviceData, out _listDeviceData, null, null, true);
		}

		public override void Write(BinaryWriter writer)
		{
			// The base class writes its data before the BSON body, and Read consumes them in that
			// same order.
			base.Write(writer);
			JsonObject.WriteBson(this, writer, true, 4);
		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);
			JsonObject.ReadBson(this, reader, true);
		}

		public override string GetMonitorContent(MonitorFormat format)
		{
			var html = new HtmlWriter();
			html.TableKeyValueRecord("Version", Version);
			html.TableKeyValueRecord("User-ID", _userId);
			html.TableKeyValueRecord("Email", _email);
			html.TableKeyValueRecord("Is-Active?", _isActive);

			// The alert count row appears only when it is nonzero, and the device table only when
			// a list exists; the -1 argument is passed through unchanged.
			if (0 < _countAlertNotificationsUnacknowledged)
				html.TableKeyValueRecord("Count-Alert-Notifications-Unacknowledged", _countAlertNotificationsUnacknowledged);

			if ((null != _listDeviceData))
				html.TableKeyValueRecord("Device-Data", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listDeviceData, -1));	
			return html.ToString();
		}

		#region IEquatable (for unit tests)

		public bool Equals(FeederPushNotificationsUser other) 
		{
			// Compares the base data and every serialized field; the device list is compared
			// through ObjectUtility.Equals with its true flag.
			bool result = base.Equals(other) && _userId.Equals(other._userId) && string.Equals(_email, other._email) 
				&& _isActive.Equals(other._isActive)
				&& _countAlertNotificationsUnacknowledged.Equals(other._countAlertNotificationsUnacknowledged)
				&& ObjectUtility.Equals(_listDeviceData, other._listDeviceData, true);
			return result;
		}

		#endregion IEquatable (for unit tests)

		#region IRandomize

		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Version comes from the parameters like every other field. The list is reset to null
			// and filled only for active users, so an inactive user always ends with no devices.
			// The device count is clamped with Math.Min to MaxDeviceData.
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			_userId = RandomizeUtility.RandomInt(parameters, RandomizeUserId);
			Email = RandomizeUtility.RandomString(parameters, RandomizeEmail) + "@mivoria.com";
			_isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
			_countAlertNotificationsUnacknowledged = RandomizeUtility.RandomUShort(parameters, RandomizeCountAlertNotificationsUnacknowledged);
			_listDeviceData = null;
			if (_isActive)
				RandomizeUtility.RandomizeList<DeviceData>(ref _listDeviceData, parameters, Math.Min(MaxDeviceData, RandomizeUtility.RandomByte(parameters, RandomizeCountDeviceData)), true);
		}

		#endregion IRandomize

		public bool Add(DeviceData data)
		{
			// Rejects a null entry and rejects any entry once 16 are held, returning false with
			// nothing changed. There is no duplicate-token check, so the same token can be added
			// twice. The list is created lazily with room for 16.
			bool added = ((null != data) && (CountDeviceData < MaxDeviceData));
			if (added)
			{
				if (_listDeviceData == null)
					_listDeviceData = new List<DeviceData>(MaxDeviceData);
				_listDeviceData.Add(data);
			}
			return added;
		}

		public int RemoveInactiveDevices()
		{
			DeviceData device;
			int count = CountDeviceData;
			int removed = 0;
			// On each removal the index steps back and count shrinks, so the entry that shifted
			// into the freed slot is examined next. For example, [active, inactive, inactive,
			// active] removes positions 1 and then the former 2, returning 2. A null list gives a
			// count of 0 and no iterations.
			for (int index = 0; index < count; index++)
			{
				device = _listDeviceData[index];
				if (false == device.IsActive)
				{
					_listDeviceData.RemoveAt(index--);
					count--;
					removed++;
				}
			}
			return removed;
		}


		/// @return the number of devices updated (added or removed)
		public int UpdateDeviceDataViaDelta(FeederPushNotificationsUser dataPrev)
		{
			// A null previous instance leaves this list untouched.
			if (null == dataPrev)
				return 0;
			List<DeviceData> listDeviceDataPrev = dataPrev.ListDeviceData;
			int count = listDeviceDataPrev?.Count ?? 0;

			// With no incoming devices this list is still pruned of inactive entries, but the
			// return value is 0 regardless of how many were removed.
			if (0 == count)
			{
				RemoveInactiveDevices();
				return 0;
			}
			int updated = 0;
			int index;
			int dataCount = CountDeviceData;
			int dataInactive = 0;
			DeviceData dataActive, dataFuture;
			// Maps each current token to its entry. The indexer throws ArgumentNullException on a
			// null key, so every device held needs a non-null token. A repeated token keeps only
			// the last entry with it.
			Dictionary<string, DeviceData> dictionary = new Dictionary<string, DeviceData>(1 + 2 * dataCount);
			string token;
			List<int> listInactive = null;

			index = 0;
			for (; index < dataCount; index++)
			{
				dataActive = _listDeviceData[index];
				// Records the position now, so the entries to delete can be removed by index after
				// the matching pass. Index is set only here.
				dataActive.Index = index;
				dictionary[dataActive.Token] = dataActive;
				if (false == dataActive.IsActive)
					dataInactive++;
			}

			index = 0;
			// An incoming token not found in the dictionary is appended if active; an Add refused
			// by the cap of 16 is not counted. A matched token leaves this list's entry unchanged
			// and only queues its position when that entry is inactive. Because matched keys are
			// removed, a token repeated in the incoming list is treated as unknown the second
			// time.
			for (; index < count; index++)
			{
				dataFuture = listDeviceDataPrev[index];
				token = dataFuture.Token;

				if (false == dictionary.TryGetValue(token, out dataActive))
				{
					if ((true == dataFuture.IsActive) && Add(dataFuture))
						updated++;
				}
				else
				{
					dictionary.Remove(token);
					dataCount--;
					if (false == dataActive.IsActive)
					{
						dataInactive--;
						if (listInactive == null)
							listInactive = new List<int>();
						listInactive.Add(dataActive.Index);
					}
				}
			}
			// Inactive entries whose tokens never appeared in the incoming list are queued as
			// well. Together with the matched ones, that covers every inactive entry still keyed
			// in the dictionary.
			if (0 < dataInactive)
			{
				foreach (DeviceData data in dictionary.Values)
				{
					if (false == data.IsActive)
					{
						if (listInactive == null)
							listInactive = new List<int>();
						listInactive.Add(data.Index);
					}
				}
			}

			// The positions are sorted ascending and removed from last to first, so each RemoveAt
			// leaves the pending lower positions valid. For example, [1, 2] removes 2 and then 1;
			// removing 1 first would shift the old 2 down to 1. Devices appended above sit past
			// every recorded position, so they are unaffected. Trace: current [A active, B
			// inactive, C inactive] and incoming [B, D active] queue 1 for B, append D, queue 2
			// for C, and leave [A, D] with a result of 3.
			int inactiveUpdated = listInactive?.Count ?? 0;
			if (0 < inactiveUpdated)
			{
				updated += inactiveUpdated;
				if (1 < inactiveUpdated)
				{
					listInactive.Sort();
				}
				index = inactiveUpdated - 1;
				for (; index >= 0; index--)
				{
					_listDeviceData.RemoveAt(listInactive[index]);
				}
			}
			return updated;
		}

		/// <summary>
		/// Holds one device's token, OS type, active flag, change date and registration date, plus
		/// an in-memory Index used only during the merge in the outer class.
		/// </summary>
		[DataContract]
		public class DeviceData : BaseVersionedData, IEquatable<DeviceData>, IIsActive, IRandomize
		{
			public const byte CurrentVersionValue = 1;
			public new const string ClassName = "DeviceData";
			public const string RandomizeVersionKey = "DeviceData.Version";
			public const string RandomizeChangeDateKey = "DeviceData.ChangeDate";
			public const string RandomzieIsActiveKey = "DeviceData.IsActive";
			public const string RandomizeOSTypeKey = "DeviceData.OSType";
			public const string RandomizeRegistrationDateKey = "DeviceData.RegistrationDate";
			public const string RandomizeTokenKey = "DeviceData.Token";

			/// <summary>
			/// These keys live in each device's own dictionary, so they may repeat the outer
			/// class's keys.
			/// </summary>
			private const string JsonKeyIsActive = "A";
			private const string JsonKeyChangeDate = "CD";
			private const string JsonKeyOSType = "OS";
			private const string JsonKeyRegistrationDate = "RD";
			private const string JsonKeyToken = "T";

			private AvailableOperatingSystemType _osType;
			private bool _isActive;
			private DateTime _changeDate;
			private DateTime _registrationDate;
			private string _token;

			[DataMember]
			public DateTime ChangeDate
			{
				get
				{
					return _changeDate;
				}
				set
				{
					_changeDate = value;
				}
			}

			[DataMember]
			public bool IsActive
			{
                get
                {
                    return _isActive;
                }
                set
                {
					_isActive = value;
                }
			}

			[DataMember]
			public AvailableOperatingSystemType OSType
			{
				get
				{
					return _osType;
				}
				set
				{
					_osType = value;
				}
			}

			[DataMember]
			public DateTime RegistrationDate
			{
				get
				{
					return _registrationDate;
				}
				set
				{
					_registrationDate = value;
				}
			}

			[DataMember]
			public string Token
			{
				get
				{
					return _token;
				}
				set
				{
					// Uses the same 255 limit as Email but without the NullIsOk option. The token
					// is the matching key in UpdateDeviceDataViaDelta.
					ConfigParameter.SetMember(ref _token, value, 255, RandomizeTokenKey);
				}
			}

			/// <summary>
			/// Not a DataMember and not written by Write, so it is never persisted and is
			/// meaningful only during a merge.
			/// </summary>
			internal int Index
			{
				get;
				set;
			}

			#region From BaseVersionedData

			public override byte CurrentVersion
			{
				get
				{
					return CurrentVersionValue;
				}
			}

			public override int DictionaryCapacity
			{
				get
				{
					return 7;
				}
			}

			#endregion From BaseVersionedData

			public DeviceData()
			{
			}

			/// @param data the feeder data base data object
			public DeviceData(PushNotificationsUser data)
			{
				// A device counts as active only when StatusTypeId is 0. The OS id is cast
				// straight to the enum, so the numeric values on both sides must line up.
				Token = data.DeviceToken;
				_isActive = (0 == data.StatusTypeId);
				_osType = (AvailableOperatingSystemType)data.OperatingSystemTypeId;
				_changeDate = data.ChangeDate;
				_registrationDate = data.RegistrationDate;
			}

			public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
			{
				return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
			}

			static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
			static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 0, 100);
			static readonly RandomizeParameter RandomizeOSType = new RandomizeParameter(RandomizeOSTypeKey, (byte)AvailableOperatingSystemType.iOs, (byte)AvailableOperatingSystemType.iOs, (byte)AvailableOperatingSystemType.Android);
			static readonly RandomizeParameter RandomizeRegistrationDate = new RandomizeParameter(RandomizeRegistrationDateKey, 0, 100);
			static readonly RandomizeParameter RandomizeToken = new EnglishStringRandomizeParameter(RandomizeTokenKey, RandomizeStringCase.Mix, 64);
			static readonly RandomizeParameter RandomizeIsActive = new BooleanRandomizeParameter(RandomizeIsActiveKey);

			public override void Write(IDictionary<string, JsonObject> writer)
			{
				// The OS type is stored as a byte, and Read turns it back with GetByte plus a
				// cast.
				new JsonSerializationBuilder(writer)
					.AddEntry(JsonKeyChangeDate, _changeDate)
					.AddEntry(JsonKeyToken, _token)
					.AddEntry(JsonKeyIsActive, _isActive)
					.AddEntry(JsonKeyOSType, (byte)_osType)
					.AddEntry(JsonKeyRegistrationDate, _registrationDate);

			}

			public override void Read(IDictionary<string, JsonObject> reader)
			{
				var deserializer = new JsonDeserializer(reader);
				// Absent dates become default(DateTime), an absent OS type becomes enum value 0
				// and an absent token becomes null through the Token setter.
				_changeDate = deserializer.GetDateTime(JsonKeyChangeDate, default(DateTime));
				Token = deserializer.GetString(JsonKeyToken, null);
				_isActive = deserializer.GetBool(JsonKeyIsActive, false);
				_osType = (AvailableOperatingSystemType)deserializer.GetByte(JsonKeyOSType, 0);
				_registrationDate = deserializer.GetDateTime(JsonKeyRegistrationDate, default(DateTime));
			}

			public override void Write(BinaryWriter writer)
			{
				// Same layout as the outer class: the base data first, then the BSON body.
				base.Write(writer);
				JsonObject.WriteBson(this, writer, true, 4);
			}

			public override void Read(BinaryReader reader)
			{
				base.Read(reader);
				JsonObject.ReadBson(this, reader, true);
			}
			
			public override string GetMonitorHeader(MonitorFormat format)
			{
				var html = new HtmlWriter();
				// The column order here must match the cell order in GetMonitorContent. The table
				// is opened here but not closed.
				html.Table().Tr()
					.Th("Version")
					.Th("Token")
					.Th("OS-Type")
					.Th("Is-Active")
					.Th("Change-Date (UTC)")
					.Th("Registration-Date (UTC)")
					.TrEnd();
				return html.ToString();
			}

			public override string GetMonitorContent(MonitorFormat format)
			{
				var html = new HtmlWriter();
				html.Tr()
					.Td(Version)
					.Td(_token)
					.Td(_osType)
					.Td(_isActive)
					.Td(DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.YMDHmsFZ))
					.Td(DateTimeUtility.GetString(_registrationDate, DateTimeUtility.Format.YMDHmsFZ))
					.TrEnd();
				return html.ToString();
			}

			#region IEquatable (for unit tests)

			public bool Equals(DeviceData other)
			{
				// Index is left out of the comparison, so two entries differing only in merge
				// position compare equal.
				bool result = base.Equals(other) && string.Equals(_token, other._token) &&
					_osType.Equals(other._osType) && _isActive.Equals(other._isActive) && _changeDate.Equals(other._changeDate) &&
					_registrationDate.Equals(other._registrationDate);
				return result;
			}

			#endregion IEquatable (for unit tests)

			#region IRandomize

			public void Randomize(IDictionary<string, RandomizeParameter> parameters)
			{
				Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
				Token = RandomizeUtility.RandomString(parameters, RandomizeToken);
				_osType = (AvailableOperatingSystemType)RandomizeUtility.RandomByte(parameters, RandomizeOSType);
				_isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
				_changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
				_registrationDate = RandomizeUtility.RandomDateTime(parameters, RandomizeRegistrationDate);
			}

			#endregion IRandomize
			

			/// <summary>
			/// Updates the data field from the incoming data obj
			/// </summary>
			/// <param name="data"></param>
			public void Update(DeviceData data)
			{
				// Copies the version and every serialized field, with the token going through its
				// setter; Index is not copied.
				Version = data.Version;
				Token = data.Token;
				_osType = data._osType;
				_isActive = data._isActive;
				_changeDate = data._changeDate;
				_registrationDate = data._registrationDate;
			}
		}

		/// <summary>
		/// Used for the monitor, provides the full device data combined with the containing Users's information
		/// </summary>
		public class DeviceDataFull : DeviceData
		{
			/// <summary>
			/// the email of the containing user
			/// </summary>
			public string Email
			{
				// These plain auto-properties are neither DataMembers nor written by the inherited
				// Write, so they exist only in memory.
				get;
				set;
			}

			/// <summary>
			/// active user? the active flag for the user, not the device
			/// </summary>
			public bool IsActiveUser
			{
				get;
				set;
			}

			/// <summary>
			/// the user id
			/// </summary>
			public int UserId
			{
				get;
				set;
			}

			public DeviceDataFull()
			{
			}
		}
	}
}
