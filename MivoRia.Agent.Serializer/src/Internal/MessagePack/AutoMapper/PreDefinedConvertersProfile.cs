using System;
using AutoMapper;
using MivoRia.Agent.Serializer.Support.AutoMapper.PredefinedConverters;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    
    /// <summary>
    /// Registers the shared converters from an untyped decoded value to common target types, plus
    /// the open generic collection maps.
    /// </summary>
    internal class PreDefinedConvertersProfile : Profile
    {
        /// <summary>
        /// Initializes a new <see cref="PreDefinedConvertersProfile" /> instance and sets up the
        /// default type converters.
        /// </summary>
        /// <exception cref="ArgumentException">
        /// Thrown if the open generics do not match the other open generics with either a generics mismatch
        /// or generics position mismatch.
        /// </exception>
        public PreDefinedConvertersProfile () : base()
        {
            //------------------------------------------------------------------
            // OPEN GENERIC MAPPINGS - Start.
            //
            // These are mappings that should be supported as generics but must have their types set to the same type of the mapping.
            //
            // For example, the mapping from object -> Dictionary<,> must evaluate to the same source and destination
            // type (i.e. Dictionary<int,string> -> Dictionary<int,string>) to avoid having to create additional
            // mappings.
            CreateMap(typeof(System.Collections.Generic.IList<>), typeof(System.Collections.Generic.IList<>))
                .ConvertUsing(typeof(ListCollectionConverter<,>));
            
            // An object source lets any decoded container reach the dictionary converter; the
            // converter's generic arguments are filled from the destination type.
            CreateMap(typeof(object), typeof(System.Collections.Generic.Dictionary<,>))
                .ConvertUsing(typeof(DictionaryCollectionConverter<,>));
            
            // The destination here is the converter type itself, so this map is used only when
            // that exact type is requested.
            CreateMap(typeof(object), typeof(ListCollectionObjectConverter<>))
                .ConvertUsing(typeof(ListCollectionObjectConverter<>));
            
            // Set conversion is registered the same way, with the converter type as its own
            // destination.
            CreateMap(typeof(object), typeof(SetCollectionConverter<>))
                .ConvertUsing(typeof(SetCollectionConverter<>));
            
            //
            // OPEN GENERIC MAPPINGS - End.
            //------------------------------------------------------------------
                
            //------------------------------------------------------------------
            // INTEGER MAPPINGS - Start.
            //
            // Mapping integral Number types to specific types which prevents data loss over the precision ranges.
            // This is commonly used for storing integrals from a serialization engine into the destination type.
            CreateMap(typeof(object), typeof(string)).ConvertUsing(typeof(StringObjectConverter));
            // Each scalar target has its own converter, so a decoded value of a different numeric
            // width is converted rather than cast directly.
            CreateMap(typeof(object), typeof(bool)).ConvertUsing(typeof(BooleanObjectConverter));
            // byte[] is registered on its own so that it is not handled as a generic list.
            CreateMap(typeof(object), typeof(byte[])).ConvertUsing(typeof(ByteArrayObjectConverter));
            CreateMap(typeof(object), typeof(byte)).ConvertUsing(typeof(ByteObjectConverter));
            CreateMap(typeof(object), typeof(double)).ConvertUsing(typeof(DoubleObjectConverter));
            // Dates and time spans have no native MessagePack type, so their converters rebuild
            // them from whatever primitive was stored.
            CreateMap(typeof(object), typeof(DateTime)).ConvertUsing(typeof(DateTimeObjectConverter));
            CreateMap(typeof(object), typeof(float)).ConvertUsing(typeof(FloatObjectConverter));
            CreateMap(typeof(object), typeof(int)).ConvertUsing(typeof(IntegerObjectConverter));
            CreateMap(typeof(object), typeof(long)).ConvertUsing(typeof(LongObjectConverter));
            CreateMap(typeof(object), typeof(sbyte)).ConvertUsing(typeof(SByteObjectConverter));
            CreateMap(typeof(object), typeof(short)).ConvertUsing(typeof(ShortObjectConverter));
            // long, sbyte and short are registered as well, since decoded integers may arrive in
            // any of these widths.
            CreateMap(typeof(object), typeof(TimeSpan)).ConvertUsing(typeof(TimeSpanObjectConverter));
            
            //
            // INTEGER MAPPINGS - End.
            //------------------------------------------------------------------
            
            //------------------------------------------------------------------
            // REGULAR EXPRESSION MAPPINGS - Start.
            //
            // Mapping from a string to a regular expression (Regex) instance.
            
            CreateMap(typeof(string), typeof(System.Text.RegularExpressions.Regex)).ConvertUsing(typeof(RegexStringConverter));
            
            //
            // REGULAR EXPRESSION MAPPINGS - End.
            //------------------------------------------------------------------
        }
    }
}
