using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.CaptureServer.Library;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// One browser's answer for a test, queued in the <see cref="BrowserResultsQueueJobPool"/>:
    /// the raw Chrome payload (HAR, screenshots, response content and application data lines), or
    /// results that the IE or Safari paths already built. Only the test and the Chrome payload are
    /// kept in the pool's cache file.
    /// </summary>
    public class BrowserResultsData : IBinaryReaderWriter
    {
        private const byte CurrentVersion = 1;

        private SortedDictionary<byte, CaptureFileData> _captureFileDataDictionary = new SortedDictionary<byte, CaptureFileData>();

        public BrowserResultsData()
        {
            CreationTimeUtc = DateTime.UtcNow;
        }

        public BrowserResultsData(SyntheticNodeTest test, string chromeData, string browserVersion, DateTime testStartTime)
            : this()
        {
            Test = test;
            ChromeData = chromeData;
            BrowserVersion = browserVersion;
            TestStartTime = testStartTime;
        }

        public SyntheticNodeTest Test { get; private set; }

        /// <summary>
        /// The newline-separated payload of the Chrome extension, or null for other browsers.
        /// </summary>
        public string ChromeData { get; private set; }

        public bool HasChromeData
        {
            get { return ChromeData != null; }
        }

        public string BrowserVersion { get; private set; }

        public DateTime TestStartTime { get; private set; }

        public DateTime CreationTimeUtc { get; private set; }

        public int DataLength
        {
            get { return ChromeData != null ? ChromeData.Length : 0; }
        }

        public Results IEResults { get; set; }

        public Results SafariResults { get; set; }

        public object TestEngData { get; set; }

        public SortedDictionary<byte, CaptureFileData> CaptureFileDataDictionary
        {
            get { return _captureFileDataDictionary; }
            set { _captureFileDataDictionary = value ?? new SortedDictionary<byte, CaptureFileData>(); }
        }

        /// <summary>
        /// The in-progress key: one entry per test.
        /// </summary>
        public string KeyString
        {
            get { return Test != null ? Test.TestKey : string.Empty; }
        }

        public bool IsTooOld(DateTime utcNow, int maxAgeSec)
        {
            return (utcNow - CreationTimeUtc).TotalSeconds > maxAgeSec;
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(CurrentVersion);
            writer.Write(CreationTimeUtc.Ticks);
            writer.Write(TestStartTime.Ticks);
            writer.Write(BrowserVersion ?? string.Empty);
            writer.Write(ChromeData != null);
            if (ChromeData != null)
            {
                writer.Write(ChromeData);
            }
            writer.Write(Test != null);
            if (Test != null)
            {
                Test.Write(writer);
            }
        }

        public void Read(BinaryReader reader)
        {
            reader.ReadByte();
            CreationTimeUtc = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
            TestStartTime = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
            BrowserVersion = reader.ReadString();
            ChromeData = reader.ReadBoolean() ? reader.ReadString() : null;
            if (reader.ReadBoolean())
            {
                Test = new SyntheticNodeTest();
                Test.Read(reader);
            }
        }
    }
}
