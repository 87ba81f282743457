/*
 * Exposes the messages DLL file name for reading and writing; MessagePolicy supplies the default.
 */
using MivoRia.Agent.Foundation.Policy;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Command
{
    interface IMessagePolicy
    {
        string MessagesDllName
        {
            get; set;
        }
    }
}
