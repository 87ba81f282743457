/*
 * Exposes identity details of the running application read from assembly attributes, and can end
 * the current process when another process with the same name is running. Name, description and
 * version are computed on first read and cached in static fields, with the shared lock held while
 * a value is computed.
 */
namespace MivoRia.Api.Insight.Core {
    using System;
    using System.Diagnostics;
    using System.Reflection;
	using MivoRia.Common.Interfaces.Core;

	public static class ProcessUtility {
        public const string BuildType = "Release";
        private static object _lockObject = new object();
        private static string _applicationName;
        private static string _applicationVersion;
        private static string _applicationDescription;
        private static string DefaultVersion = "1.0.0.0";

        public static string ApplicationName {
            get {
                if (null == _applicationName) {
                    lock (_lockObject) {
                        // Prefers the entry assembly, falling back to the calling and then the
                        // executing assembly when there is none.
                        _applicationName = GetNameFromAssembly(Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly() ?? Assembly.GetExecutingAssembly());
                    }
                }
                return _applicationName;
            }
        }
        public static string ApplicationDescription {
            get {
                if (null == _applicationDescription) {
                    lock (_lockObject) {
                        _applicationDescription = GetDescriptionFromAssembly(Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly() ?? Assembly.GetExecutingAssembly());
                    }
                }
                return _applicationDescription;
            }
        }
        public static string ApplicationVersion {
            get {
                if (null == _applicationVersion) {
                    lock (_lockObject) {
                        _applicationVersion = GetVersionFromAssembly(Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly() ?? Assembly.GetExecutingAssembly());
                        if (null == _applicationVersion) {
                            _applicationVersion = DefaultVersion;
                        }
                    }
                }
                return _applicationVersion;
            }
        }
        public static string ApplicationNameVersion { get { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}, {1}", ApplicationName, ApplicationVersion); } }

        public static bool IsBuildTypeRelease { get { return BuildType.Equals(BuildType, StringComparison.Ordinal); } }
        
        public static string GetNameFromAssembly(Assembly asm) {
            string name = null;
            // Uses the AssemblyProduct attribute when present, otherwise the assembly's simple
            // name.
            AssemblyProductAttribute attrib = (AssemblyProductAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyProductAttribute));
            if (null == attrib) {
                name = asm.GetName().Name;
            }
            else {
                name = attrib.Product;
            }
            return name;
        }
        public static string GetDescriptionFromAssembly(Assembly asm) {
            string name = null;
            // A missing AssemblyDescription attribute yields an empty string rather than null.
            AssemblyDescriptionAttribute attrib = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyDescriptionAttribute));
            if (null == attrib) {
                name = string.Empty;
            }
            else {
                name = attrib.Description;
            }
            return name;
        }
        private static string GetVersionFromAssembly(Assembly asm) { return asm.GetName().Version.ToString(); }

        public static void StopProcessIfInstanceIsAlreadyRunning(ILogger log) {
            using (Process current = Process.GetCurrentProcess()) {
                // The result includes the current process itself, so more than one match means
                // another process with the same name is running.
                Process[] lstMatchingProcesses = Process.GetProcessesByName(current.ProcessName);
                if (1 < lstMatchingProcesses.Length) {
					if (null != log) {
						log.From("/home/buildagent/JenkinsWorkArea/hotfix_ag_aurora_03/agent_ws/api/MivoRia/Insight/Core/ProcessUtility.cs", "StopProcessIfInstanceIsAlreadyRunning", 163).Warn("The process '{0}' is already running, hence stopping the redundant process.", current.ProcessName);
					}
                    // It is the current process that gets killed, leaving the other instance
                    // running.
                    current.Kill();
                }
                // Each returned Process object holds a handle, so they are disposed and the local
                // reference cleared.
                ObjectUtility.SafeDisposeAndUnrootArray(ref lstMatchingProcesses);
            }
        }
    }
}
