/*
 * Base for converters that let Json.NET deserialize interface-typed message entities.
 * CustomCreationConverter calls Create to get an empty instance, which comes from the injected
 * IObjectFactory, and Json.NET then fills in its properties. Before storing the factory, the
 * constructor verifies that TMessageEntity implements TInterface. A mismatched pair therefore
 * fails as soon as the converter is built, not later during deserialization.
 */
using System;

using Newtonsoft.Json.Converters;

namespace MivoRia.Agent.Services.Messages.Serializers.Json.Converters
{
    internal abstract class MessageEntityJsonConverter<TInterface, TMessageEntity> : CustomCreationConverter<TInterface> where TMessageEntity : class, new()
    {
        protected IObjectFactory Factory { get; }

        protected MessageEntityJsonConverter(IObjectFactory factory)
        {
            // Only the type parameters are inspected, so the check does not depend on the factory.
            CheckIntegrity();
            Factory = factory;
        }

        public override TInterface Create(System.Type objectType)
        {
            // objectType is the type the serializer asked for. TMessageEntity is used only by the
            // integrity check and is not passed to the factory here.
            return (TInterface)Factory.Create(objectType);
        }

        private void CheckIntegrity()
        {
            if (false == typeof(TInterface).IsAssignableFrom(typeof(TMessageEntity)))
                ThrowIntegrityErrorException();
        }

        private static void ThrowIntegrityErrorException()
        {
            throw new NotSupportedException(
                $"INTERNAL INTEGRITY ERROR!{Environment.NewLine}" +
                $"The concrete message entity type '{typeof(TMessageEntity)}' does not implement the message " +
                $"entity interface type '{typeof(TInterface)}' and cannot be used for this JSON serializer " +
                $"converter. Verify that the supplied type parameter {nameof(TMessageEntity)} specifies a " +
                $"message entity type that implements the message entity interface specified by the {nameof(TInterface)} type parameter."
            );
        }
    }
}
