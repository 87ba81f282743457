/*
 * Describes one test monitor by its assembly location, key and type name. Readers use it through
 * ITestMonitorInfo, and writers use the explicitly implemented ITestMonitorInfoMutable, whose
 * members read and write the same public properties. The three-argument constructor validates all
 * three values before storing them, while the parameterless one leaves them null.
 */
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using System;

namespace MivoRia.Agent.Monitor.Hosting.DataTypes
{
   public class TestMonitorInfo : ITestMonitorInfo, ITestMonitorInfoMutable
   {
      #region ITestMonitorInfo implementation 

      public string AssemblyLocation { get; protected set; }

      public string Key { get; protected set; }

      public string TypeName { get; protected set; }
      #endregion 

      #region ITestMonitorInfoMutable

      /// <summary>
      /// This explicit member is reachable only through an ITestMonitorInfoMutable reference, and
      /// values set here go through no validation.
      /// </summary>
      string ITestMonitorInfoMutable.AssemblyLocation
      {
         get
         {
            return AssemblyLocation;
         }

         set
         {
            AssemblyLocation = value;
         }
      }

      string ITestMonitorInfoMutable.Key
      {
         get
         {
            return Key;
         }

         set
         {
            Key = value;
         }
      }

      string ITestMonitorInfoMutable.TypeName
      {
         get
         {
            return TypeName;
         }

         set
         {
            TypeName = value;
         }
      }
      #endregion

      #region Constructors 

      public TestMonitorInfo()
      {
         return;
      }

      public TestMonitorInfo(String assemblyLocation, String key, String typeName)
      {
         ValidateStringArgument(assemblyLocation, "assemblyLocation");
         ValidateStringArgument(key, "key");
         ValidateStringArgument(typeName, "typeName");

         AssemblyLocation = assemblyLocation;
         Key = key;
         TypeName = typeName;
      }
      #endregion

      #region Utility methods 

      protected void ValidateStringArgument(String argument, String argName)
      {
         if (argument == null)
            {
            throw new ArgumentNullException(argName);
            }

         // Null was already handled above, so this branch catches only empty or whitespace-only
         // text such as "  ". It reports it as an ArgumentException that carries the parameter
         // name.
         if (String.IsNullOrWhiteSpace(argument))
            {
            throw new ArgumentException("Cannot be an empty or all-whitespace string", argName);
            }

         return;
      }
      #endregion
   }
}
