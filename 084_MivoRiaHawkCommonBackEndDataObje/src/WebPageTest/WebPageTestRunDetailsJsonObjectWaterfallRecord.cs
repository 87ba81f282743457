using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Randomize;
using System.Collections.Generic;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using System.Web;

namespace MivoRia.Hawk.Common.BackEndDataObjects.WebPageTest
{
    /// <summary>
    /// Data structure to capture details of a Page Demo result - the json version 
    /// </summary>
    [Serializable]
    [DataContract]
    public class WebPageTestRunDetailsJsonObjectWaterfallRecord : BaseVersionedDataAutoMember,
                                                                  IComparable<WebPageTestRunDetailsJsonObjectWaterfallRecord>,
                                                                  IEquatable<WebPageTestRunDetailsJsonObjectWaterfallRecord>
    {
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "WebPageTestRunDetailsJsonObjectWaterfallRecord";

        /// <summary>
        /// Initial buffer size used when converting the waterfall to bytes
        /// </summary>
        private const int DefaultConvertToBytesSize = 16384;
        
        /// <summary>
        /// The compressed version of the waterfall data. Please use <see cref="Waterfall"/> instead
        /// </summary>
        private byte[] _waterfallDataCompressed;

        /// <summary>
        /// The waterfall id for which to find the detail waterfall information.
        /// This is represented in the <see cref="WptWaterfallRecord"/>
        /// </summary>
        private string _waterfallId;


        [AutoMember(RndMinValue = 0, RndMaxValue = 100)]
        [DataMember]
        public int DevicePlatformTypeId { get; set; }
        
        [AutoMember(RndMinValue = 0, RndMaxValue=100)]
        /// <summary>
        /// Device type id
        /// </summary>
        [DataMember]
        public int DeviceTypeId { get; set; }
 
        /// <summary>
        /// Convenience method to obtain the number of bytes in the <see cref="WaterfallDataCompressed"/>
        /// array
        /// </summary>
        public int CountWaterfallDataCompressedBytes => _waterfallDataCompressed?.Length ?? 0;

        /// <summary>
        /// In case there were problems de-compressing the waterfall then store it here
        /// </summary>
        [IgnoreDataMember]
        public Exception ExceptionObject { get; set; }
        
        /// <summary>
        /// The waterfall contents
        /// </summary>
        [AutoMember(DoRandomize = false, MonitorDisplayOverride = nameof(DisplayWaterfall))]
        [DataMember]
        public byte[] WaterfallDataCompressed
        {
            get => _waterfallDataCompressed;
            set
            {
                // Array inequality compares references, so assigning the same array instance keeps
                // the cached waterfall, while a new array with equal bytes still clears it.
                if (_waterfallDataCompressed != value)
                {
                    // Clear out the cached result
                    ExceptionObject = null;
                    // Dropping the cache makes the next Waterfall read decompress the new bytes.
                    _waterfall = null;

                    _waterfallDataCompressed = value;
                }
            }
        }

        /// <summary>
        /// Cache of the <see cref="Waterfall"/> in object form
        /// </summary>
        private JsonObject _waterfall;
        
        /// <summary>
        /// Waterfall id
        /// </summary>
        [AutoMember(RndMinCount = 8, RndMaxCount = 32)]
        [DataMember]
        public string WaterfallId
        {
            get => _waterfallId;
            set => ConfigParameter.SetMember(ref _waterfallId, value, 255, $"{ClassName}.{nameof(WaterfallId)}");
        }

        /// <summary>
        /// The waterfall contents
        /// </summary>
        [IgnoreDataMember]
        public JsonObject Waterfall
        {
            get
            {
                // Decompresses lazily, only once per cache. With no compressed bytes the getter
                // returns null.
                if (null == _waterfall 
                    && null != _waterfallDataCompressed)
                {
                    // The cache is assigned before reading, so after a failure the partly read
                    // object stays cached and later reads return it without retrying until the
                    // cache is cleared.
                    _waterfall = new JsonObject();

                    try
                    {
                        // Decompress the array
                        using (var compressedStream = new MemoryStream(_waterfallDataCompressed))
                        {
                            var r=new BinaryReader(new GZipStream(compressedStream,CompressionMode.Decompress));
                            // Load the waterfall object from the compressed stream
                            _waterfall.Read(r);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed read is recorded rather than thrown. Callers check
                        // ExceptionObject to tell a broken waterfall from a good one.
                        ExceptionObject = ex;
                    }
                }

                return _waterfall;
            }
            set
            {
                // Assigning the instance already cached does nothing, so changes made to that
                // object are not recompressed. Assigning null still clears the compressed bytes
                // when only the bytes are held.
                if (_waterfall != value
                    ||
                    (null == value
                     && null != _waterfallDataCompressed))
                {
                    // Clear out the cached result
                    ExceptionObject = null;

                    _waterfall = value;
                    // The compressed bytes are always rebuilt from the object, and null clears
                    // both forms together.
                    _waterfallDataCompressed = null != _waterfall
                                                   ? CompressionUtility.Compress(
                                                                                 BinaryFileUtility
                                                                                    .ConvertToByteArray(_waterfall,
                                                                                                        DefaultConvertToBytesSize)
                                                                                )
                                                   : null;
                }
            }
        }
        
        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// Default constructor, assigning the current version of the structure for and object that is being
        /// constructed new.
        /// </summary>
        public WebPageTestRunDetailsJsonObjectWaterfallRecord()
        {
        }

        /// <summary>
        /// Constructor accepting an object being copied from and copies all the run data from that object.
        /// </summary>
        /// <param name="copyFrom"></param>
        public WebPageTestRunDetailsJsonObjectWaterfallRecord(WebPageTestRunDetailsJsonObjectWaterfallRecord copyFrom) : base(copyFrom.Version)
        {
            DevicePlatformTypeId           = copyFrom.DevicePlatformTypeId;
            DeviceTypeId           = copyFrom.DeviceTypeId;
            _waterfallId           = copyFrom._waterfallId;

            // A null or empty source array leaves the copy's bytes null, so an empty array does
            // not survive copying.
            Int32 count = copyFrom._waterfallDataCompressed?.Length ?? 0;
            if (0 < count)
            {
                // The bytes are copied into a new array so the two records never share one buffer.
                // The cache and error are not copied, and the copy decompresses on demand.
                _waterfallDataCompressed = new byte[count];
                Array.Copy(copyFrom._waterfallDataCompressed, _waterfallDataCompressed, count);
            }
        }
        
        /// <summary>
        /// Implementation of <see cref="IComparable"/> so instances can be compared for sorting purposes
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(WebPageTestRunDetailsJsonObjectWaterfallRecord other)
        {
            // Orders by DeviceTypeId only, so records with the same device type compare equal. A
            // null other throws NullReferenceException.
            return DeviceTypeId.CompareTo(other.DeviceTypeId);
        }

        /// <summary>
        /// A more detailed equals in that it actually does an equals on all the fields
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(WebPageTestRunDetailsJsonObjectWaterfallRecord other)
        {
            return ObjectUtility.AutoMemberEquals(this, other);
        }

        /// <summary>
        /// Randomizes the contents of this record, including the waterfall
        /// </summary>
        /// <param name="parameters"></param>
        public override void Randomize(IDictionary<String, RandomizeParameter> parameters)
        {
            // Parent classes
            base.Randomize(parameters);

            // Assigning through the property also regenerates WaterfallDataCompressed.
            Waterfall = RandomizeUtility.RandomizeObject<JsonObject>(parameters);
        }

        public override void Read(BinaryReader r)
        {
            base.Read(r);

            // DeviceTypeId comes before DevicePlatformTypeId here, the reverse of declaration
            // order. Write uses the same order and both must stay in step.
            DeviceTypeId           = r.ReadInt32();
            DevicePlatformTypeId = r.ReadInt32();
            BinaryFileUtility.ReadVarString1(r,
                                             ref _waterfallId);
            BinaryFileUtility.ReadVarBinary4(r,
                                             ref _waterfallDataCompressed,
                                             true);
            
            BinaryFileUtility.ReadEndOfRecord(r);

        }

        public override void Write(BinaryWriter w)
        {
            base.Write(w);

            // The field order must match Read exactly, ending with the end-of-record marker.
            w.Write(DeviceTypeId);
            w.Write(DevicePlatformTypeId);
            BinaryFileUtility.WriteVarString1(w,
                                              _waterfallId);
            BinaryFileUtility.WriteVarBinary4(w,
                                              _waterfallDataCompressed);

            BinaryFileUtility.WriteEndOfRecord(w);
        }

        /// <summary>
        /// Outputs information about the <see cref="WaterfallDataCompressed"/>
        /// 
        /// Note that because this will actually serialize the whole waterfall we return the 
        /// text as HTML, so that the array is keep out of the conversion to hex
        /// </summary>
        /// <param name="format"></param>
        /// <param name="isPivoted"></param>
        /// <returns></returns>
        public String DisplayWaterfall(MonitorFormat format,
                                       Boolean isPivoted)
        {
            HtmlWriter result = new HtmlWriter();

            result.Table().TableKeyValueHeader();

            Int32 cnt = CountWaterfallDataCompressedBytes;
            result.TableKeyValueRecord("Waterfall-Data-Compressed-Bytes",
                                       $"{cnt:n0}");

            // The cache and error are reset so the display decompresses the current bytes again
            // and shows a fresh result.
            if (0 < cnt)
            {
                // Clear out the cached result
                ExceptionObject = null;
                _waterfall = null;

                // This will generate an exception if the data cannot be de-compressed
                // as such process it as such
                JsonObject waterfall = Waterfall;
                if (null != ExceptionObject)
                {
                    // The exception details go in a nested key/value table inside this row's
                    // second cell.
                    result.Tr()
                                .Td("Exception")
                                .Td();

                    result.Table().TableKeyValueHeader();

                    result.TableKeyValueRecord("Type",
                                               ExceptionObject.GetType().Name);
                    result.TableKeyValueRecord("Message",
                                               ExceptionObject.Message);

                    result.TableKeyValueRecord("Stack-Trace",
                                               ExceptionObject.StackTrace.Replace("\n",
                                                                                  HtmlUtility.Br()));

                    result.TableEnd()
                                .TdEnd()
                                .TrEnd();
                }
                else if (null != waterfall)
                {
                    // The text is HTML-encoded before newlines become line breaks, so the inserted
                    // break markup is not escaped.
                    result.TableKeyValueRecord("Waterfall",
                                               HttpUtility.HtmlEncode(waterfall.ToStringFormatted()).Replace(Environment.NewLine, HtmlUtility.Br()));
                }
            }

            result.TableEnd();

            return result.ToString();
        }

        public override void Clear()
        {
            // Clears the cache and the recorded error along with the data, so no decompressed
            // waterfall outlives its bytes.
            DevicePlatformTypeId = 0;
            DeviceTypeId = 0;
            ExceptionObject = null;
            _waterfall = null;
            _waterfallDataCompressed = null;
            _waterfallId = null;
        }
    }
}
