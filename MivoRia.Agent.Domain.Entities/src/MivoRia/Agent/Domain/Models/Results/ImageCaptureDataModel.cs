/*
 * One captured image: its raw bytes, pixel width and height, a format code and a time offset in
 * milliseconds.
 */
namespace MivoRia.Agent.Domain.Models.Results;

public class ImageCaptureDataModel
{
    public int FormatType { get; internal set; }
    public int SubId { get; internal set; }
    public int TimeOffsetMSec { get; internal set; }
    public int Height { get; internal set; }
    public int Width { get; internal set; }
    /// <summary>
    /// ImageData starts as an empty array, not null.
    /// </summary>
    public byte[] ImageData { get; internal set; } = Array.Empty<byte>();
}
