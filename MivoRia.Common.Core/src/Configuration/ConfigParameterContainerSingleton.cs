/*
 * Keeps one process-wide ConfigParameterContainer behind a static lock, created by the first Init
 * call and released by Finish. Every Init overload funnels into one of two locked methods: the
 * five-argument one builds a new container from description, options, input types, registry key
 * and database prefix, while the other adopts a container the caller built. Overloads without a
 * description use ProcessUtility.ApplicationDescription, and missing strings become null. A second
 * Init before Finish throws SingletonAlreadyInitializedException, and Parameters returns null
 * before the first Init and after Finish.
 */
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Configuration
{
  public static class ConfigParameterExtensions
  {
    /// <summary>
    /// Puts the container after the parameter so a definition can end with param.AddTo(container);
    /// it only forwards to the container's Add.
    /// </summary>
    public static void AddTo(
    this ConfigParameter param,
    ConfigParameterContainer parameters)
    {
      parameters.Add(param);
    }
  }
  public class ConfigParameterContainerSingleton
  {
    /// <summary>
    /// Guards _instance and _parameters together, so the check-and-create in Init and the reset in
    /// Finish cannot interleave.
    /// </summary>
    static object _lockObject = new object();
    /// <summary>
    /// Passed to SingletonAlreadyInitializedException to name the class that refused a second Init.
    /// </summary>
    public const string ClassName = "ConfigParameterContainerSingleton";
    /// <summary>
    /// Non-null only between a successful Init and Finish; it is the flag Init tests, while the
    /// container itself lives in the static _parameters.
    /// </summary>
    static ConfigParameterContainerSingleton _instance = null;
    static ConfigParameterContainer _parameters = null;
    public static ConfigParameterContainer Parameters
    {
      get
      {
        lock (_lockObject)
          return _parameters;
      }
      // Internal, so code in this assembly can swap the container without going through Init;
      // doing so leaves _instance as it is.
      internal set
      {
        lock (_lockObject)
          _parameters = value;
      }
    }
    /// <summary>
    /// Writes the static field rather than an instance field; Init calls it while holding
    /// _lockObject, which keeps that write consistent with _instance.
    /// </summary>
    protected ConfigParameterContainerSingleton(
    string description,
    ConfigParameterContainer.Options options,
    ConfigParameter.InputTypes inputTypes,
    string regKey,
    string databasePrefix)
    {
      _parameters = new ConfigParameterContainer(description,
                                                 options,
                                                 inputTypes,
                                                 regKey,
                                                 databasePrefix);
    }
    /// <summary>
    /// Adopts the caller's container reference as is, so later changes the caller makes to that
    /// object are seen through Parameters.
    /// </summary>
    protected ConfigParameterContainerSingleton(ConfigParameterContainer parameters)
    {
      _parameters = parameters;
    }
    /// <summary>
    /// Unlike the other overloads that leave out inputTypes, this one passes NameValueCollection
    /// instead of None.
    /// </summary>
    public static ConfigParameterContainer Init()
    {
      return Init(ProcessUtility.ApplicationDescription,
                  ConfigParameterContainer.Options.None,
                  ConfigParameter.InputTypes.NameValueCollection,
                  null,
                  null);
    }
    public static ConfigParameterContainer Init(string description)
    {
      return Init(description,
                  ConfigParameterContainer.Options.None,
                  ConfigParameter.InputTypes.None,
                  null,
                  null);
    }
    public static ConfigParameterContainer Init(ConfigParameterContainer.Options options)
    {
      return Init(ProcessUtility.ApplicationDescription,
                  options,
                  ConfigParameter.InputTypes.None,
                  null,
                  null);
    }
    public static ConfigParameterContainer Init(string description,
                                                ConfigParameterContainer.Options options)
    {
      return Init(description,
                  options,
                  ConfigParameter.InputTypes.None,
                  null,
                  null);
    }
    public static ConfigParameterContainer Init(ConfigParameterContainer.Options options,
                                                string regKey)
    {
      return Init(ProcessUtility.ApplicationDescription,
                  options,
                  ConfigParameter.InputTypes.None,
                  regKey,
                  null);
    }
    public static ConfigParameterContainer Init(string description,
                                                ConfigParameterContainer.Options options,
                                                string regKey)
    {
      return Init(description,
                  options,
                  ConfigParameter.InputTypes.None,
                  regKey,
                  null);
    }
    public static ConfigParameterContainer Init(ConfigParameterContainer.Options options,
                                                ConfigParameter.InputTypes inputTypes)
    {
      return Init(ProcessUtility.ApplicationDescription,
                  options,
                  inputTypes,
                  null,
                  null);
    }
    public static ConfigParameterContainer Init(string description,
                                                ConfigParameterContainer.Options options,
                                                ConfigParameter.InputTypes inputTypes)
    {
      return Init(description,
                  options,
                  inputTypes,
                  null,
                  null);
    }
    public static ConfigParameterContainer Init(ConfigParameterContainer.Options options,
                                                ConfigParameter.InputTypes inputTypes,
                                                string regKey)
    {
      return Init(ProcessUtility.ApplicationDescription,
                  options,
                  inputTypes,
                  regKey,
                  null);
    }
    public static ConfigParameterContainer Init(string description,
                                                ConfigParameterContainer.Options options,
                                                ConfigParameter.InputTypes inputTypes,
                                                string regKey)
    {
      return Init(description,
                  options,
                  inputTypes,
                  regKey,
                  null);
    }
    public static ConfigParameterContainer Init(ConfigParameterContainer.Options options,
                                                ConfigParameter.InputTypes inputTypes,
                                                string regKey,
                                                string databasePrefix)
    {
      return Init(ProcessUtility.ApplicationDescription,
                  options,
                  inputTypes,
                  regKey,
                  databasePrefix);
    }
    /// <summary>
    /// Creation and the _instance check share one lock, so two racing first calls yield one
    /// container and the other caller gets SingletonAlreadyInitializedException.
    /// </summary>
    public static ConfigParameterContainer Init(string description,
                                                ConfigParameterContainer.Options options,
                                                ConfigParameter.InputTypes inputTypes,
                                                string regKey,
                                                string databasePrefix)
    {
      lock (_lockObject)
      {
        if (_instance == null)
          _instance = new ConfigParameterContainerSingleton(description,
                                                            options,
                                                            inputTypes,
                                                            regKey,
                                                            databasePrefix);
        else
          throw new SingletonAlreadyInitializedException(ClassName);
      }
      return _parameters;
    }
    /// <summary>
    /// Same once-only rule as the five-argument Init, but the given container becomes the
    /// singleton's and its settings are not rebuilt.
    /// </summary>
    public static ConfigParameterContainer Init(ConfigParameterContainer parameters)
    {
      lock (_lockObject)
      {
        if (_instance == null)
          _instance = new ConfigParameterContainerSingleton(parameters);
        else
          throw new SingletonAlreadyInitializedException(ClassName);
      }
      return _parameters;
    }
    /// <summary>
    /// Calling it with nothing initialized does nothing; afterwards Parameters is null and Init may
    /// run again, building or adopting a new container.
    /// </summary>
    public static void Finish()
    {
      lock (_lockObject)
      {
        if (_instance != null)
        {
          _parameters = null;
          _instance = null;
        }
      }
    }
  }
}
