/*
 * Holds the assembly location, key and type name that identify a test monitor. Readers see it as
 * read-only through ITestMonitorInfo, while code holding ITestMonitorInfoMutable can reassign each
 * value. The three-argument constructor rejects null, empty or whitespace values. The
 * parameterless constructor and the mutable setters apply no checks, so values set that way may be
 * null or blank.
 */
using System;
using MivoRia.Agent.Monitor.Hosting.Interfaces;

namespace MivoRia.Agent.Monitor.Hosting.DataTypes
{
    public class TestMonitorInfo : ITestMonitorInfo, ITestMonitorInfoMutable
    {
        #region Properties

        public String AssemblyLocation { get; protected set; }

        public String Key { get; protected set; }

        public String TypeName { get; protected set; }

        #endregion

        #region Explicit interface implementation

        /// <summary>
        /// The explicit implementations route writes to the protected setters, so the public class
        /// surface stays read-only unless the object is cast to the mutable interface.
        /// </summary>
        String ITestMonitorInfoMutable.AssemblyLocation
        {
            get { return AssemblyLocation; }
            set { AssemblyLocation = value; }
        }

        String ITestMonitorInfoMutable.Key
        {
            get { return Key; }
            set { Key = value; }
        }

        String ITestMonitorInfoMutable.TypeName
        {
            get { return TypeName; }
            set { TypeName = value; }
        }

        #endregion

        #region Constructors

        public TestMonitorInfo()
        {
        }

        public TestMonitorInfo(String assemblyLocation, String key, String typeName)
        {
            // Every argument is checked before any property is assigned, so one failing argument
            // leaves all three properties unset. Example: a key of " " throws ArgumentException
            // naming "key".
            ValidateStringArgument(assemblyLocation, "assemblyLocation");
            ValidateStringArgument(key, "key");
            ValidateStringArgument(typeName, "typeName");

            AssemblyLocation = assemblyLocation;
            Key = key;
            TypeName = typeName;
        }

        #endregion

        #region Methods

        protected void ValidateStringArgument(String argument, String argName)
        {
            // Null is tested first so that it raises ArgumentNullException rather than the general
            // ArgumentException, which IsNullOrWhiteSpace would also trigger for null.
            if (argument is null)
            {
                throw new ArgumentNullException(argName);
            }

            if (String.IsNullOrWhiteSpace(argument))
            {
                throw new ArgumentException("Cannot be an empty or all-whitespace string", argName);
            }
        }

        #endregion
    }
}
