/*
 * Discovers test monitor classes in plugin assemblies under a directory tree. Files are first
 * matched by the root extension, then narrowed by the plugin suffix. Each matching file is loaded,
 * and its exported, publicly constructible ITestMonitor classes become ITestMonitorInfo objects.
 * These carry a key derived from the file's metadata and the assembly's versions. Load and
 * reflection failures go to an overridable handler instead of stopping enumeration.
 */
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace MivoRia.Agent.Monitor.Hosting.Support
{
	public class TestMonitorsEnumerator : ITestMonitorCollection
	{
		protected virtual ITestMonitorInfoFactory MonitorInfoFactory { get; }

		protected virtual string PluginAssemblyExtension { get; }

		protected virtual string PluginDirPath { get; }

		protected virtual string RootAssemblyExtension { get; }

		/// <summary>
		/// The query is lazy, so every enumeration of this property rescans the directory and
		/// reloads assemblies.
		/// </summary>
		public virtual IEnumerable<ITestMonitorInfo> MonitorsCollection => GetIteratorImpl();

		private void InternalLoadAssembly(string pluginFile, ref Assembly assembly)
		{
			// throws
			assembly = Assembly.LoadFrom(pluginFile);
		}
		
		protected virtual IEnumerable<ITestMonitorInfo> GetIteratorImpl()
		{
			// Assemblies that failed to load come back null and are filtered out. Missing version
			// attributes are replaced by empty-string versions, so MakePluginId always receives
			// non-null strings.
			return (from pluginFile in GetMonitorPluginFilesInDirectory()
					select new { pluginFile, asm = SafeLoadAssembly(pluginFile) } into @as
					where @as.asm != null
					select new { @as, fi = new FileInfo(@as.pluginFile) } into @as
					select new
					{
						@as,
						fvAttr = (@as.@as.asm.GetCustomAttribute<AssemblyFileVersionAttribute>() ?? new AssemblyFileVersionAttribute(string.Empty))
					} into @as
					select new
					{
						@as,
						avAttr = (@as.@as.@as.asm.GetCustomAttribute<AssemblyVersionAttribute>() ?? new AssemblyVersionAttribute(string.Empty))
					} into @as
					select new
					{
						@as,
						codeBase = @as.@as.@as.@as.asm.CodeBase
					} into @as
					select new
					{
						@as,
						key = MakePluginId(@as.@as.@as.@as.fi.CreationTimeUtc, @as.@as.@as.@as.fi.Length, @as.codeBase, @as.@as.@as.fvAttr.Version, @as.@as.avAttr.Version)
					} into @as
					from mi in GetTestMonitorClassesInAssembly(@as.@as.@as.@as.@as.@as.asm, @as.key)
					select mi);
		}

		protected virtual IEnumerable<string> GetMonitorPluginFilesInDirectory()
		{
			// Both extensions must match. With root "dll" and plugin "monitor.dll", the search
			// returns every .dll file, and this filter keeps only names ending in ".monitor.dll".
			string monitorExtension = "." + PluginAssemblyExtension;
			return from file in SafeDirectoryEnumerateFiles()
				   where file.EndsWith(monitorExtension, StringComparison.InvariantCultureIgnoreCase)
				   select file;
		}

		protected virtual IEnumerable<ITestMonitorInfo> GetTestMonitorClassesInAssembly(Assembly assembly, string key)
		{
			IEnumerable<ITestMonitorInfo> list = new List<ITestMonitorInfo>();
			try
			{
				// The constructor check keeps only types with a public parameterless constructor.
				list = from typeInfo in assembly.GetExportedTypes()
					   where typeInfo.IsClass && typeInfo.IsPublic && typeof(ITestMonitor).IsAssignableFrom(typeInfo) && typeInfo.GetConstructor(Type.EmptyTypes) != null
					   select typeInfo into typeInfo
					   select MonitorInfoFactory.Create(assembly.Location, key, typeInfo.FullName);
				// ToList runs the query inside the try, so reflection or factory exceptions reach
				// HandlePluginAssemblyLoadFailure here instead of surfacing later during
				// enumeration.
				list = list.ToList();
			}
			catch (Exception ex)
			{
				HandlePluginAssemblyLoadFailure(assembly.CodeBase, ex);
			}
			return list;
		}

		/// <summary>
		/// Empty hook; subclasses can override it to log or record plugin failures.
		/// </summary>
		protected virtual void HandlePluginAssemblyLoadFailure(string pluginFile, Exception ex)
		{
		}

		protected virtual string MakePluginId(DateTime fileDate, long fileSize, string codeBase, string asmFileVerStr, string asmVerStr)
		{
			// XOR mixes the code base hash, creation time, file size and both version hashes. If
			// any of these changes, the key almost certainly changes.
			return (codeBase.GetHashCode() ^ fileDate.ToBinary() ^ fileSize ^ asmFileVerStr.GetHashCode() ^ asmVerStr.GetHashCode()).ToString();
		}

		protected virtual IEnumerable<string> SafeDirectoryEnumerateFiles()
		{
			try
			{
				return Directory.EnumerateFiles(PluginDirPath, "*." + RootAssemblyExtension, SearchOption.AllDirectories);
			}
			catch(Exception)
			{
				// The single empty entry drops out in GetMonitorPluginFilesInDirectory unless the
				// plugin extension is empty.
				return new[] { string.Empty }.AsEnumerable();
			}
		}

		protected virtual Assembly SafeLoadAssembly(string pluginFile)
		{
			Assembly assembly = null;
			try
			{
				InternalLoadAssembly(pluginFile, ref assembly);
			}
			catch (Exception ex)
			{
				HandlePluginAssemblyLoadFailure(pluginFile, ex);
			}
			return assembly;
		}

		private TestMonitorsEnumerator()
		{
		}

		public TestMonitorsEnumerator(string pluginDirPath, string pluginAssemblyExtension, string rootAssemblyExtension, ITestMonitorInfoFactory monitorInfoFactory)
		{
			PluginAssemblyExtension = pluginAssemblyExtension;
			PluginDirPath = pluginDirPath;
			RootAssemblyExtension = rootAssemblyExtension;
			MonitorInfoFactory = monitorInfoFactory;
		}
	}
}
