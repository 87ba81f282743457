/*
 * Describes one capture record and its payload of text captures, filmstrip images and a final
 * image. CaptureDataModel carries the identifiers, times and flags, and CapturePayloadModel groups
 * the content. ImageCaptureDataModel and TextCaptureDataModel each hold one piece of that content,
 * and each has a SubId.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Models.Results
{
    public class CaptureDataModel
    {
        public DateTime ActualRuntimeUtc { get; internal set; }

        public DateTime CreateDateUtc { get; internal set; }

        public int DivisionId { get; internal set; }

        public bool IsInstantaneous { get; internal set; }

        public long Id { get; internal set; }

        public int MonitorTypeId { get; internal set; }

        public DateTime ReportWindowUtc { get; internal set; }

        public bool StoreInDataCenter { get; internal set; }

        public int SyntheticLocationId { get; internal set; }

        public int TransactionStepIndex { get; internal set; }

        /// <summary>
        /// Null until assigned; the lists inside the payload default to empty arrays.
        /// </summary>
        public CapturePayloadModel Payload { get; internal set; }
    }

    public class CapturePayloadModel
    {
        public IReadOnlyList<TextCaptureDataModel> TextCaptures { get; internal set; } = Array.Empty<TextCaptureDataModel>();

        public IReadOnlyList<ImageCaptureDataModel> FilmstripImages { get; internal set; } = Array.Empty<ImageCaptureDataModel>();

        /// <summary>
        /// A single image that is null when unset, unlike the filmstrip list, which defaults to
        /// empty.
        /// </summary>
        public ImageCaptureDataModel FinalImage { get; internal set; }
    }

    public class ImageCaptureDataModel
    {
        public int FormatType { get; internal set; }

        public int SubId { get; internal set; }

        public int TimeOffsetMSec { get; internal set; }

        public int Height { get; internal set; }

        public int Width { get; internal set; }

        /// <summary>
        /// Defaults to an empty byte array rather than null, so length checks work before
        /// assignment.
        /// </summary>
        public byte[] ImageData { get; internal set; } = Array.Empty<byte>();
    }

    public class TextCaptureDataModel
    {
        /// <summary>
        /// Flag for how ResponseContent is stored; the text fields below default to null.
        /// </summary>
        public bool IsResponseContentJsonEscaped { get; internal set; }

        public int SubId { get; internal set; }

        public string RequestHeaders { get; internal set; }

        public string ResponseHeaders { get; internal set; }

        public string ResponseContent { get; internal set; }

        public string SslCertificateData { get; internal set; }
    }
}
