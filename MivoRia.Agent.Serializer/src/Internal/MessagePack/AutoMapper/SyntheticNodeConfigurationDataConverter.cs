/*
 * Fills an ISyntheticNodeConfigurationData entity from a dictionary keyed by small integers, as an
 * AutoMapper type converter. Convert reuses the destination passed in, or creates one through the
 * injected factory, then casts it to the mutable interface so it can set properties. For each
 * integer key it knows, a present key's value goes through the context's mapper and is written to
 * one property, and an absent key leaves that property untouched. Key 20 is routed through a
 * helper that turns several possible dictionary and array shapes into a dictionary keyed by
 * AvailableApplicationType before mapping.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
	/// <summary>
	/// Represents a MessagePack deserializer/converter for the "ISyntheticNodeConfigurationData" interface entity.
	/// </summary>
	public class SyntheticNodeConfigurationDataConverter
		: global::AutoMapper.ITypeConverter<object, ISyntheticNodeConfigurationData>
	{
		/// <summary>
		/// Creates the destination entity when Convert receives none. Whatever it returns must also
		/// implement ISyntheticNodeConfigurationDataMutable, or the cast in Convert throws
		/// InvalidCastException.
		/// </summary>
		protected IDtoEntityFactory Factory { get; }

		public SyntheticNodeConfigurationDataConverter( IDtoEntityFactory factory )
		{
			Factory = factory;
		}

		/// <summary>
		/// Keys missing from the source are skipped, so when an existing dst is passed in, any
		/// properties not covered by the source keep their earlier values.
		/// </summary>
		public ISyntheticNodeConfigurationData Convert(
			object src
			, ISyntheticNodeConfigurationData dst
			, global::AutoMapper.ResolutionContext context
		)
		{
			// A source that is not an IDictionary<int, object> throws InvalidCastException here. A
			// null source casts to null, and the first TryGetValue below then throws
			// NullReferenceException.
			var srcDictionary = (global::System.Collections.Generic.IDictionary<int, object>)src;

			dst = dst ?? Factory.Create<ISyntheticNodeConfigurationData>();

			// Properties are set only through this mutable view, and the method returns the same
			// object as dst.
			var mutableEntity = (ISyntheticNodeConfigurationDataMutable)dst;

			// Every block has only a default arm, so each present value goes to the mapper
			// whatever its runtime type.
			if( srcDictionary.TryGetValue( 1, out var valueAsnValue ) )
			{
				switch( valueAsnValue )
				{
					default:
						mutableEntity.AsnValue = context.Mapper.Map<int>( valueAsnValue );
						break;
				}
			}

			// The blocks run in property-name order, not key order (22 follows 1 here). Each key
			// sets its own property, so reordering the blocks does not change the result.
			if( srcDictionary.TryGetValue( 22, out var valueBgpServerUrl ) )
			{
				switch( valueBgpServerUrl )
				{
					default:
						mutableEntity.BgpServerUrl = context.Mapper.Map<string>( valueBgpServerUrl );
						break;
				}
			}

			if( srcDictionary.TryGetValue( 2, out var valueCaptureServerUrl ) )
			{
				switch( valueCaptureServerUrl )
				{
					default:
						mutableEntity.CaptureServerUrl = context.Mapper.Map<string>( valueCaptureServerUrl );
						break;
				}
			}

			if( srcDictionary.TryGetValue( 23, out var valueCityName ) )
			{
				switch( valueCityName )
				{
					default:
						mutableEntity.CityName = context.Mapper.Map<string>( valueCityName );
						break;
				}
			}

			if( srcDictionary.TryGetValue( 25, out var valueContinentId ) )
			{
				switch( valueContinentId )
				{
					default:
						mutableEntity.ContinentId = context.Mapper.Map<byte>( valueContinentId );
						break;
				}
			}

			if( srcDictionary.TryGetValue( 3, out var valueCoresPerMachine ) )
			{
				switch( valueCoresPerMachine )
				{
					default:
						mutableEntity.CoresPerMachine = context.Mapper.Map<byte>( valueCoresPerMachine );
						break;
				}
			}

			if( srcDictionary.TryGetValue( 24, out var valueCountryName ) )
			{
				switch( valueCountryName )
				{
					default:
						mutableEntity.CountryName = context.Mapper.Map<string>( valueCountryName );
						break;
				}
			}

			if( srcDictionary.TryGetValue( 4, out var valueCreateDateUtc ) )
			{
				switch( valueCreateDateUtc )
				{
					default:
						// If the context's mapper is the one built by
						// SyntheticNodeConfigurationDataMapper, a long value here becomes a
						// DateTime through DateTime.FromBinary.
						mutableEntity.CreateDateUtc = context.Mapper.Map<DateTime>( valueCreateDateUtc );
						break;
				}
			}

			if( srcDictionary.TryGetValue( 26, out var valueDataCenterCaptureServerUrl ) )
			{
				switch( valueDataCenterCaptureServerUrl )
				{
					default:
						mutableEntity.DataCenterCaptureServerUrl = context.Mapper.Map<string>( valueDataCenterCaptureServerUrl );
						break;
				}
			}

			if( srcDictionary.TryGetValue( 20, out var valueDictionaryApplicationTypeVersionsConfig ) )
			{
				switch( valueDictionaryApplicationTypeVersionsConfig )
				{
					default:
						// The helper sets handled to true for any non-null value and throws on
						// shapes it does not accept. The fallback mapping below therefore runs
						// only when the stored value is null.
						var handled = false;
						InternalMapDictionaryApplicationTypeVersionsConfig( context, mutableEntity, valueDictionaryApplicationTypeVersionsConfig, ref handled );

						if( !handled )
							mutableEntity.DictionaryApplicationTypeVersionsConfig = context.Mapper.Map<System.Collections.Generic.Dictionary<AvailableApplicationType, ISyntheticNodeConfigurationApplicationTypeVersionsData>>( valueDictionaryApplicationTypeVersionsConfig );
						break;
				}
			}

			if( srcDictionary.TryGetValue( 5, out var valueIndexLogServerUrlOverride ) )
			{
				switch( valueIndexLogServerUrlOverride )
				{
					default:
						mutableEntity.IndexLogServerUrlOverride = context.Mapper.Map<byte>( valueIndexLogServerUrlOverride );
						break;
				}
			}

			if( srcDictionary.TryGetValue( 6, out var valueIndexScheduleServerUrlOverride ) )
			{
				switch( valueIndexScheduleServerUrlOverride )
				{
					default:
						mutableEntity.IndexScheduleServerUrlOverride = context.Mapper.Map<byte>( valueIndexScheduleServerUrlOverride );
						break;
				}
			}

			if( srcDictionary.TryGetValue( 7, out var valueIspName ) )
			{
				switch( valueIspName )
				{
					default:
						mutableEntity.IspName = context.Mapper.Map<string>( valueIspName );
						break;
				}
			}

			if( srcDictionary.TryGetValue( 8, out var valueLatitude ) )
			{
				switch( valueLatitude )
				{
					default:
						// Latitude and Longitude are stored as float, so a double from the source
						// loses precision through this mapping.
						mutableEntity.Latitude = context.Mapper.Map<float>( valueLatitude );
						break;
				}
			}

			if( srcDictionary.TryGetValue( 9, out var valueListApplicationVersions ) )
			{
				switch( valueListApplicationVersions )
				{
					default:
						mutableEntity.ListApplicationVersions = context.Mapper.Map<System.Collections.Generic.List<IFeederAssociatedApplicationVersion>>( valueListApplicationVersions );
						break;
				}
			}

			if( srcDictionary.TryGetValue( 10, out var valueLogServerUrl ) )
			{
				switch( valueLogServerUrl )
				{
					default:
						mutableEntity.LogServerUrl = context.Mapper.Map<string>( valueLogServerUrl );
						break;
				}
			}

			if( srcDictionary.TryGetValue( 11, out var valueLongitude ) )
			{
				switch( valueLongitude )
				{
					default:
						mutableEntity.Longitude = context.Mapper.Map<float>( valueLongitude );
						break;
				}
			}

			if( srcDictionary.TryGetValue( 27, out var valueMachineName ) )
			{
				switch( valueMachineName )
				{
					default:
						mutableEntity.MachineName = context.Mapper.Map<string>( valueMachineName );
						break;
				}
			}

			if( srcDictionary.TryGetValue( 12, out var valueMonitorSets ) )
			{
				switch( valueMonitorSets )
				{
					default:
						mutableEntity.MonitorSets = context.Mapper.Map<System.Collections.Generic.List<IFeederSyntheticMonitorSet>>( valueMonitorSets );
						break;
				}
			}

			if( srcDictionary.TryGetValue( 13, out var valueMonitorTypeBitFlags ) )
			{
				switch( valueMonitorTypeBitFlags )
				{
					default:
						mutableEntity.MonitorTypeBitFlags = context.Mapper.Map<long>( valueMonitorTypeBitFlags );
						break;
				}
			}

			if( srcDictionary.TryGetValue( 14, out var valueScheduleServerUrl ) )
			{
				switch( valueScheduleServerUrl )
				{
					default:
						mutableEntity.ScheduleServerUrl = context.Mapper.Map<string>( valueScheduleServerUrl );
						break;
				}
			}

			if( srcDictionary.TryGetValue( 21, out var valueServerTimestampUtc ) )
			{
				switch( valueServerTimestampUtc )
				{
					default:
						mutableEntity.ServerTimestampUtc = context.Mapper.Map<DateTime>( valueServerTimestampUtc );
						break;
				}
			}

			if( srcDictionary.TryGetValue( 15, out var valueSpanNodeToServerOffset ) )
			{
				switch( valueSpanNodeToServerOffset )
				{
					default:
						mutableEntity.SpanNodeToServerOffset = context.Mapper.Map<TimeSpan>( valueSpanNodeToServerOffset );
						break;
				}
			}

			if( srcDictionary.TryGetValue( 16, out var valueSyntheticLocationBitFlags ) )
			{
				switch( valueSyntheticLocationBitFlags )
				{
					default:
						// The flags enum is filled by the mapper from whatever numeric or enum
						// value the source holds. Combined bits are kept as one value.
						mutableEntity.SyntheticLocationBitFlags = context.Mapper.Map<AvailableSyntheticLocationFlags>( valueSyntheticLocationBitFlags );
						break;
				}
			}

			if( srcDictionary.TryGetValue( 17, out var valueSyntheticLocationId ) )
			{
				switch( valueSyntheticLocationId )
				{
					default:
						mutableEntity.SyntheticLocationId = context.Mapper.Map<short>( valueSyntheticLocationId );
						break;
				}
			}

			if( srcDictionary.TryGetValue( 18, out var valueSyntheticLocationName ) )
			{
				switch( valueSyntheticLocationName )
				{
					default:
						mutableEntity.SyntheticLocationName = context.Mapper.Map<string>( valueSyntheticLocationName );
						break;
				}
			}

			if( srcDictionary.TryGetValue( 19, out var valueSyntheticNetworkType ) )
			{
				switch( valueSyntheticNetworkType )
				{
					default:
						mutableEntity.SyntheticNetworkType = context.Mapper.Map<AvailableSyntheticNetworkType>( valueSyntheticNetworkType );
						break;
				}
			}

			if( srcDictionary.TryGetValue( 0, out var valueVersion ) )
			{
				switch( valueVersion )
				{
					default:
						mutableEntity.Version = context.Mapper.Map<byte>( valueVersion );
						break;
				}
			}

			return dst;
		}

		/// <summary>
		/// Turns the value stored under key 20 into the typed application-type dictionary and
		/// assigns it to the entity. isHandled tells the caller whether an assignment happened.
		/// </summary>
		private void InternalMapDictionaryApplicationTypeVersionsConfig(
			global::AutoMapper.ResolutionContext context
			, ISyntheticNodeConfigurationDataMutable mutableEntity
			, object valueObj
			, ref bool isHandled
		)
		{
			// Reset first, so that the early return on null reports the value as not handled.
			isHandled = false;

			if( valueObj is null )
				return;

			// From here on, every path either assigns the property or throws, which is why the
			// flag can be set before the switch.
			isHandled = true;

			switch( valueObj )
			{
				case object[] valueObjArr:
					{
						// A flat array must alternate key and value. A length of 5, for example,
						// would leave the last key without a value, so odd lengths are rejected.
						if( ( valueObjArr.Length % 2 ) != 0 )
							throw new InvalidOperationException( $"INTERNAL INTEGRITY FAILURE: The deserialized object array {nameof( valueObj )} for the {nameof( ISyntheticNodeConfigurationData )}.{nameof( ISyntheticNodeConfigurationData.DictionaryApplicationTypeVersionsConfig )} is in incorrect format " +
								$"({valueObjArr.Length}). It needs to contain a list of key-value pairs." );

						System.Collections.Generic.IDictionary<object, object> valueObjDict = null;

						// Pairs are rebuilt by position: [k0, v0, k1, v1] becomes {k0: v0, k1:
						// v1}. Add throws ArgumentException on a repeated key and
						// ArgumentNullException on a null key.
						valueObjDict = new System.Collections.Generic.Dictionary<object, object>();

						for( var i = 0; i < valueObjArr.Length; i += 2 )
						{
							valueObjDict.Add( valueObjArr[ i + 0 ], valueObjArr[ i + 1 ] );
						}

						mutableEntity.DictionaryApplicationTypeVersionsConfig = context.Mapper.Map<System.Collections.Generic.Dictionary<AvailableApplicationType, ISyntheticNodeConfigurationApplicationTypeVersionsData>>( valueObjDict );
					}
					break;

				// An already-typed dictionary still goes through the mapper rather than being
				// assigned directly.
				case System.Collections.Generic.Dictionary<AvailableApplicationType, ISyntheticNodeConfigurationApplicationTypeVersionsData> availApplicationTypeVersionsData:
					mutableEntity.DictionaryApplicationTypeVersionsConfig = context.Mapper.Map<System.Collections.Generic.Dictionary<AvailableApplicationType, ISyntheticNodeConfigurationApplicationTypeVersionsData>>( availApplicationTypeVersionsData );
					break;

				// Untyped keys and values are left to the mapper, which must convert each key to
				// AvailableApplicationType and each value to the versions data interface.
				case System.Collections.Generic.Dictionary<object, object> valueObjDict:
					mutableEntity.DictionaryApplicationTypeVersionsConfig = context.Mapper.Map<System.Collections.Generic.Dictionary<AvailableApplicationType, ISyntheticNodeConfigurationApplicationTypeVersionsData>>( valueObjDict );
					break;

				// Integer keys are converted by hand before mapping, because the target dictionary
				// is keyed by the enum.
				case System.Collections.Generic.Dictionary<int, object> valueObjDictInt32:
					{
						var convertedValueObjDict = new System.Collections.Generic.Dictionary<AvailableApplicationType, object>();

						foreach( var kvp in valueObjDictInt32 )
						{
							// The cast goes through byte, so only the low eight bits of the key
							// count. In the default unchecked context, key 300 becomes enum value
							// 44. Because the indexer is used, a later key with the same low byte
							// replaces an earlier one instead of throwing.
							convertedValueObjDict[ (AvailableApplicationType)(byte)kvp.Key ] = kvp.Value;
						}

						mutableEntity.DictionaryApplicationTypeVersionsConfig = context.Mapper.Map<System.Collections.Generic.Dictionary<AvailableApplicationType, ISyntheticNodeConfigurationApplicationTypeVersionsData>>( convertedValueObjDict );
					}
					break;

				// Any other runtime type, such as a list or a Dictionary<string, object>, ends in
				// an exception whose message names that type.
				default:
					throw new InvalidOperationException( $"INTERNAL INTEGRITY FAILURE! The deserialized object {nameof( valueObj )} for the {nameof( ISyntheticNodeConfigurationData )}.{nameof( ISyntheticNodeConfigurationData.DictionaryApplicationTypeVersionsConfig )} is in an incompatible format " +
						$"({valueObj.GetType()})." );
			};
		}
	}
}
