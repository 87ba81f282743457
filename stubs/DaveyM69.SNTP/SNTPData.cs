// Replaces DaveyM69.Components.SNTP (DaveyM69's SNTP client, not served): builds the 48-byte
// client request and reads a server reply (RFC 4330), giving offset, round-trip delay, root delay
// and dispersion in seconds. Sending and receiving is left to the caller's UDP socket.
using System;
using System.Buffers.Binary;

namespace DaveyM69.Components.SNTP
{
    public enum Mode
    {
        Reserved = 0,
        SymmetricActive = 1,
        SymmetricPassive = 2,
        Client = 3,
        Server = 4,
        Broadcast = 5,
        ReservedForNTPControlMessage = 6,
        ReservedForPrivateUse = 7
    }

    public enum Stratum
    {
        Unspecified,        // 0: kiss-of-death
        PrimaryReference,   // 1
        SecondaryReference, // 2-15
        Reserved            // 16-255
    }

    public class SNTPData
    {
        public const int SNTPDataLength = 48;
        private static readonly DateTime Epoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly byte[] _data;

        /// <summary>Reads a server reply; destinationDateTime is the UTC time it arrived.</summary>
        public SNTPData(byte[] data, DateTime destinationDateTime)
        {
            if (data == null || data.Length < SNTPDataLength)
                throw new ArgumentException("An SNTP packet has at least 48 bytes.", nameof(data));
            _data = data;
            DestinationDateTime = destinationDateTime;
        }

        /// <summary>A version 4 client request carrying transmitDateTime (UTC) as its transmit timestamp.</summary>
        public static byte[] GetClientRequest(DateTime transmitDateTime)
        {
            var request = new byte[SNTPDataLength];
            request[0] = (4 << 3) | (byte) Mode.Client;
            WriteTimestamp(request, 40, transmitDateTime);
            return request;
        }

        public int VersionNumber => (_data[0] >> 3) & 0x07;
        public Mode Mode => (Mode) (_data[0] & 0x07);
        public int StratumNumber => _data[1];
        public Stratum Stratum => StratumNumber == 0 ? Stratum.Unspecified : StratumNumber == 1 ? Stratum.PrimaryReference : StratumNumber <= 15 ? Stratum.SecondaryReference : Stratum.Reserved;

        /// <summary>Seconds (signed 16.16 fixed point).</summary>
        public double RootDelay => BinaryPrimitives.ReadInt32BigEndian(_data.AsSpan(4)) / 65536.0;
        /// <summary>Seconds (unsigned 16.16 fixed point).</summary>
        public double RootDispersion => BinaryPrimitives.ReadUInt32BigEndian(_data.AsSpan(8)) / 65536.0;

        public DateTime OriginateDateTime => ReadTimestamp(24);
        public DateTime ReceiveDateTime => ReadTimestamp(32);
        public DateTime TransmitDateTime => ReadTimestamp(40);
        public DateTime DestinationDateTime { get; }

        /// <summary>Seconds the local clock is behind the server: ((T2 - T1) + (T3 - T4)) / 2.</summary>
        public double LocalClockOffset => ((ReceiveDateTime - OriginateDateTime) + (TransmitDateTime - DestinationDateTime)).TotalSeconds / 2;
        /// <summary>Seconds on the network: (T4 - T1) - (T3 - T2).</summary>
        public double RoundTripDelay => ((DestinationDateTime - OriginateDateTime) - (TransmitDateTime - ReceiveDateTime)).TotalSeconds;

        private DateTime ReadTimestamp(int offset)
        {
            ulong seconds = BinaryPrimitives.ReadUInt32BigEndian(_data.AsSpan(offset));
            ulong fraction = BinaryPrimitives.ReadUInt32BigEndian(_data.AsSpan(offset + 4));
            return Epoch.AddTicks((long) (seconds * TimeSpan.TicksPerSecond + (fraction * TimeSpan.TicksPerSecond >> 32)));
        }

        private static void WriteTimestamp(byte[] buffer, int offset, DateTime utc)
        {
            long ticks = (utc.ToUniversalTime() - Epoch).Ticks;
            ulong seconds = (ulong) (ticks / TimeSpan.TicksPerSecond);
            ulong fraction = ((ulong) (ticks % TimeSpan.TicksPerSecond) << 32) / TimeSpan.TicksPerSecond;
            BinaryPrimitives.WriteUInt32BigEndian(buffer.AsSpan(offset), (uint) seconds);
            BinaryPrimitives.WriteUInt32BigEndian(buffer.AsSpan(offset + 4), (uint) fraction);
        }
    }
}
