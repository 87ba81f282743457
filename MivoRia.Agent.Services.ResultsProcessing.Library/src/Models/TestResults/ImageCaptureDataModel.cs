/*
 * One captured image, with its format, size, sub-ID and time offset in milliseconds.
 */
namespace MivoRia.Agent.Services.ResultsProcessing.Library.Models.TestResults;

public class ImageCaptureDataModel
{
    public int FormatType { get; internal set; }
    public int Height { get; internal set; }
    public byte[] ImageData { get; internal set; }
    public int SubId { get; internal set; }
    public int TimeOffsetMSec { get; internal set; }
    public int Width { get; internal set; }

    public ImageCaptureDataModel()
    {
        // Starts as a zero-length array rather than null.
        this.ImageData = [];
    }
}
