/*
 * Supplies the settings for launching the interpreter under Node.js: command, command line
 * parameters, file name, and separate Windows and Linux paths.
 */
namespace MivoRia.Agent.Services.TxEng.Library.Internal
{
    public interface ITxTestContextPolicy
    {
        string NodeJsCommand { get; }


        string NodeJsPathWindows { get; }


        string NodeJsPathLinux { get; }


        string NodeJsCommandLineParameters { get; }


        string InterpreterFilename { get; }


        string InterpreterPathWindows { get; }


        string InterpreterPathLinux { get; }
    }
}
