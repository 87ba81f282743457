using System;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test
{
    /// <summary>
    /// These marker attributes take no arguments worth keeping and expose no properties, so any
    /// name passed to CpValueTypeAttribute or CpEnumAttribute is discarded and cannot be read back
    /// through reflection.
    /// </summary>
    public class CpAddonAttribute : Attribute { }
    /// <summary>
    /// The optional name defaults to null, so the attribute can be applied bare; the value is
    /// ignored either way.
    /// </summary>
    public class CpValueTypeAttribute : Attribute { public CpValueTypeAttribute(string name = null) { } }
    public class CpUnitAttribute : Attribute { }
    /// <summary>
    /// Unlike CpValueTypeAttribute, a name must be supplied here, though it is likewise not stored.
    /// </summary>
    public class CpEnumAttribute : Attribute { public CpEnumAttribute(string name) { } }
    public class CpGroupAttribute : Attribute { }

    /// <summary>
    /// This attribute allows you to declare that a single or multiple properties in a given model
    /// could be mapped to the source element (POCO entity) specified.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Interface,
      Inherited = false, AllowMultiple = false)]
    public sealed class SourceEntityMappingAttribute : Attribute
    {
        #region Public Properties

        /// <summary>
        /// This property holds the information about type of element that is being mapped.
        /// </summary>
        public Type EntityType { get; }

        /// <summary>
        /// The element name of the property that is annotated by this attribute. If it is not specified,
        /// the property name inside the model will be used. This is only applicable if the attribute is added
        /// to a property.
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// <para>
        /// This property is used to declare a secondary relation between the element being mapped and another element from the same xml.
        /// </para>
        /// <para>
        /// If RelatedProperty1 is set, then the source element will only be mapped to the model property if the values match for
        /// the property of the source element specified by RelatedProperty1 and the annotated model property.
        /// </para>
        /// </summary>
        public string RelatedProperty1 { get; set; }

        /// <summary>
        /// <para>
        /// This property is used to declare a secondary relation between the element being mapped and another element from the same xml.
        /// </para>
        /// <para>
        /// If RelatedProperty2 is set, then the source element will only be mapped to the model property if the values match for
        /// the property of the source element specified by RelatedProperty2 and the annotated model property.
        /// </para>
        /// </summary>
        public string RelatedProperty2 { get; set; }

        /// <summary>
        /// This flag is used to mark models that need to be handled manually in terms of value assignment.
        /// This flag will be true for special case model/entity mappings that cannot be handled.
        /// This should be set to false by default, when the developer auto-generates relevant mapping code.
        /// </summary>
        public bool ManualImplementation { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// EntityType is set only here and has no setter, so the mapped type is fixed when the
        /// attribute is applied; a null type is accepted and stored as is.
        /// </summary>
        public SourceEntityMappingAttribute(Type sourceElementType)
        {
            EntityType = sourceElementType;
        }

        #endregion Public Methods
    }
}
