/*
 * Trims a StringBuilder to a maximum length while keeping its head and a tail.
 */
using System.Text;

namespace MivoRia.Agent.Monitor.Plugins.ProcessHandler.Interfaces;

public interface IStringParser
{
    bool CropHeadTail(StringBuilder builder, int maxCapture, int minTail);
    string AddEllipsis(StringBuilder builder, int maxCapture, int minTail, string ellipses = null);
}
