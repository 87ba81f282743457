/*
 * Holds one synthetic location group: its id, division, name, active flag, change date, a sorted
 * map of synthetic location ids, a list of (object type, object id) items and a network type. It
 * is filled from a SyntheticLocationGroup entity, from keyed JSON, or from binary whose layout
 * depends on Version. For binary, Version above 3 uses protobuf, 3 uses BSON, and 1 or 2 use
 * hand-written fields. It also renders the group as an HTML monitor table, and its targeting
 * methods answer location and network-type queries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Web;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
	[ProtoContract]
	[DataContract]
	public class FeederSyntheticLocationGroup: BaseVersionedDataAutoMember, IDataValidator, IEquatable<FeederSyntheticLocationGroup>, IIsActive, IKey, IName, IRandomize
	{
		/// <summary>
		/// Binary Write and Read pick their layout from Version; the AutoMember attributes tie
		/// ListGroupItems to version 4 and SyntheticNetworkType to version 5.
		/// </summary>
		public const byte CurrentVersionValue = 5;

		public const string ClassName = "FeederSyntheticLocationGroup";
		
		#region Json Keys
		
		/// <summary>
		/// Write(IDictionary) and Read(IDictionary) both use these short keys, so renaming one
		/// makes stored JSON unreadable under the new key.
		/// </summary>
		private const string JsonKeyChangeDate = "CD";
		private const string JsonKeyDivisionId = "DI";
		private const string JsonKeyId = "ID";
		private const string JsonKeyIsActive = "A";
		private const string JsonKeyName = "N";
		private const string JsonKeyDictionarySyntheticLocationIds = "DL";
		private const string JsonKeyListGroupItems = "GI";
		
		#endregion

		private bool _isActive;
		private DateTime _changeDate;
		private int _id;
		private int _divisionId;
		private string _name;
		/// <summary>
		/// Keys are the synthetic location ids and values are the targeting flags; being sorted,
		/// NodeIds and the binary writer see ids in ascending order.
		/// </summary>
		private SortedDictionary<short, bool> _dictionarySyntheticLocationIds;
		private List<(AvailableObjectType ObjectType, long ObjectId)> _listGroupItems;

		#region Properties
		
		[AutoMember(RndHasValuePercentage = 100)]
		[ProtoMember(1)]
		[DataMember]
		public DateTime ChangeDate
		{
			get => _changeDate;
			set => _changeDate = value;
		}

		/// <summary>
		/// Both counts treat a null collection as 0, because the Read methods can leave either
		/// field null.
		/// </summary>
		public int CountGroupItems => _listGroupItems?.Count ?? 0;

		public int CountSyntheticLocationIds => _dictionarySyntheticLocationIds?.Count ?? 0;

		[AutoMember]
		[ProtoMember(2)]
		[DataMember]
		public int DivisionId
		{
			get => _divisionId;
			set => _divisionId = value;
		}

		[AutoMember(RndMinValue = 1)]
		[ProtoMember(3)]
		[DataMember]
		public int Id
		{
			get => _id;
			set => _id = value;
		}

		[AutoMember(RndHasValuePercentage = 100)]
		[ProtoMember(4)]
		[DataMember]
		public string Name
		{
			get => _name;
			// The flags passed depend on _id: with _id 0 no options are passed, otherwise REQUIRED
			// and REQUIRED_ERROR, so whether Id is set before Name changes the call.
			set => ConfigParameter.SetMember(ref _name, value, 128, ClassName + ".Name", _id == 0 ? ConfigParameter.SetMemberOptions.NONE : ConfigParameter.SetMemberOptions.REQUIRED | ConfigParameter.SetMemberOptions.REQUIRED_ERROR);
		}

		[AutoMember]
		[ProtoMember(5)]
		[DataMember]
		public bool IsActive
		{
			get => _isActive;
			set => _isActive = value;
		}

		[AutoMember(Version = 4, RndHasValuePercentage = 100)]
		[ProtoMember(6)]
		[AutoMember(RndName = "$Value$Item1", RndDoubleValues = new double[] { (double)AvailableObjectType.Switch, (double)AvailableObjectType.OLT, (double)AvailableObjectType.VirtualSwitch, (double)AvailableObjectType.VirtualDevice })]
		[DataMember]
		public List<(AvailableObjectType ObjectType, long ObjectId)> ListGroupItems
		{
			get => _listGroupItems;
			set => _listGroupItems = value;
		}

		[AutoMember(Version = 5)]
		[ProtoMember(7)]
		public AvailableSyntheticNetworkType SyntheticNetworkType { get; set; }

		public SortedDictionary<short, bool> DictionarySyntheticLocationIds
		{
			get => _dictionarySyntheticLocationIds;
			set => _dictionarySyntheticLocationIds = value;
		}
		
		/// <summary>
		/// Returns a new ascending array of the location ids, or null when the dictionary is null.
		/// </summary>
		public short[] NodeIds => _dictionarySyntheticLocationIds?.Keys?.ToArray();

		public override byte CurrentVersion => CurrentVersionValue;

		public override int DictionaryCapacity => 13;

		public object Key => _id;
		
		#endregion
		
		#region Construction
		
		/// <summary>
		/// Both collections start empty, so counts and AddSyntheticLocationGroupItemObject work on
		/// a new instance.
		/// </summary>
		public FeederSyntheticLocationGroup(): base()
		{
			_listGroupItems = new List<(AvailableObjectType ObjectType, long ObjectId)>();
			_dictionarySyntheticLocationIds = new SortedDictionary<short, bool>();
		}
		
		/// <summary>
		/// A null DivisionId becomes 0, and the group is active only when StatusTypeId equals
		/// Active; the entity fills neither collection.
		/// </summary>
		public FeederSyntheticLocationGroup(SyntheticLocationGroup data): this()
		{
			_id = data.Id;
			_divisionId = data.DivisionId.GetValueOrDefault();
			_name = data.Name;
			_changeDate = data.ChangeDate;
			_isActive = data.StatusTypeId == (int)AvailableStatusType.Active;
			SyntheticNetworkType = (AvailableSyntheticNetworkType)data.SyntheticNetworkTypeId;
		}
		
		#endregion
		
		#region Methods - Version Parameters

		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) => GetVersionParameters<FeederSyntheticLocationGroup>(version, parameters);

		#endregion

		#region Methods - Interface Implementations
		
		/// <summary>
		/// An inactive group needs only a positive id, while an active one also needs a non-empty
		/// name and a ChangeDate other than MinValue; for example, id 7, inactive, null name is
		/// valid.
		/// </summary>
		public bool IsDataValid() => 0 < _id && (!_isActive || (!string.IsNullOrEmpty(_name) && !_changeDate.Equals(DateTime.MinValue)));
		
		#endregion
		
		#region Methods - JSON
		
		public override void Write(IDictionary<string, JsonObject> writer)
		{
			var builder = new JsonSerializationBuilder(writer);
			builder
				.AddEntry(JsonKeyChangeDate, _changeDate, default)
				.AddEntry(JsonKeyDivisionId, _divisionId, default)
				.AddEntry(JsonKeyId, _id, default)
				.AddEntry(JsonKeyIsActive, _isActive, default)
				.AddEntry(JsonKeyName, _name, default)
				.AddEntryAsList(JsonKeyDictionarySyntheticLocationIds, _dictionarySyntheticLocationIds, default)
				.AddEntryForce(JsonKeyListGroupItems, ListGroupItems)
			;
		}
		
		public override void Read(IDictionary<string, JsonObject> reader)
		{
			var deserializer = new JsonDeserializer(reader);
			_changeDate = deserializer.GetDateTime(JsonKeyChangeDate, default);
			_divisionId = deserializer.GetInt(JsonKeyDivisionId, default);
			_id = deserializer.GetInt(JsonKeyId, default);
			_isActive = deserializer.GetBool(JsonKeyIsActive, default);
			_name = deserializer.GetString(JsonKeyName, default);
			
			// The dictionary stays null when the DL key is missing or not an array, unlike the
			// item list below, which is only cleared.
			_dictionarySyntheticLocationIds = default;
			if(reader.TryGetValue(JsonKeyDictionarySyntheticLocationIds, out var jsonObjectDictionary) && jsonObjectDictionary.IsArray)
			{
				var locationIdSlots = jsonObjectDictionary.ArrayObject;
#pragma warning disable 8631
				if(locationIdSlots != null)
#pragma warning restore 8631
				{
					var count = locationIdSlots.Count;
					_dictionarySyntheticLocationIds = new SortedDictionary<short, bool>();
					// Slots alternate id and flag, so [3, true, 9, false] becomes {3: true, 9:
					// false}; the id is cast to short.
					for(int i = 0; i < count; i += 2)
					{
						_dictionarySyntheticLocationIds[(short)locationIdSlots[i].IntegerObject] = locationIdSlots[i + 1].BooleanObject;
					}
				}
			}
			
			// Without a GI array the existing list stays, emptied; with one it is replaced by a
			// new list.
			_listGroupItems?.Clear();
			if(reader.TryGetValue(JsonKeyListGroupItems, out jsonObjectDictionary) && jsonObjectDictionary.IsArray)
			{
				var groupItemSlots = jsonObjectDictionary.ArrayObject;
#pragma warning disable 8631
				if(groupItemSlots != null)
#pragma warning restore 8631
				{
					var count = groupItemSlots.Count;
					_listGroupItems = new List<(AvailableObjectType ObjectType, long ObjectId)>(count);
					for(int i = 0; i < count; i+=2)
					{
						// Slots alternate type and id, so [2, 1500] adds the pair (type 2, id
						// 1500).
						_listGroupItems.Add(((AvailableObjectType)groupItemSlots[i].IntegerObject, groupItemSlots[i+1].IntegerObject));
					}
				}
			}
		}
		
		#endregion

		#region Methods - Binary
		
		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			var version = Version;
			// Versions 4 and 5 take the protobuf path, version 3 the BSON path, and versions 1 and
			// 2 fall through to the field-by-field layout below.
			if(3 < version)
			{
				WriteProtoBuf(writer, false, true);
				return;
			}

			if(2 < version)
			{
				JsonObject.WriteBson(this, writer, true, 4);
				return;
			}

			writer.Write(_id);
			writer.Write(_divisionId);
			writer.WriteVarString1(_name);
			writer.Write(_isActive);
			writer.WriteDateTime(_changeDate);
			int count;
			if(version > 1)
			{
				// The count field is a short for version 2 and a byte for version 1; with 300 ids,
				// version 1 writes 255 and only the 255 lowest ids. Only keys are written, never
				// the flags.
				count = Math.Min(short.MaxValue, CountSyntheticLocationIds);
				writer.Write((short)count);
			}
			else
			{
				count = Math.Min(byte.MaxValue, CountSyntheticLocationIds);
				writer.Write((byte)count);
			}
			if(0 < count)
			{
				var countSyntheticLocationIds = 0;
				foreach(var syntheticLocationId in _dictionarySyntheticLocationIds.Keys)
				{
					writer.Write(syntheticLocationId);
					if(++countSyntheticLocationIds >= count)
					{
						break;
					}
				}
			}
			// Read expects this marker after the last id through ReadEndOfRecord.
			writer.WriteEndOfRecord();
		}
		
		public override void Read(BinaryReader reader)
		{
			base.Read(reader);
			var version = Version;
			if(3 < version)
			{
				ReadProtoBuf(reader, false, true);
				return;
			}
			
			// Set to null before the BSON and field-by-field paths; the field-by-field layout
			// carries no items, so the list stays null there.
			ListGroupItems = default;
			if(2 < version)
			{
				JsonObject.ReadBson(this, reader, true);
				return;
			}
			
			_id = reader.ReadInt32();
			_divisionId = reader.ReadInt32();
			reader.ReadVarString1(ref _name);
			_isActive = reader.ReadBoolean();
			reader.ReadDateTime(ref _changeDate);
			// Clearing drops ids from any earlier read; a null dictionary is created only when the
			// count is positive.
			_dictionarySyntheticLocationIds?.Clear();
			// The count width matches Write: a short for version 2, a byte for version 1.
			var count = version > 1 ? reader.ReadInt16() : reader.ReadByte();
			if(0 < count)
			{
				if(_dictionarySyntheticLocationIds == default)
				{
					_dictionarySyntheticLocationIds = new SortedDictionary<short, bool>();
				}
				for(int i = 0; i < count; ++i)
				{
					// Only ids are stored in this layout, so every id read back is flagged true.
					_dictionarySyntheticLocationIds[reader.ReadInt16()] = true;
				}
			}
			reader.ReadEndOfRecord();
		}
		#endregion
		
		#region Methods - Monitor

		/// <summary>
		/// A nonpositive division id shows a blank cell; otherwise the anchor uses
		/// FeederDivisionJob.Instance, or ReportFeederDivisionJob.Instance when that is null.
		/// </summary>
		public override string GetMonitorContent(MonitorFormat format)
		{
			var html = new HtmlWriter();
			var feederSyntheticLocationJob = FeederSyntheticLocationJob.Instance;
			html.TableKeyValueRecord("Version", Version);
			html.TableKeyValueRecord(JsonKeyId, _id);
			html.TableKeyValueRecord("Division-ID", _divisionId <= 0 ? "&nbsp;" : MonitorQuerySingleton.GetMonitorAnchor((IMonitorQuery)FeederDivisionJob.Instance ?? ReportFeederDivisionJob.Instance, _divisionId));
			html.TableKeyValueRecord("Name", _name);
			html.TableKeyValueRecord("Is-Active?", _isActive);
			html.TableKeyValueRecord("Change-Date (UTC)", _changeDate.GetString(DateTimeUtility.Format.DateMinimal));
			html.TableKeyValueRecord("Synthetic-Network-Type", SyntheticNetworkType);
			var countSyntheticLocationIds = CountSyntheticLocationIds;
			var index = 0;
			if(0 < countSyntheticLocationIds)
			{
				html.Tr().Td($"Synthetic-Location-IDs ({countSyntheticLocationIds})").Td();
				foreach(var item in _dictionarySyntheticLocationIds)
				{
					// A line break goes before every anchor except the first, so ids appear one
					// per line.
					if(0 < index++)
					{
						html.Br();
					}
					html.Append(MonitorQuerySingleton.GetMonitorAnchor(feederSyntheticLocationJob, item.Key));
				}
				html.TdEnd().TrEnd();
			}
			var countGroupItems = CountGroupItems;
			if(countGroupItems > 0)
			{
				html.Tr().Td($"Group-Items ({ListGroupItems.Count})").Td().Table().Tr().Th("Object Type").Th("Object Id").TrEnd();
				foreach(var item in ListGroupItems)
				{
					html.Tr().Td(item.ObjectType).Td(item.ObjectId).TrEnd();
				}
				html.TableEnd().TdEnd().TrEnd();
			}
			return html.ToString();
		}
		
		#endregion

		#region Methods - IEquatable<FeederSyntheticLocationGroup> Interface

        /// <summary>
        /// Delegates to ObjectUtility.AutoMemberEquals on this instance and the other.
        /// </summary>
        public bool Equals(FeederSyntheticLocationGroup other) => ObjectUtility.AutoMemberEquals(this, other);

        #endregion

		#region Methods - Targeting

		/// <summary>
		/// Returns the stored flag, and false when the id is absent or the dictionary is null.
		/// </summary>
		public bool IsTargetingSyntheticLocation(short syntheticLocationId)
		{
			var isTargeting = false;
			_dictionarySyntheticLocationIds?.TryGetValue(syntheticLocationId, out isTargeting);
			return isTargeting;
		}

		/// <summary>
		/// Sets every id of this group to true in the caller's dictionary, even ids stored false
		/// here; other entries are untouched.
		/// </summary>
		public void MergeTargetedSyntheticLocations(IDictionary<short, bool> dictionary)
		{
			if(_dictionarySyntheticLocationIds != null)
			{
				foreach(var item in _dictionarySyntheticLocationIds)
				{
					dictionary[item.Key] = true;
				}
			}
		}

		/// <summary>
		/// A group of type All matches any requested type; any other type must be equal to the
		/// request.
		/// </summary>
		public bool IsNetworkTypeMatch(AvailableSyntheticNetworkType networkType) => SyntheticNetworkType == AvailableSyntheticNetworkType.All || SyntheticNetworkType == networkType;

		/// <summary>
		/// The int id widens to long and the type id is cast unchecked; _listGroupItems must be
		/// non-null.
		/// </summary>
		public void AddSyntheticLocationGroupItemObject(int objectTypeId, int objectId)
		{
			_listGroupItems.Add(((AvailableObjectType)objectTypeId, objectId));
		}

		#endregion
	}
}
