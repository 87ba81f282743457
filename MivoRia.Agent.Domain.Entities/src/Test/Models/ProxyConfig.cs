/*
 * Holds a proxy setup: credential pairs, a bypass list, a proxy type and a URL. Each value is kept
 * in a protected property with a private setter, and both the public read-only view and the
 * explicit IProxyConfigMutable members read and write that one store.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
    internal class ProxyConfig : IProxyConfig, IProxyConfigMutable
    {

        #region Implementation of IBaseProxyConfigDefintion

        /// <summary>
        /// Setting copies the list with ToList, so later changes to the caller's list do not reach
        /// this config, and null stays null. The getter returns the internal list itself.
        /// </summary>
        public IReadOnlyList<(TestUserName UserName, TestPassword Password)> AuthenticationCredentials
        {
            get => AuthenticationCredentialsMutable;
            set => AuthenticationCredentialsMutable = value?.ToList();
        }
        /// <summary>
        /// Subclasses can edit this list in place but cannot replace it.
        /// </summary>
        protected List<(TestUserName UserName, TestPassword Password)> AuthenticationCredentialsMutable { get; private set; }

        public IReadOnlyList<string> BypassList
        {
            get => BypassListMutable;
            set => BypassListMutable = value?.ToList();
        }
        protected List<string> BypassListMutable { get; private set; }

        public AvailableProxyConfigType ProxyConfigType
        {
            get => ProxyConfigTypeMutable;
            set => ProxyConfigTypeMutable = value;
        }
        protected AvailableProxyConfigType ProxyConfigTypeMutable { get; private set; }

        public Uri ProxyUrl
        {
            get => ProxyUrlMutable;
            set => ProxyUrlMutable = value;
        }
        protected Uri ProxyUrlMutable { get; private set; }
        #endregion
        #region Implementation of IProxyConfigMutable

        IList<(TestUserName UserName, TestPassword Password)> IProxyConfigMutable.AuthenticationCredentials
        {
            get => AuthenticationCredentialsMutable;
            // The value must also implement IReadOnlyList, as List and arrays do, or the cast
            // throws InvalidCastException; the public setter then copies it.
            set => AuthenticationCredentials = (IReadOnlyList<(TestUserName UserName, TestPassword Password)>) value;
        }

        IList<string> IProxyConfigMutable.BypassList
        {
            get => BypassListMutable;
            set => BypassList = (IReadOnlyList<string>)value;
        }

        AvailableProxyConfigType IProxyConfigMutable.ProxyConfigType
        {
            get => ProxyConfigTypeMutable;
            set => ProxyConfigType = value;
        }

        Uri IProxyConfigMutable.ProxyUrl
        {
            get => ProxyUrlMutable;
            set => ProxyUrl = value;
        }
        #endregion
    }
}
