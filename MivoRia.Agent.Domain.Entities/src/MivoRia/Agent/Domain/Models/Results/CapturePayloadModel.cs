/*
 * Contents of a capture: text captures, a filmstrip of image frames, and an optional final image
 * that is null when absent.
 */
namespace MivoRia.Agent.Domain.Models.Results;

public class CapturePayloadModel
{
    public IReadOnlyList<TextCaptureDataModel> TextCaptures { get; internal set; } = Array.Empty<TextCaptureDataModel>();
    public IReadOnlyList<ImageCaptureDataModel> FilmstripImages { get; internal set; } = Array.Empty<ImageCaptureDataModel>();
    public ImageCaptureDataModel? FinalImage { get; internal set; }
}
