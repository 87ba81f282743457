/*
 * Declares interfaces for user-agent details, held as small numeric type ids and major versions,
 * and for flagging invalid input with a text label.
 */
using ProtoBuf;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects
{
    namespace RealUser
    {
        public interface IUserAgentData
        {
            byte BrowserMajorVersion { get; set; }
            byte BrowserTypeId { get; set; }
            byte MobileBrandTypeId { get; set; }
            byte MobileDeviceTypeId { get; set; }
            /// <summary>
            /// Unlike the byte members, this version is a nullable ushort, so it can hold values
            /// above 255 or no value at all.
            /// </summary>
            ushort? MobileDeviceMajorVersion { get; set; }
            byte OperatingSystemMajorVersion { get; set; }
            byte OperatingSystemTypeId { get; set; }
        }

        public interface IInvalidInput
        {
            bool HasInvalidInput { get; set; }
            string InvalidDataLabel { get; set; }
            string LabelPrefix { get; }
        }
    }
}
