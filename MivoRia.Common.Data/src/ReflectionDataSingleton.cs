#region Using

using System;
using System.Collections.Generic;

#endregion

namespace MivoRia.Common.Data
{
  /// <summary>
  /// Provides a single point to get and set data that can NOT be bound
  /// by a specific serialization product, but can still be serialized
  /// generically as a Reflection file.
  /// 
  /// This code must be redundant, or replaced, for each application.
  /// The code must be redundant to allow for different applications
  /// to share type name across different assemblies.
  /// </summary>
  public class ReflectionDataSingleton
  {
    #region Constructors

    /// <summary>
    /// Do not construct via Constructor,
    /// use the static methods instead.
    /// </summary>
    protected ReflectionDataSingleton()
    {
      // Nop
    }

    #endregion

    #region Member Methods

    /// <summary>
    /// Add meta-typing binding for read/write to untyped object.
    /// </summary>
    /// <param name="className">Class name as String</param>
    /// <param name="type">Type for which to provide meta-typing</param>
    public static void Add(String className, Type type)
    {
      // Adding an existing name replaces its type rather than throwing.
      lock (_lockObject)
      {
        _hashClassNameToType[className] = type;
      } // End lock
    }

    /// <summary>
    /// Remove typing on reflection object.
    /// </summary>
    /// <param name="className">Class name as String</param>
    public static void Remove(String className)
    {
      lock (_lockObject)
      {
        // Removing a name that is not present does nothing.
        _hashClassNameToType.Remove(className);
      } // End lock
    }

    /// <summary>
    /// Get the type of the class based upon class name.
    /// </summary>
    /// <param name="className">Class name as String</param>
    /// <returns>
    /// Type for 'className' (case sensitive), null when not defined.
    /// </returns>
    public static Type GetType(String className)
    {
      // A null className makes Dictionary throw ArgumentNullException; an unknown name returns
      // null.
      Type type = null;
      lock (_lockObject)
      {
        _hashClassNameToType.TryGetValue(className, out type);
      } // End lock
      return type;
    }

    #endregion

    #region Member Variables

    /// <summary>
    /// Class name to class type.
    /// </summary>
    private static Dictionary<String, Type> _hashClassNameToType
      = new Dictionary<String, Type>();

    /// <summary>
    /// Lock used with all singleton methods
    /// </summary>
    private static Object _lockObject = new Object();

    #endregion
  } // End ReflectionDataSingleton
} // End Namespace
