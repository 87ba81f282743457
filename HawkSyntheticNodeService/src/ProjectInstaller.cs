/*
 * Gives the Windows service installer the service name and description, which a static constructor
 * reads once from this assembly's metadata.
 */
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Server.Service;
using MivoRia.Hawk.Common.Interfaces;
using System;
using System.Configuration.Install;
using System.Reflection;
using System.ServiceProcess;
using MivoRia.Common.Shared.SafeRegex;

namespace MivoRia.Hawk.Synthetic.Service
{
    public class ProjectInstaller : CommonProjectInstaller
    {
        static readonly string ServiceDescription;
        static readonly string ServiceName;


        static ProjectInstaller()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            AssemblyTitleAttribute assemblyTitle = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyTitleAttribute));
            // If the assembly has no AssemblyTitle attribute, its simple name is used instead.
            ServiceName = assemblyTitle != null ? assemblyTitle.Title : assembly.GetName().Name;
            ServiceDescription = ProcessUtility.GetDescriptionFromAssembly(assembly);
        }

        /// <summary>
        /// The static constructor has run by this point, so the base receives the name and
        /// description it read.
        /// </summary>
        public ProjectInstaller() :
            base(ServiceName, ServiceDescription)
        {
        }
    }
}
