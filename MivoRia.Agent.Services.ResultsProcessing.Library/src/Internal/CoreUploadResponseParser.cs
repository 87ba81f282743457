/*
 * Turns the reply to a results upload into a CoreUploadResult plus a details text. Checks run in a
 * fixed order: a non-blank transport status message, then a missing or empty body, then the
 * trimmed UTF-8 body text compared against fixed codes.
 */
using System.Net.Http;
using System.Text;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;
using MivoRia.Agent.Services.ResultsProcessing.Library.Enums;
using MivoRia.Agent.Services.ResultsProcessing.Library.Interfaces;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Internal;

internal sealed class CoreUploadResponseParser : ICoreUploadResponseParser
{
    private const string ValidResponseCode = "1";

    public CoreUploadResult Parse(IContentAvailableMessage response, out string? details)
    {
        if (!string.IsNullOrWhiteSpace(response.StatusMessage))
        {
            details = $"CommEng returned status '{response.StatusMessage}'.";
            return CoreUploadResult.RetryableFailure;
        }

        if (response.Content is null || response.Content.Length == 0)
        {
            details = "Core returned an empty response body.";
            return CoreUploadResult.RetryableFailure;
        }

        string content = Encoding.UTF8.GetString(response.Content).Trim();
        // The comparison is exact and case-sensitive after Trim, so a body of " 1\r\n" succeeds
        // while "01" does not.
        if (ValidResponseCode == content)
        {
            details = null;
            return CoreUploadResult.Succeeded;
        }

        // Only "2" is non-retryable; any other body, such as "3" or free text, is reported as
        // retryable.
        CoreUploadResult result = "2" == content ? CoreUploadResult.NonRetryableFailure : CoreUploadResult.RetryableFailure;
        details = result == CoreUploadResult.NonRetryableFailure
            ? $"Core returned non-retryable status '{content}'."
            : $"Core returned retryable status '{content}'.";
        return result;
    }
}
