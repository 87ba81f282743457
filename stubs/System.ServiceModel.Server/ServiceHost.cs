// Replaces the server side of .NET Framework WCF (System.ServiceModel.ServiceHost and its behaviors), which .NET 10 lacks:
// the host object and its description/credentials are kept so the callers' setup code runs; Open() cannot listen on .NET 10
// and throws PlatformNotSupportedException (the callers catch it and report the host as not started).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;

namespace System.ServiceModel
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceBehaviorAttribute : Attribute
    {
        public ConcurrencyMode ConcurrencyMode { get; set; }
    }

    public class ServiceHost : IDisposable
    {
        public ServiceHost(Type serviceType, params Uri[] baseAddresses)
        {
            ServiceType = serviceType;
            BaseAddresses = new ReadOnlyCollection<Uri>(baseAddresses ?? Array.Empty<Uri>());
            Description = new ServiceDescription();
            Credentials = new ServiceCredentials();
        }

        public Type ServiceType { get; }
        public ReadOnlyCollection<Uri> BaseAddresses { get; }
        public ServiceDescription Description { get; }
        public ServiceCredentials Credentials { get; }
        public CommunicationState State { get; private set; } = CommunicationState.Created;

        public ServiceEndpoint AddServiceEndpoint(Type implementedContract, Binding binding, Uri address)
        {
            var endpoint = new ServiceEndpoint(ContractDescription.GetContract(implementedContract), binding, new EndpointAddress(address));
            Description.Endpoints.Add(endpoint);
            return endpoint;
        }

        public void Open()
        {
            State = CommunicationState.Faulted;
            throw new PlatformNotSupportedException("WCF service hosting (ServiceHost) is not available on .NET " + Environment.Version + "; " + ServiceType?.Name + " is reachable through its clients only.");
        }

        public void Close() => State = CommunicationState.Closed;

        public void Abort() => State = CommunicationState.Closed;

        public void Dispose() => Close();
    }
}

namespace System.ServiceModel.Description
{
    public class ServiceDescription
    {
        public Collection<object> Behaviors { get; } = new Collection<object>();
        public Collection<ServiceEndpoint> Endpoints { get; } = new Collection<ServiceEndpoint>();
    }

    public class ServiceCredentials
    {
        public X509CertificateRecipientServiceCredential ServiceCertificate { get; } = new X509CertificateRecipientServiceCredential();
        public X509CertificateInitiatorServiceCredential ClientCertificate { get; } = new X509CertificateInitiatorServiceCredential();
    }

    public class ServiceMetadataBehavior
    {
        public bool HttpGetEnabled { get; set; }
        public bool HttpsGetEnabled { get; set; }
        public Uri HttpsGetUrl { get; set; }
    }

    public class ServiceThrottlingBehavior
    {
        public int MaxConcurrentCalls { get; set; } = 16;
        public int MaxConcurrentSessions { get; set; } = 100;
        public int MaxConcurrentInstances { get; set; } = 116;
    }

    /// <summary>REST (web-http) dispatch behavior of an endpoint; nothing to apply on a client.</summary>
    public class WebHttpBehavior : IEndpointBehavior
    {
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.ClientRuntime clientRuntime) { }
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.EndpointDispatcher endpointDispatcher) { }
        public void Validate(ServiceEndpoint endpoint) { }
    }

    /// <summary>.NET Framework named the endpoint's behaviors "Behaviors"; .NET names them "EndpointBehaviors".</summary>
    public static class ServiceEndpointBehaviorsExtension
    {
        extension(ServiceEndpoint endpoint)
        {
            public KeyedCollection<Type, IEndpointBehavior> Behaviors => endpoint.EndpointBehaviors;
        }
    }
}

namespace System.ServiceModel.Security
{
    public class X509CertificateRecipientServiceCredential
    {
        public X509Certificate2 Certificate { get; set; }

        /// <summary>Looks the certificate up in the given store (on Linux the .NET X509Store under ~/.dotnet/corefx/cryptography).</summary>
        public void SetCertificate(StoreLocation storeLocation, StoreName storeName, X509FindType findType, object findValue)
        {
            using var store = new X509Store(storeName, storeLocation);
            store.Open(OpenFlags.ReadOnly);
            var found = store.Certificates.Find(findType, findValue, false);
            if (found.Count == 0)
                throw new InvalidOperationException("Cannot find the X.509 certificate using the following search criteria: StoreName '" + storeName + "', StoreLocation '" + storeLocation + "', FindType '" + findType + "', FindValue '" + findValue + "'.");
            Certificate = found[0];
        }
    }

    public class X509CertificateInitiatorServiceCredential
    {
        public X509ClientCertificateAuthentication Authentication { get; } = new X509ClientCertificateAuthentication();
    }

    public class X509ClientCertificateAuthentication
    {
        public X509CertificateValidationMode CertificateValidationMode { get; set; } = X509CertificateValidationMode.ChainTrust;
    }
}

namespace System.ServiceModel
{
    /// <summary>.NET Framework client members that the .NET client packages name differently or lack.</summary>
    public static class ClientCompatibilityExtensions
    {
        extension(EndpointIdentity)
        {
            /// <summary>.NET Framework's factory; .NET has the DnsEndpointIdentity constructor.</summary>
            public static EndpointIdentity CreateDnsIdentity(string dnsName) => new DnsEndpointIdentity(dnsName);
        }

        extension(System.ServiceModel.Channels.TcpTransportBindingElement element)
        {
            /// <summary>.NET Framework's output batching delay; the .NET net.tcp transport sends at once, so the value is not used.</summary>
            public TimeSpan MaxOutputDelay
            {
                get => TimeSpan.Zero;
                set { }
            }
        }
    }
}
