/*
 * Holds one feeder contact (id, email and SMS email, language, notification bit flags, active
 * state, optional user id and voice call number) and converts it between an EF Contact row, a
 * versioned binary stream, a short-key JSON dictionary, an HTML monitor table and random test
 * data. The Version value kept by the base class drives the binary and random paths. Up to version
 * 3, fields follow a fixed binary layout that grows per version, and above 3 the whole record goes
 * through BSON. Randomize picks a version first and fills only the fields that version carries, so
 * random objects survive a write and read round trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;


namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [DataContract]
	// ReSharper disable once RedundantExtendsListEntry
    public class FeederContact : BaseVersionedData, IDataValidator, IEquatable<FeederContact>, IIsActive, IKey, IName, IRandomize
    {
        /// <summary>
        /// Highest layout version. Version 5 is the first with a random user id, and version 6 is
        /// the first with a random voice call number.
        /// </summary>
        public const byte CurrentVersionValue = 6;
        public const string ClassName = "FeederContact";
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeIsActiveKey = ClassName + ".IsActive";
        public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
        public const string RandomizeEmailKey = ClassName + ".Email";
        public const string RandomizeEmailSMSKey = ClassName + ".EmailSMS";
        public const string RandomizeHasUserIdKey = ClassName + ".HasUserId";
        public const string RandomizeIdKey = ClassName + ".Id";
        public const string RandomizeLanguageIdKey = ClassName + ".LanguageId";
        public const string RandomizeNotificationBitFlagsKey = ClassName + ".NotificationBitFlags";
        public const string RandomizeUserIdKey = ClassName + ".UserId";
        public const string RandomizeVoiceCallNumberKey = ClassName + ".VoiceCallNumber";
        /// <summary>
        /// Short keys used by the JSON Write and Read pair; renaming one breaks reading of records
        /// already stored under the old key.
        /// </summary>
        private const string JsonKeyChangeDate = "CD";
        private const string JsonKeyEmail = "E";
        private const string JsonKeyEmailSMS = "ES";
        private const string JsonKeyId = "ID";
        private const string JsonKeyIsActive = "A";
        private const string JsonKeyLanguageId = "LI";
        private const string JsonKeyNotificationBitFlags = "NB";
        private const string JsonKeyUserId = "U";
        private const string JsonKeyVoiceCall = "V";
        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeIsActive =
            new BooleanRandomizeParameter(RandomizeIsActiveKey);
        private static readonly RandomizeParameter RandomizeChangeDate =
            new RandomizeParameter(RandomizeChangeDateKey, 0, 100);
        private static readonly RandomizeParameter RandomizeEmail =
            new EnglishStringRandomizeParameter(RandomizeEmailKey, RandomizeStringCase.CamelCase, 8, 16);
        private static readonly RandomizeParameter RandomizeEmailSMS =
            new EnglishStringRandomizeParameter(RandomizeEmailSMSKey, RandomizeStringCase.CamelCase, 8, 16);
        private static readonly RandomizeParameter RandomizeHasUserId =
            new BooleanRandomizeParameter(RandomizeHasUserIdKey);
        private static readonly RandomizeParameter RandomizeId =
            new RandomizeParameter(RandomizeIdKey, 1, 10);
        /// <summary>
        /// The only candidate value is 0, so random contacts always get language 0.
        /// </summary>
        private static readonly RandomizeParameter RandomizeLanguageId =
            new RandomizeParameter(RandomizeLanguageIdKey, new long[] { 0 });
        /// <summary>
        /// Candidates are every AvailableNotificationBitFlag value, plus each value whose name does
        /// not start with "Email" with bit 1 also set. This mixes single flags with non-email flags
        /// combined with bit 1.
        /// </summary>
        private static readonly RandomizeParameter RandomizeNotificationBitFlags =
            new RandomizeParameter(RandomizeNotificationBitFlagsKey,
                Enum.GetValues(typeof(AvailableNotificationBitFlag)).Cast<AvailableNotificationBitFlag>()
                    .Select(e => (long) (int) e)
                .Concat(Enum.GetValues(typeof(AvailableNotificationBitFlag)).Cast<AvailableNotificationBitFlag>()
                    .Where(e => !e.ToString().StartsWith("Email")).Select(e => (long) ((int) e | 1)))
                .ToArray());
        private static readonly RandomizeParameter RandomizeUserId =
            new RandomizeParameter(RandomizeUserIdKey, 1, 10000);
        private static readonly RandomizeParameter RandomizeVoiceCallNumber =
            new NumericStringRandomizeParameter(RandomizeVoiceCallNumberKey, 10);

        private bool _isActive;
        private byte _languageId;
        private byte _notificationBitFlags;
        private DateTime _changeDate;
        private int _id;
        private int? _userId;
        private string _email;
        private string _emailSMS;
        private string _voiceCallNumber;

        [DataMember]
		public DateTime ChangeDate
        {
            get => _changeDate;
	        set => _changeDate = value;
		}

        [DataMember]
		public string Email
        {
            get => _email;
	        // Goes through ConfigParameter.SetMember with 255 and the randomize key, unlike the
	        // plain fields. EmailSMS and VoiceCallNumber below also pass NullAllowed, while Email
	        // does not.
	        set => ConfigParameter.SetMember(ref _email, value, 255, RandomizeEmailKey);
		}

        [DataMember]
		public string EmailSMS
        {
            get => _emailSMS;
	        set => ConfigParameter.SetMember(ref _emailSMS, value, 255, RandomizeEmailSMSKey, ConfigParameter.SetMemberOptions.NullAllowed);
		}

        [DataMember]
		public int Id
        {
            get => _id;
	        set => _id = value;
		}

        [DataMember]
		public byte LanguageId
        {
            get => _languageId;
	        set => _languageId = value;
		}

        [DataMember]
		public byte NotificationBitFlags
        {
            get => _notificationBitFlags;
	        set => _notificationBitFlags = value;
		}

        [DataMember]
		public int? UserId
        {
            get => _userId;
	        set => _userId = value;
		}
        [DataMember]
        public string VoiceCallNumber
        {
            get => _voiceCallNumber;
            set => ConfigParameter.SetMember(ref _voiceCallNumber, value, 255, RandomizeVoiceCallNumberKey, ConfigParameter.SetMemberOptions.NullAllowed);
        }

        public override byte CurrentVersion => CurrentVersionValue;

        public override int DictionaryCapacity => 17;

        #region IIsActive

		[DataMember]
		public bool IsActive
        {
            get => _isActive;
	        set => _isActive = value;
		}

		#endregion

		#region IKey

		/// <summary>
		/// The key is the boxed id, so two contacts with the same id share a key even if other
		/// fields differ.
		/// </summary>
		public object Key => _id;

        #endregion

        #region IName

        /// <summary>
        /// Falls back to the SMS email when the main email is null; it is null only when both are
        /// null.
        /// </summary>
        public string Name => _email ?? _emailSMS;

        #endregion

        public FeederContact()
        {
        }

        public FeederContact(int id)
        {
            _id = id;
        }

        /// <summary>
        /// A null flag byte becomes 0, meaning no notification flags set.
        /// </summary>
        public FeederContact(int id, string email, byte? notificationBitFlags)
        {
            _id = id;
            _email = email;
            _notificationBitFlags = notificationBitFlags ?? 0;
        }

        /// <summary>
        /// A StatusTypeId of 0 marks the contact active; any other status makes it inactive. Email,
        /// EmailSMS and VoiceCallNumber pass through their property setters, while the other fields
        /// are copied directly. Null language or flag values become 0.
        /// </summary>
        public FeederContact(DataObjectsEF.Contact data)
        {
            _id = data.Id;
            _isActive = data.StatusTypeId == 0;
            Email = data.Email;
            EmailSMS = data.SmsEmail;
            _languageId = data.LanguageId ?? 0;
            _notificationBitFlags = data.NotificationBitFlags ?? 0;
            _changeDate = data.ChangeDate;
            _userId = data.UserId;
	        VoiceCallNumber = data.VoiceCallNumber;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public bool IsDataValid()
        {
            // The id must be positive in every case. An inactive contact needs nothing more, so id
            // 5, inactive, with a null email is valid. An active contact also needs a non-empty
            // email and a change date other than DateTime.MinValue.
            return 0 < _id && (!_isActive || (!string.IsNullOrEmpty(_email) && !_changeDate.Equals(DateTime.MinValue)));
        }

        #region BaseVersionedData

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var jsonWriterHelper = new JsonSerializationBuilder(writer);
            // Every field is written, including null strings and a null user id. Read below
            // expects each key.
            jsonWriterHelper.AddEntry(JsonKeyChangeDate, _changeDate)
                .AddEntry(JsonKeyEmail, _email).AddEntry(JsonKeyEmailSMS, _emailSMS).AddEntry(JsonKeyId, _id).AddEntry(JsonKeyIsActive, _isActive)
                .AddEntry(JsonKeyLanguageId, _languageId).AddEntry(JsonKeyNotificationBitFlags, _notificationBitFlags)
                .AddEntry(JsonKeyUserId, _userId).AddEntry(JsonKeyVoiceCall, _voiceCallNumber);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var jsonReaderHelper = new JsonDeserializer(reader);
            _changeDate = jsonReaderHelper.GetDateTime(JsonKeyChangeDate);
            _email = jsonReaderHelper.GetString(JsonKeyEmail);
            _emailSMS = jsonReaderHelper.GetString(JsonKeyEmailSMS);
            _id = jsonReaderHelper.GetInt(JsonKeyId);
            _isActive = jsonReaderHelper.GetBool(JsonKeyIsActive);
            _languageId = jsonReaderHelper.GetByte(JsonKeyLanguageId);
            _notificationBitFlags = jsonReaderHelper.GetByte(JsonKeyNotificationBitFlags);
            _userId = jsonReaderHelper.GetIntNullable(JsonKeyUserId);
            // VoiceCallNumber is set through its setter, while all other fields are assigned
            // directly.
            VoiceCallNumber = jsonReaderHelper.GetString(JsonKeyVoiceCall);
        }

        public override void Write(BinaryWriter writer)
        {
            // Base
            base.Write(writer);
            // Version
            var version = Version;
            // Version 4 and later hand the whole object to BSON and skip the fixed layout. User id
            // and voice call number exist only in this path, because the fixed layout never stores
            // them.
            if (3 < version) // Bson Serialization
            {
                JsonObject.WriteBson(this, writer, true, 4);
                return;
            }
            // The fixed layout is: id, email, language, flags and change date, then the SMS email
            // from version 2 and the active flag from version 3, then an end-of-record mark. Read
            // must follow this exact order.
            writer.Write(_id);
            BinaryFileUtility.WriteVarString1(writer, _email);
            writer.Write(_languageId);
            writer.Write(_notificationBitFlags);
            BinaryFileUtility.WriteDateTime(writer, _changeDate);
            if (1 < version)
            {
                BinaryFileUtility.WriteVarString1(writer, _emailSMS);
                if (2 < version)
                {
                    writer.Write(_isActive);
                }
            }
            // End
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            // Base
            base.Read(reader);
            // Version
            var version = Version;
            // Must match the branch in Write, because both branches depend on the same Version
            // value that base.Read has just restored.
            if (3 < version) // Bson Serialization
            {
                JsonObject.ReadBson(this, reader, true);
                return;
            }
            _id = reader.ReadInt32();
            BinaryFileUtility.ReadVarString1(reader, ref _email);
            _languageId = reader.ReadByte();
            _notificationBitFlags = reader.ReadByte();
            BinaryFileUtility.ReadDateTime(reader, ref _changeDate);
            // Fields absent from older layouts are reset first. A version 1 record therefore reads
            // as active with no SMS email and no user id, instead of keeping values from an
            // earlier use of this object.
            _emailSMS = null; // Default
            _isActive = true; // Default
            _userId = null; // Default
            if (1 < version)
            {
                BinaryFileUtility.ReadVarString1(reader, ref _emailSMS);
                if (2 < version)
                {
                    _isActive = reader.ReadBoolean();
                }
            }
            // End
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion

		#region MonitorQuery

		public override string GetMonitorContent(MonitorFormat format)
        {
            var monitor = new HtmlWriter();
            monitor.TableKeyValueRecord("Version", Version);
            monitor.TableKeyValueRecord(JsonKeyId, _id);
			if (_userId != null)
			{
				// The user id becomes a link to the push notifications user job's monitor page,
				// and the row is left out when no user is linked.
				monitor.TableKeyValueRecord("User-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederPushNotificationsUserJob.Instance, (long)_userId));
            }
            // A null SMS email is shown as a non-breaking space entity, so the table cell is not
            // empty.
            monitor
				.TableKeyValueRecord("Email", _email)
				.TableKeyValueRecord("Email-SMS", _emailSMS ?? "&nbsp;")
				.TableKeyValueRecord("Language", (AvailableLanguage) _languageId)
				.TableKeyValueRecord("Notification-Bit-Flags", EnumerationUtility.GetBitFlagsString<AvailableNotificationBitFlag>(_notificationBitFlags))
				.TableKeyValueRecord("Is-Active?", _isActive)
				.TableKeyValueRecord("Notification-Bit-Flags", EnumerationUtility.GetBitFlagsString<AvailableNotificationBitFlag>(_notificationBitFlags));
			if (!string.IsNullOrEmpty(_voiceCallNumber))
			{
				monitor.TableKeyValueRecord("Voice-Call-Number", _voiceCallNumber);
			}
			// The change date is formatted as an ISO date-time with hours, minutes and seconds and
			// labeled as UTC; the value itself is not converted here.
			return monitor.TableKeyValueRecord("Change-Date (UTC)", DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.IsoDateTimeHms)).ToString();
        }

        #endregion

        #region IEquatable<FeederContact>

        public bool Equals(FeederContact other)
        {
            // Compares the base part and then every field of this class. Null strings are equal
            // only to null, and a null user id is equal only to null.
            var result = base.Equals(other) && _languageId.Equals(other._languageId) &&
                         _notificationBitFlags.Equals(other._notificationBitFlags) &&
                         _changeDate.Equals(other._changeDate) && _id.Equals(other._id) &&
                         string.Equals(_email, other._email) && string.Equals(_emailSMS, other._emailSMS) &&
                         _isActive.Equals(other._isActive) && _userId.Equals(other._userId) &&
                         string.Equals(_voiceCallNumber, other._voiceCallNumber);
            return result;
        }

        #endregion

        #region IRandomize

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version is drawn first, because the branches below add fields in the same
            // version steps as the binary layout. For example, version 4 gets an SMS email and a
            // random active flag but no user id and no voice number.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _languageId = RandomizeUtility.RandomByte(parameters, RandomizeLanguageId);
            _notificationBitFlags = RandomizeUtility.RandomByte(parameters, RandomizeNotificationBitFlags);
            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            Email = RandomizeUtility.RandomString(parameters, RandomizeEmail) + ".test@mail.example";
            // These defaults clear the values from any earlier Randomize call on the same object
            // before the version checks decide what to fill.
            _isActive = true; // Default
            EmailSMS = null; // Default
            _userId = null; // Default
            VoiceCallNumber = null; // Default
            var version = Version;
            if (1 < version)
            {
                EmailSMS = RandomizeUtility.RandomString(parameters, RandomizeEmailSMS) + ".sms@mail.example";
                if (2 < version)
                {
                    _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
                    if (4 < version)
                    {
                        // From version 5 on, a separate coin flip decides whether a user id is
                        // present at all.
                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasUserId))
                        {
                            _userId = RandomizeUtility.RandomInt(parameters, RandomizeUserId);
                        }
                        // A voice call number is drawn only from version 6 on, and only when bit
                        // 128 of the flags just drawn is set. For example, flags 129 give a
                        // number, while flags 1 leave it null.
                        if (5 < version && 0 < (_notificationBitFlags & 128))
                        {
                            VoiceCallNumber = RandomizeUtility.RandomString(parameters, RandomizeVoiceCallNumber);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
