/*
 * Pairs a begin and an end Timestamp into a value compared field by field. The default pair is
 * Invalid, and IsInvalid also flags any frame that has an Invalid endpoint.
 */
using System.ComponentModel;
using MivoRia.Agent.Domain.ValueTypes.Internal.TypeConverters;

namespace MivoRia.Agent.Domain.ValueTypes.Time
{
    [TypeConverter(typeof(TimeFrameTypeConverter))]
    public struct TimeFrame
    {
        public Timestamp Begin { get; private set; }
        public Timestamp End { get; private set; }

        /// <summary>
        /// Since Timestamp.Invalid holds zero, new TimeFrame(new Timestamp(0), new Timestamp(7))
        /// reports IsInvalid.
        /// </summary>
        public bool IsInvalid => (this == TimeFrame.Invalid || this.Begin == Timestamp.Invalid || this.End == Timestamp.Invalid);

        public TimeFrame(Timestamp begin, Timestamp end) : this()
        {
            this.Begin = begin;
            this.End = end;
        }

        public static bool operator ==(TimeFrame t1, TimeFrame t2) { return t1.Begin == t2.Begin && t1.End == t2.End; }
        public static bool operator !=(TimeFrame t1, TimeFrame t2) { return t1.Begin != t2.Begin || t1.End != t2.End; }
        public override bool Equals(object obj) { return (obj is TimeFrame) && this == (TimeFrame)obj; }
        /// <summary>
        /// XOR makes swapped frames such as (3,8) and (8,3) hash alike, while equality still tells
        /// them apart.
        /// </summary>
        public override int GetHashCode() { return this.Begin.GetHashCode() ^ this.End.GetHashCode(); }
        /// <summary>
        /// An endpoint equal to Timestamp.Invalid prints as its marker, for example
        /// "5,&lt;Timestamp.Invalid&gt;".
        /// </summary>
        public override string ToString() { return (this != Invalid) ? $"{Begin},{End}" : InvalidString; }

        public static readonly TimeFrame Invalid = new TimeFrame();

        private static readonly string InvalidString = "<TimeFrame.Invalid>";
    }
}
