/*
 * Binds the optional long argument "engtool-options", which has no short form, to
 * EngToolOptionsName.
 */
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.Tools.EngTool.Library.Policies
{
    /// <summary>
    /// Policy for the Engtool itself
    /// </summary>
    public interface IEngtoolOptionsPolicy
    {
        [CommandLineArg("engtool-options", Required = false, HelpText = "Eng tool Options")]
        string EngToolOptionsName
        {
            get;
        }
    }
}
