/*
 * Groups a capture's text captures, filmstrip images and one final image. Both lists start empty,
 * while the final image starts null.
 */
using System.Collections.Generic;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Models.TestResults;

public class CapturePayloadModel
{
    public IReadOnlyList<TextCaptureDataModel> TextCaptures { get; internal set; }
    public IReadOnlyList<ImageCaptureDataModel> FilmstripImages { get; internal set; }
    public ImageCaptureDataModel FinalImage { get; internal set; }

    public CapturePayloadModel()
    {
        this.TextCaptures = [];
        this.FilmstripImages = [];
    }
}
