using System;

namespace MivoRia.Agent.Foundation.Container.Attributes
{
    /// <summary>
    /// How a serialized record field is written when it holds a network address.
    /// </summary>
    [Flags]
    public enum RecordFieldSerializationFlags
    {
        None = 0,
        IpAddress = 1,
        AddressPossiblyNull = 2,
        HostNameDataContractMachineString = 4
    }

    /// <summary>
    /// Names the wire field of a read-only entity property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class FromSerializationAttribute : Attribute
    {
        public string Name { get; set; }
        public bool CanOmitInIString { get; set; }
        public RecordFieldSerializationFlags SerializationFlags { get; set; }
    }

    /// <summary>
    /// Names the wire field of a writable entity property, with its default and the property that
    /// carries its cast value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class FromMutableSerializationAttribute : FromSerializationAttribute
    {
        public object Default { get; set; }
        public string CastProperty { get; set; }
    }

    /// <summary>
    /// A writable field present only from a payload version on.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class FromMutableSerializationWithVersionAttribute : FromMutableSerializationAttribute
    {
        public int MinVersionInclusive { get; set; }
    }

    /// <summary>
    /// Marks a property whose value is a nested group of fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
    public class FromSerializationGroupAttribute : Attribute
    {
        public string Name { get; set; }
        public bool CanOmitIfEmpty { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
    public class FromMutableSerializationGroupAttribute : FromSerializationGroupAttribute
    {
    }

    /// <summary>
    /// The writable entity gets an Add method for this property, returning ReturnTypeOverride when
    /// set.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class FromMutableSerializationAddMethodAttribute : Attribute
    {
        public Type ReturnTypeOverride { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class FromMutableSerializationAddMethodWithCollectionAttribute : FromMutableSerializationAddMethodAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class FromMutableSerializationAddMethodWithDictionaryAttribute : FromMutableSerializationAddMethodAttribute
    {
    }
}
