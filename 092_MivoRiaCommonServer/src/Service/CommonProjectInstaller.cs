/*
 * Builds a Windows service installer that sets the service's account, start mode, dependency and
 * failure-recovery action. The named constructor can read configuration for the executable passed
 * as the last command-line argument. Callbacks on those parameters fill two static fields, which
 * SetupAccountUserPassword turns into the process installer's account and, for a User account,
 * credentials read from a secured store. After installation, the AfterInstall handler runs sc so
 * the service restarts when it fails.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Server.Service
{
  /// <summary>
  /// RunInstaller(true) lets installer tools find this class; its constructors are protected, so it
  /// is used through a derived installer.
  /// </summary>
  [RunInstaller(true)]
  public class CommonProjectInstaller : Installer
  {
    public const string DefaultInstallerSecurityStore = "Installer";

    public string Name
    {
      get { return _serviceInstaller.ServiceName; }
      set
      {
        // The display name is kept equal to the service name.
        _serviceInstaller.ServiceName = value;
        _serviceInstaller.DisplayName = value;
      }
    }

    public string Description
    {
      get { return _serviceInstaller.Description; }
      set
      {
        _serviceInstaller.Description = value;
      }
    }

    public ServiceAccount ServiceProcessInstallerAccount
    {
      get { return _serviceProcessInstaller.Account; }
      set { _serviceProcessInstaller.Account = value; }
    }

    public ServiceStartMode ServiceInstallerStartType
    {
      get { return _serviceInstaller.StartType; }
      set { _serviceInstaller.StartType = value; }
    }

    /// <summary>
    /// GetCallingAssembly gives the assembly whose code called this constructor; the name and
    /// description are read from it.
    /// </summary>
    protected CommonProjectInstaller() : this(Assembly.GetCallingAssembly())
    {
      _components = null;
    }

    protected CommonProjectInstaller(Assembly assembly) : this(ProcessUtility.GetNameFromAssembly(assembly), ProcessUtility.GetDescriptionFromAssembly(assembly))
    {
      _components = null;
    }

    readonly ServiceInstaller _serviceInstaller = new ServiceInstaller();
    readonly ServiceProcessInstaller _serviceProcessInstaller = new ServiceProcessInstaller();

    /// <summary>
    /// Standard 'named' constructor
    /// </summary>
    protected CommonProjectInstaller(string name, string description)
    {
      var cmdlineArgs = Environment.GetCommandLineArgs();
      // Only the last argument is checked, and only when there is more than the program path; a
      // run ending in Service.exe gives Service.exe.
      var fileName = 1 < cmdlineArgs.Length ? cmdlineArgs[cmdlineArgs.Length - 1] : null;
      var fileInfo = fileName != null && fileName.LastIndexOf(".exe", StringComparison.OrdinalIgnoreCase) == fileName.Length - 4 ? new FileInfo(fileName) : null;
      try
      {
        if (fileInfo != null)
        {
          _log = new Logger(console: LoggerOptions.ConsoleToFile, log: LoggerOptions.None);
          var parameters = new ConfigParameterContainer(ConfigParameterContainer.Options.Prefix_CwdFileName) { Log = _log };
          parameters.SetConfiguration(fileInfo.FullName, false);
          // Parameters must be added before GetValues, so their OnSetValue callbacks set the
          // static fields that SetupAccountUserPassword reads next.
          AddParameters(parameters);
          parameters.GetValues();
          SetupAccountUserPassword(_log);
        }
        else
        {
          // Without an executable path no configuration is read, and the service runs as
          // LocalSystem.
          _serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
        }
      }
      catch (Exception exception)
      {
        // A failure while reading configuration is logged and not rethrown, and the account stays
        // at whatever was set before the failure.
        _log?.Exception(exception);
      }

      _serviceInstaller.StartType = ServiceStartMode.Automatic;
      // winmgmt is the WMI service, so this service is started only after it.
      _serviceInstaller.ServicesDependedOn = new[] { "winmgmt" };

      // A null name or description leaves the installer's existing values.
      if (name != null) Name = name;
      if (description != null) Description = description;

      Installers.AddRange(new Installer[]
      {
        _serviceProcessInstaller,
        _serviceInstaller
      });

      InitializeComponent();
      // The handler runs once Install has finished, when the service exists and sc can change it.
      AfterInstall += CommonProjectInstaller_AfterInstall;
    }

    private static readonly ConfigParameterIntegerLimits ParameterAccountLimits = new ConfigParameterIntegerLimits((long)ServiceAccount.LocalSystem, (long)ServiceAccount.LocalService, (long)ServiceAccount.User);
    const string ParameterAccount = "InstallerAccount";
    const string ParameterAccountDescription = "Specifies the type of account to use for the service.\r\nUse one of the following enumerations for this value:\r\n\t> 0 = LocalService\r\n\t> 1 = NetworkService\r\n\t> 2 = LocalSystem\r\n\t> 3 = User";
    /// <summary>
    /// This is static, so a value set while one instance reads configuration is seen by every
    /// instance in the process.
    /// </summary>
    static ServiceAccount _account = ServiceAccount.LocalSystem;

    const string ParameterAccountSecurityStore = "InstallerAccountStore";
    const string ParameterAccountSecurityStoreDescription = "The secured store name where the encrypted installer credentials are stored.";
    const string ParameterAccountSecurityStoreDefault = DefaultInstallerSecurityStore;
    static string _accountSecurityStore = DefaultInstallerSecurityStore;

    static void AddParameters(ConfigParameterContainer parameters)
    {
      var ps = new ConfigParameter(ParameterAccount, ParameterAccountDescription, ParameterAccountLimits);
      // Runs when GetValues assigns the parameter. The integer is cast directly to ServiceAccount,
      // which follows the numbering in the description text.
      ps.OnSetValue += (sender_, e_) => _account = (ServiceAccount)((ConfigParameter)sender_).ValueInt;
      parameters.Add(ps);

      ps = new ConfigParameter(ParameterAccountSecurityStore, ParameterAccountSecurityStoreDescription, ParameterAccountSecurityStoreDefault);
      ps.OnSetValue += (sender_, e_) => _accountSecurityStore = ((ConfigParameter)sender_).ValueString;
      parameters.Add(ps);
    }

    void CommonProjectInstaller_AfterInstall(object sender, InstallEventArgs e)
    {
      var processExitCode = 0;
      try
      {
        using (Process scProcess = new Process())
        {
          ProcessStartInfo processInfo = scProcess.StartInfo;
          processInfo.FileName = "sc";
          processInfo.CreateNoWindow = true;

          //restart - Restart the service.
          //reboot - Reboot the computer.
          //run / <program> <args> - Run  a  command.
          //none - Do nothing.
          processInfo.Arguments = string.Format("failure \"{0}\" reset= 0 actions= restart/60000", Name);
          // With reset= 0 and actions= restart/60000, sc makes Windows restart the service 60000
          // ms, or one minute, after it fails.
          scProcess.Start();
          scProcess.WaitForExit();
          // If sc cannot be started, processExitCode keeps its value of 0, so a logged 0 does not
          // by itself show that sc ran.
          processExitCode = scProcess.ExitCode;
        }
      }
      catch (Exception e_)
      {
        _log?.Exception(e_);
        Console.WriteLine("CommonProjectInstaller_AfterInstall - {0} -> {1}", e_.GetType().Name, e_.Message);
      }
      finally
      {
        _log?.Info("CommonProjectInstaller_AfterInstall -> exit_code={0}", processExitCode);
        Console.WriteLine("CommonProjectInstaller_AfterInstall -> exit_code={0}", processExitCode);
      }
    }

    IContainer _components;

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    protected virtual void InitializeComponent()
    {
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">
    /// true if managed resources should be disposed; otherwise, false.
    /// </param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && _components != null)
      {
        _components.Dispose();
      }

      base.Dispose(disposing);
    }

    private MivoRia.Common.Core.Log.Logger _log;
    private string _accountUsername;
    private string _accountPassword;

    private void SetupAccountUserPassword(MivoRia.Common.Core.Log.Logger log)
    {
      _serviceProcessInstaller.Account = _account;

      // Only the User account needs a username and password; every other account is complete at
      // this point.
      if (_account != ServiceAccount.User) return;

      try
      {
        // A missing store is logged and not rethrown; the null checks below then choose the
        // account.
        SecurityUtility.GetSecuredCredentials(_accountSecurityStore, out _accountUsername, out _accountPassword);
        log.Info($"CommonProjectInstaller.SetupAccountUserPassword - found and using installer user-account security credentials");
      }
      catch (Exception exception)
      {
        log.Info("CommonProjectInstaller.SetupAccountUserPassword - installer security files not found in file system or registry");
        log.Exception(exception);
      }

      // Both username and password are needed. If either is missing, the installer falls back to
      // LocalSystem instead of installing a User service without credentials.
      if (_accountUsername != null && _accountPassword != null)
      {
        _serviceProcessInstaller.Username = _accountUsername ?? string.Empty;
        // Very bad security practice to put actual password here, but we have no other options in our Windows Self Hosted architecture.  Password can only come from registry or command line.  Not file system or environment variables.
        _serviceProcessInstaller.Password = _accountPassword ?? string.Empty;
        log.Info("CommonProjectInstaller.SetupAccountUserPassword - user=\"{0}\"", _serviceProcessInstaller.Username);
      }
      else
      {
        log.Warn("CommonProjectInstaller.SetupAccountUserPassword - using LocalSystem account");
        _serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
      }
    }
  }
}
