using System;
using System.Diagnostics;
using System.IO;
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Locator
{
    /// <summary>
    /// Installs a stored agent installer unless its version is the one installed (as snsvctest -v
    /// reports it). Windows runs the .msi with msiexec; other platforms unpack the files of the
    /// .rpm (rpm2cpio | cpio) into the root directory.
    /// </summary>
    internal class WindowsInstallAgentExecutor : IWindowsInstallAgentExecutor
    {
        private string _FileName { get; }
        private IAgentInstallStorage _AgentInstallStorage { get; }
        private IPlatform _Platform { get; }

        public WindowsInstallAgentExecutor(string fileName, IAgentInstallStorage agentInstallStorage, IPlatform platform)
        {
            // Only the file name is kept, and the storage resolves its location. A null name
            // throws.
            _FileName = Path.GetFileName(fileName ?? throw new ArgumentNullException(nameof(fileName)));
            _AgentInstallStorage = agentInstallStorage;
            _Platform = platform;
        }

        public void Execute()
        {
            var version = _AgentInstallStorage.GetVersionStringFromFileName(_FileName);
            var installedVersion = _AgentInstallStorage.GetLatestFileInformation().VersionString;
            // Plain string equality, so any other version, older ones included, is installed.
            if (installedVersion == version)
            {
                Console.WriteLine($"DeployEng: version {version} is already installed; {_FileName} skipped");
                return;
            }

            var path = _AgentInstallStorage.GetPath(_FileName);
            Console.WriteLine($"DeployEng: installing {_FileName} (installed version {installedVersion})");
            // Standard error is read to the end before WaitForExit, so a full pipe cannot block
            // the installer.
            var startInfo = new ProcessStartInfo { UseShellExecute = false, RedirectStandardError = true };
            if (_Platform.OperatingSystem.TypeId == PlatformType.Windows)
            {
                startInfo.FileName = "msiexec";
                // The path is quoted so that spaces in it survive. /qn runs without UI, and
                // /norestart keeps the machine from rebooting.
                startInfo.Arguments = $"/i \"{path}\" /qn /norestart";
            }
            else
            {
                startInfo.FileName = "/bin/sh";
                startInfo.ArgumentList.Add("-c");
                // The path is passed as $0 rather than spliced into the script, so the shell does
                // not interpret spaces or special characters in it.
                startInfo.ArgumentList.Add("rpm2cpio \"$0\" | cpio -idmu --quiet");
                startInfo.ArgumentList.Add(path);
                // cpio -i extracts relative to the working directory. -d creates directories, -u
                // overwrites existing files and -m keeps file times.
                startInfo.WorkingDirectory = _Platform.OperatingSystem.PrimaryDriveLetter + Path.DirectorySeparatorChar;
            }

            using (var process = Process.Start(startInfo))
            {
                var errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException($"installer {_FileName} failed ({process.ExitCode}): {errors.Trim()}");
            }
            // Storage is read again so the log shows the version now found.
            Console.WriteLine($"DeployEng: installed version {_AgentInstallStorage.GetLatestFileInformation().VersionString} from {_FileName}");
        }
    }
}
