/*
 * Generic Json.NET creation converter that gets the object to populate for a TInterface value from
 * an Autofac lifetime scope instead of constructing it directly. The constructor first checks that
 * TEntity implements TInterface and throws NotSupportedException otherwise, so a mismatched
 * subclass fails as soon as it is constructed. Subclasses only fix the two type arguments and pass
 * the scope through.
 */
using System;
using Newtonsoft.Json.Converters;
using Autofac;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Serializers.Converters
{
    internal abstract class WebDriverEntityJsonConverter<TInterface, TEntity> : CustomCreationConverter<TInterface>
        where TEntity : class, new()
    {
        private ILifetimeScope _Scope { get; }

        /// <summary>
        /// Resolves TInterface from the scope on every call. The instance depends on what the
        /// container has registered, and TEntity plays no part in this step.
        /// </summary>
        public override TInterface Create(Type objectType)
        {
            var resolved = _Scope.Resolve<TInterface>();
            return resolved;
        }

        protected WebDriverEntityJsonConverter(ILifetimeScope globalScope)
        {
            // The type check runs before the scope is stored, so a mismatch throws before the
            // converter holds anything.
            CheckIntegrity();
            _Scope = globalScope;
        }

        private void CheckIntegrity()
        {
            if (!typeof(TInterface).IsAssignableFrom(typeof(TEntity)))
                ThrowIntegrityErrorException();
        }

        private static void ThrowIntegrityErrorException()
        {
            throw new NotSupportedException($"INTERNAL INTEGRITY ERROR!{Environment.NewLine}The concrete webdriver entity type " +
                                            $"'{typeof(TEntity)}' does not implement the webdriver " +
                                            $"entity interface type '{typeof(TInterface)}' and cannot be used for this JSON serializer " +
                                            $"converter. Verify that the supplied type parameter {nameof(TEntity)} specifies a " +
                                            $"webdriver entity type that implements the webdriver entity interface specified by the {nameof(TInterface)} type parameter.");
        }
    }
}
