/*
 * Crops a StringBuilder in place to a maximum length by cutting out its middle, and can mark the
 * cut with an ellipsis string.
 */
using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Interfaces;
using System.Text;

namespace MivoRia.Agent.Monitor.Plugins.ProcessHandler.Internal;

internal class StringUtility : IStringParser
{
    private const string Ellipses = "\n...\n";

    public string AddEllipsis(StringBuilder builder, int maxCapture, int minTail, string ellipses = Ellipses)
    {
        // The marker is inserted only when a crop happened and the marker is non-empty.
        if (CropHeadTail(builder, maxCapture, minTail) && ellipses?.Length > 0)
            builder.Insert(maxCapture - minTail, ellipses);

        return builder.ToString();
    }

    public bool CropHeadTail(StringBuilder builder, int maxCapture, int minTail)
    {
        //Crop Head (beginning part of the string)
        var length = builder.Length;
        var overage = Math.Max(0, length - maxCapture);

        if (overage > 0)
        {
            // Example: maxCapture 10, minTail 3 and length 15 give an overage of 5, removed from
            // index 7, which leaves the first 7 and the last 3 characters.
            _ = builder.Remove(startIndex: Math.Min(length, (maxCapture - minTail)), overage);

            return true;
        }

        return false;
    }
}
