/*
 * Entry point contract: ExecuteAsync runs the tool and yields an integer result.
 */
using System.Threading.Tasks;

namespace MivoRia.Agent.Services.Tools.EngTool.Library
{
    public interface IEngToolModel
    {
        Task<int> ExecuteAsync();
    }
}
