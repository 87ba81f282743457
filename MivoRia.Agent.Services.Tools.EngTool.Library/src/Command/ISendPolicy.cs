/*
 * Send options bound from the command line through attributes. Count uses short 'c' or long
 * "count", InFile uses "in", and the message name and body are positional values 0 and 1.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Command
{
    public interface ISendPolicy
    {
        [CommandLineArg('c', "count", Required = false, HelpText = "The number of requests to send.")]
        int Count { get; }

        [CommandLineArg("in", Required = false, HelpText = "Json file path.")]
        string InFile { get; }

        [CommandLineValue(0, HelpText = "Message name")]
        string MessageName { get; }

        [CommandLineValue(1, HelpText = "Message body")]
        string MessageBody { get; }
    }
}
