/*
 * Read-only settings for the Node.js command, its command-line parameters and the interpreter file
 * name, each path given separately for Windows and Linux.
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
