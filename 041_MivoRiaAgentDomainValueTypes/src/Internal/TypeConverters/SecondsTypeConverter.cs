/*
 * Extends the integral Seconds converter so Seconds also converts to and from Milliseconds,
 * scaling by 1000. Every other source or destination type falls through to the base converter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;

namespace MivoRia.Agent.Domain.ValueTypes.Internal.TypeConverters {
    internal class SecondsTypeConverter : IntegralValueObjectConverter<Seconds, long> {
        /// <summary>
        /// Types handled here rather than by the base; both Can methods consult this set first.
        /// </summary>
        private static readonly ISet<Type> AllSpecialTypes = new HashSet<Type> {
            typeof (Milliseconds)
        };

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) =>
            AllSpecialTypes.Contains(destinationType) || base.CanConvertTo(context, destinationType);

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) =>
            AllSpecialTypes.Contains(sourceType) || base.CanConvertFrom(context, sourceType);

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
            // Multiplies by 1000, so Seconds 5 becomes Milliseconds 5000.
            if (destinationType == typeof (Milliseconds))
                return new Milliseconds((long) (Seconds) value * 1000);
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            // Rejects null up front, since value.GetType() below would otherwise throw.
            if (value == null)
                throw new NotSupportedException("Cannot convert from null value!");
            // Integer division truncates toward zero: 1999 ms gives 1 s and -1500 ms gives -1 s.
            if (value.GetType() == typeof (Milliseconds))
                return new Seconds((long) (Milliseconds) value / 1000);
            return base.ConvertFrom(context, culture, value);
        }
    }
}
