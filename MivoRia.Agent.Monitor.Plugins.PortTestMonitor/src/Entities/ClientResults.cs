using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Monitor.Plugins.PortTestMonitor.Entities
{
    /// <summary>
    /// Outcome of a client connect: the TLS handshake time (invalid for plain TCP/UDP) and the
    /// handshake's error key, empty on success.
    /// </summary>
    internal class ClientConnectResult
    {
        public string ErrorCode { get; private set; }

        public TimeFrame SslTiming { get; private set; } = TimeFrame.Invalid;

        public static ClientConnectResult Create() => new ClientConnectResult();

        public ClientConnectResult With(string errorCode, TimeFrame sslTiming)
        {
            ErrorCode = errorCode;
            SslTiming = sslTiming;
            return this;
        }
    }

    /// <summary>Outcome of a send: the bytes written.</summary>
    internal class ClientSendResult
    {
        public int SendSize { get; private set; }

        public string ErrorCode { get; private set; }

        public static ClientSendResult Create() => new ClientSendResult();

        public ClientSendResult With(int sendSize, string errorCode)
        {
            SendSize = sendSize;
            ErrorCode = errorCode;
            return this;
        }
    }

    /// <summary>Outcome of a receive: the bytes read and their data.</summary>
    internal class ClientReceiveResult
    {
        public string ErrorCode { get; private set; }

        public int ReceiveSize { get; private set; }

        public byte[] Data { get; private set; }

        public static ClientReceiveResult Create() => new ClientReceiveResult();

        public ClientReceiveResult With(string errorCode, int receiveSize, byte[] data)
        {
            ErrorCode = errorCode;
            ReceiveSize = receiveSize;
            Data = data;
            return this;
        }
    }

    /// <summary>
    /// The timings and sizes of one connect-send-receive run, and its error code if it failed.
    /// </summary>
    internal class PortGetResult
    {
        public TimeFrame ConnectTiming { get; set; } = TimeFrame.Invalid;
        public TimeFrame SslTiming { get; set; } = TimeFrame.Invalid;
        public TimeFrame SendTiming { get; set; } = TimeFrame.Invalid;
        public TimeFrame ReceiveTiming { get; set; } = TimeFrame.Invalid;
        public int SendSize { get; set; }
        public int ReceiveSize { get; set; }
        public string ErrorCode { get; set; }
        public byte[] ResponseData { get; set; }
    }

    /// <summary>
    /// The received data, as text with its encoding when it could be recognised, otherwise raw.
    /// </summary>
    internal class PortResponseContent
    {
        public string ErrorCode { get; private set; }

        public MivoRia.Agent.Monitor.Domain.DataTypes.EncodedDataBuffer ResponseDataBufferEncoded { get; private set; }

        public byte[] ResponseDataBufferRaw { get; private set; }

        public static PortResponseContent Create(string errorCode, MivoRia.Agent.Monitor.Domain.DataTypes.EncodedDataBuffer encoded, byte[] raw)
            => new PortResponseContent { ErrorCode = errorCode, ResponseDataBufferEncoded = encoded, ResponseDataBufferRaw = raw };
    }
}
