// Replaces the .NET Framework System.ServiceModel.Web parts that .NET 10 lacks: WebHttpBinding (a binding over the served
// HTTP transport), WebOperationContext (the REST reply of the current call) and RemoteEndpointMessageProperty (caller address).
using System;
using System.Net;
using System.ServiceModel.Channels;
using System.Xml;

namespace System.ServiceModel
{
    public enum WebHttpSecurityMode
    {
        None = 0,
        Transport = 1,
        TransportCredentialOnly = 2,
    }

    public sealed class WebHttpSecurity
    {
        public WebHttpSecurityMode Mode { get; set; }
    }

    /// <summary>A plain HTTP(S) binding with raw (web) message encoding, built from the served HTTP transport elements.</summary>
    public class WebHttpBinding : Binding
    {
        public long MaxBufferPoolSize { get; set; } = 524288;
        public int MaxBufferSize { get; set; } = 65536;
        public long MaxReceivedMessageSize { get; set; } = 65536;
        public XmlDictionaryReaderQuotas ReaderQuotas { get; set; } = new XmlDictionaryReaderQuotas();
        public TransferMode TransferMode { get; set; } = TransferMode.Buffered;
        public WebHttpSecurity Security { get; } = new WebHttpSecurity();

        public override string Scheme => Security.Mode == WebHttpSecurityMode.Transport ? "https" : "http";

        public override BindingElementCollection CreateBindingElements()
        {
            var transport = Security.Mode == WebHttpSecurityMode.Transport ? new HttpsTransportBindingElement() : new HttpTransportBindingElement();
            transport.MaxBufferPoolSize = MaxBufferPoolSize;
            transport.MaxBufferSize = MaxBufferSize;
            transport.MaxReceivedMessageSize = MaxReceivedMessageSize;
            transport.TransferMode = TransferMode;
            // The library binding uses WebMessageEncodingBindingElement (XML, JSON and raw
            // bodies); this one is a plain text encoder without a SOAP envelope.
            var encoding = new TextMessageEncodingBindingElement(MessageVersion.None, System.Text.Encoding.UTF8);
            ReaderQuotas.CopyTo(encoding.ReaderQuotas);
            return new BindingElementCollection { encoding, transport };
        }
    }
}

namespace System.ServiceModel.Web
{
    public class OutgoingWebResponseContext
    {
        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
        public string ContentType { get; set; }
    }

    public class UriTemplateMatch
    {
        public Uri BaseUri { get; set; }
        public Uri RequestUri { get; set; }
    }

    public class IncomingWebRequestContext
    {
        public UriTemplateMatch UriTemplateMatch { get; set; } = new UriTemplateMatch { BaseUri = new Uri("http://localhost/") };
    }

    /// <summary>The REST request/reply of the current call on this thread (one per thread when no host set it).</summary>
    public class WebOperationContext
    {
        [ThreadStatic]
        private static WebOperationContext _current;

        /// <summary>
        /// This is never null: outside a call each thread gets its own instance, where WCF returns
        /// null when there is no current OperationContext.
        /// </summary>
        public static WebOperationContext Current
        {
            get => _current ??= new WebOperationContext();
            set => _current = value;
        }

        public IncomingWebRequestContext IncomingRequest { get; } = new IncomingWebRequestContext();
        public OutgoingWebResponseContext OutgoingResponse { get; } = new OutgoingWebResponseContext();
    }
}

namespace System.ServiceModel.Channels
{
    public sealed class RemoteEndpointMessageProperty
    {
        public const string Name = "System.ServiceModel.Channels.RemoteEndpointMessageProperty";

        public RemoteEndpointMessageProperty(string address, int port)
        {
            Address = address;
            Port = port;
        }

        public string Address { get; }
        public int Port { get; }
    }
}
