/*
 * Turns a raw wireless mode name into one of a few display labels through a case-insensitive
 * lookup table, and stores only the label. Names missing from the table become "Unknown" rather
 * than failing; only null or blank input throws. Equality, hashing and ToString use the mapped
 * label, so different raw names with the same label compare equal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using MivoRia.Agent.Domain.ValueTypes.TypeConverters;

namespace MivoRia.Agent.Monitor.Domain.DataTypes.Wifi
{
    
    [TypeConverterAttribute ( typeof ( StringValueObjectConverter<Mode>))]
    public struct Mode
    {
        private static readonly string InvalidString = $"<{nameof ( Mode )}.Invalid>";
        
        /// <summary>
        /// Several keys share a label, so Mode("IBSS") == Mode("mesh point") and Mode("AP") ==
        /// Mode("ap/vlan").
        /// </summary>
        private static readonly IDictionary<string, string> WifiModeMapping = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase) {
            { @"IBSS", @"Ad-Hoc"},
            { @"managed", @"Managed" },
            { @"AP", @"Master"},
            { @"AP/VLAN", @"Master"},
            { @"Monitor", @"Monitor"},
            { @"mesh point", @"Ad-Hoc"}
        };
        
        private static readonly string DefaultWifiMode = "Unknown";
        
        readonly string _value;
        
        public static readonly Mode Invalid;

        public Mode (string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException ( nameof ( value ), "cp-wifi.internal.failure.metric-null" );
            }
            if (string.IsNullOrWhiteSpace ( value ))
            {
                throw new ArgumentException ( nameof ( value ), "cp-wifi.internal.failure.metric-value-invalid" );
            }

            string mappedValue;
            // The key is not trimmed, so " managed" misses the table and maps to "Unknown".
            if (!WifiModeMapping.TryGetValue(value, out mappedValue))
            {
                mappedValue = DefaultWifiMode;
            }
	        
            _value = mappedValue;
        }

        public static bool operator == (Mode lhs, Mode rhs) { return Compare ( lhs, rhs ) == 0; }

        public static bool operator != (Mode lhs, Mode rhs) { return Compare ( lhs, rhs ) != 0; }

        public override bool Equals (object obj) { return (obj is Mode) && (this == (Mode)obj); }

        public override int GetHashCode () { return _value?.GetHashCode() ?? 0; }

        public override string ToString () { return (this != Invalid) ? _value ?? "" : InvalidString; }

        static int Compare (Mode lhs, Mode rhs)
        {
            return string.CompareOrdinal ( lhs._value, rhs._value );
        }
    }
}
