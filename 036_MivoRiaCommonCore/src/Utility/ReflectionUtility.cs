using System;
using System.Reflection;
using System.Linq;
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace MivoRia.Common.Core.Utility
{
  /// <summary>
  /// This utility helps get reflection information and cache for faster reflection call lookup during object recreation.
  /// </summary>
  public static class ReflectionUtility
  {
    /// <summary>
    /// Get the cached reflection information about the type and all its members.
    /// </summary>
    public class ReflectionInfo
    {
      /// <summary>
      /// Gets the .net type for this object.
      /// </summary>
      public Type ObjectType { get; internal set; }
      /// <summary>
      /// Gets the constructors for this type.
      /// </summary>
      public ConstructorInfo[] Constructors { get; internal set; }
      /// <summary>
      /// Gets the custom attributes for this type.
      /// </summary>
      public object[] CustomAttributes { get; internal set; }
      /// <summary>
      /// Gets the events for this type.
      /// </summary>
      public EventInfo[] Events { get; internal set; }
      /// <summary>
      /// Gets the fields for this type.
      /// </summary>
      public ReflectionMemberInfo[] Fields { get; internal set; }
      /// <summary>
      /// Gets the interfaces for this type.
      /// </summary>
      public Type[] Interfaces { get; internal set; }
      /// <summary>
      /// Gets the members (Field or Property) for this type.
      /// </summary>
      public ReflectionMemberInfo[] Members { get; internal set; }
      /// <summary>
      /// Gets the methods for this type.
      /// </summary>
      public MethodInfo[] Methods { get; internal set; }
      /// <summary>
      /// Gets the nested types for this type.
      /// </summary>
      public Type[] NestedTypes { get; internal set; }
      /// <summary>
      /// Gets the properties for this type.
      /// </summary>
      public ReflectionMemberInfo[] Properties { get; internal set; }
      /// <summary>
      /// Gets all the set delegates.
      /// </summary>
      public Action<object, object>[] SetMethods { get; internal set; }
      /// <summary>
      /// Gets all the get delegates.
      /// </summary>
      public Func<object, object> GetMethods { get; internal set; }
    }

    /// <summary>
    /// Gets the cached lookup of reflection information based on type.
    /// </summary>
    private static ConcurrentDictionary<Type, ReflectionInfo> ReflectionCache { get; } = new ConcurrentDictionary<Type, ReflectionInfo>();

    /// <summary>
    /// Get the reflection information about an object.
    /// </summary>
    /// <param name="obj">The objec to get the reflection information for.</param>
    /// <param name="getAll">Gets all information about the type.</param>
    /// <returns>Returns the reflection information about the type.</returns>
    public static ReflectionInfo GetReflectionInfo(object obj, bool getAll = false)
    {
      // The runtime type of obj is used, not its declared type, so a derived instance gets the
      // derived type's entry. A null obj throws here.
      return GetReflectionInfo(obj.GetType(), getAll);
    }
    /// <summary>
    /// Get the reflection information about an type.
    /// </summary>
    /// <param name="type">The type to get the reflection information for.</param>
    /// <param name="getAll">Gets all information about the type.</param>
    /// <returns>Returns the reflection information about the type.</returns>
    public static ReflectionInfo GetReflectionInfo(Type type, bool getAll = false)
    {
      // An entry starts with only ObjectType set. Each array is filled on first request by the
      // matching private Get... method and reused after that.
      ReflectionInfo info;

      // Two threads that miss at the same time each build an entry. The later assignment replaces
      // the earlier one, and each caller keeps the instance it created.
      if (!ReflectionCache.TryGetValue(type, out info))
      {
        info = new ReflectionInfo() { ObjectType = type };
        ReflectionCache[type] = info;
      }

      // getAll fills every array that is still null. Arrays already cached are left as they are.
      if (getAll) GetAll(info);

      return info;
    }
    /// <summary>
    /// Gets the constructors for the type of the object.
    /// </summary>
    /// <param name="obj">The objec to get the constructors information for.</param>
    /// <returns>Returns the constructors information about the type of the object.</returns>
    public static ConstructorInfo[] GetConstructors(object obj)
    {
      // The returned array is the cached instance itself, so changing its elements changes what
      // every later caller sees.
      return GetConstructors(GetReflectionInfo(obj));
    }
    /// <summary>
    /// Gets the constructors for the type.
    /// </summary>
    /// <param name="type">The type to get the constructors information for.</param>
    /// <returns>Returns the constructors information for the type.</returns>
    public static ConstructorInfo[] GetConstructors(Type type)
    {
      return GetConstructors(GetReflectionInfo(type));
    }
    /// <summary>
    /// Gets the custom attributes for the type of the object.
    /// </summary>
    /// <param name="obj">The objec to get the custom attributes information for.</param>
    /// <returns>Returns the custom attributes information for the type of the object.</returns>
    public static object[] GetCustomAttributes(object obj)
    {
      return GetCustomAttributes(GetReflectionInfo(obj));
    }
    /// <summary>
    /// Gets the custom attributes for type.
    /// </summary>
    /// <param name="type">The type to get the custom attributes for.</param>
    /// <returns>Returns the custom attributes information for the type.</returns>
    public static object[] GetCustomAttributes(Type type)
    {
      return GetCustomAttributes(GetReflectionInfo(type));
    }
    /// <summary>
    /// Checks if the type of the object has a custom attribute.
    /// </summary>
    /// <typeparam name="T">The type of attribute to check for.</typeparam>
    /// <param name="obj">The objec to get the custom attributes information for.</param>
    /// <param name="attribute">Returns the attribute if found.</param>
    /// <returns>Returns true if the attribute was found on the type of the object, otherwise false is returned.</returns>
    public static bool HasCustomAttribute<T>(object obj, out T attribute) where T : Attribute
    {
      // Like the other object overloads, this uses the runtime type of obj.
      return HasCustomAttribute(obj.GetType(), out attribute);
    }
    /// <summary>
    /// Checks if the type has a custom attribute.
    /// </summary>
    /// <typeparam name="T">The type of attribute to check for.</typeparam>
    /// <param name="type">The type to get the custom attributes for.</param>
    /// <param name="attribute">Returns the attribute if found.</param>
    /// <returns>Returns true if the attribute was found on the type, otherwise false is returned.</returns>
    public static bool HasCustomAttribute<T>(Type type, out T attribute) where T : Attribute
    {
      var attributes = GetCustomAttributes(type);

      for (int i = 0; i < attributes.Length; i++)
      {
        // This requires the exact type, so an attribute derived from T is not found.
        // ReflectionMemberInfo.HasCustomAttribute, in contrast, accepts derived types.
        if (attributes[i].GetType() == typeof(T))
        {
          attribute = (T)attributes[i];
          return true;
        }
      }

      // default(T) is null here, because T is constrained to Attribute.
      attribute = default(T);
      return false;
    }
    /// <summary>
    /// Gets the events for the type of the object.
    /// </summary>
    /// <param name="obj">The object to get the events returned for.</param>
    /// <returns>Returns the events information for the type of the object.</returns>
    public static EventInfo[] GetEvents(object obj)
    {
      return GetEvents(GetReflectionInfo(obj));
    }
    /// <summary>
    /// Gets the events for the type.
    /// </summary>
    /// <param name="type">The type to get the events returned for.</param>
    /// <returns>Returns the events information for the type.</returns>
    public static EventInfo[] GetEvents(Type type)
    {
      return GetEvents(GetReflectionInfo(type));
    }
    /// <summary>
    /// Gets the fields for the type of the object.
    /// </summary>
    /// <param name="obj">The object to get the fields returned for.</param>
    /// <returns>Returns the fields information for the type of the object.</returns>
    public static ReflectionMemberInfo[] GetFields(object obj)
    {
      return GetFields(GetReflectionInfo(obj));
    }
    /// <summary>
    /// Gets the fields for the type.
    /// </summary>
    /// <param name="type">The type to get the fields returned for.</param>
    /// <returns>Returns the fields information for the type.</returns>
    public static ReflectionMemberInfo[] GetFields(Type type)
    {
      return GetFields(GetReflectionInfo(type));
    }
    /// <summary>
    /// Gets a field for the type of an object.
    /// </summary>
    /// <param name="obj">The object to get the field returned for.</param>
    /// <param name="fieldName">The field to get for the type.</param>
    /// <returns>Returns the field information for the field.</returns>
    public static ReflectionMemberInfo GetField(object obj, string fieldName)
    {
      var fields = GetFields(obj);
      if (fields == null) return null;
      // Names are compared case-sensitively and the first match wins. If a base and a derived
      // member share a name, the result depends on reflection order.
      return fields.FirstOrDefault(x => x.Name == fieldName);
    }
    /// <summary>
    /// Gets a field for the type.
    /// </summary>
    /// <param name="type">The type to get the field returned for.</param>
    /// <param name="fieldName">The field to get for the type.</param>
    /// <returns>Returns the field information for the field.</returns>
    public static ReflectionMemberInfo GetField(Type type, string fieldName)
    {
      var fields = GetFields(type);
      if (fields == null) return null;
      return fields.FirstOrDefault(x => x.Name == fieldName);
    }
    /// <summary>
    /// Gets the interfaces for the type of the object.
    /// </summary>
    /// <param name="obj">The object to get the interfaces returned for.</param>
    /// <returns>Returns the interfaces information for the type of the object.</returns>
    public static Type[] GetInterfaces(object obj)
    {
      return GetInterfaces(GetReflectionInfo(obj));
    }
    /// <summary>
    /// Gets the interfaces for the type.
    /// </summary>
    /// <param name="type">The type to get the interfaces returned for.</param>
    /// <returns>Returns the interfaces information for the type.</returns>
    public static Type[] GetInterfaces(Type type)
    {
      return GetInterfaces(GetReflectionInfo(type));
    }
    /// <summary>
    /// Gets the members (fields and properties) for the type of the object.
    /// </summary>
    /// <param name="obj">The object to get the members returned for.</param>
    /// <returns>Returns the members information for the type of the object.</returns>
    public static ReflectionMemberInfo[] GetMembers(object obj)
    {
      return GetMembers(GetReflectionInfo(obj));
    }
    /// <summary>
    /// Gets the members (fields and properties) for the type.
    /// </summary>
    /// <param name="type">The type to get the members returned for.</param>
    /// <returns>Returns the members information for the type.</returns>
    public static ReflectionMemberInfo[] GetMembers(Type type)
    {
      return GetMembers(GetReflectionInfo(type));
    }
    /// <summary>
    /// Gets the methods for the type of the object.
    /// </summary>
    /// <param name="obj">The object to get the methods returned for.</param>
    /// <returns>Returns the methods information for the type of the object.</returns>
    public static MethodInfo[] GetMethods(object obj)
    {
      return GetMethods(GetReflectionInfo(obj));
    }
    /// <summary>
    /// Gets the methods for the type.
    /// </summary>
    /// <param name="type">The type to get the members returned for.</param>
    /// <returns>Returns the methods information for the type.</returns>
    public static MethodInfo[] GetMethods(Type type)
    {
      return GetMethods(GetReflectionInfo(type));
    }
    /// <summary>
    /// Gets the nested types for the type of the object.
    /// </summary>
    /// <param name="obj">The object to get the nested types returned for.</param>
    /// <returns>Returns the nested types information for the type of the object.</returns>
    public static Type[] GetNestedTypes(object obj)
    {
      return GetNestedTypes(GetReflectionInfo(obj));
    }
    /// <summary>
    /// Gets the nested types for the type.
    /// </summary>
    /// <param name="type">The type to get the nested types returned for.</param>
    /// <returns>Returns the nested types information for the type.</returns>
    public static Type[] GetNestedTypes(Type type)
    {
      return GetNestedTypes(GetReflectionInfo(type));
    }
    /// <summary>
    /// Gets the properties for the type of the object.
    /// </summary>
    /// <param name="obj">The object to get the properties returned for.</param>
    /// <returns>Returns the properties information for the type of the object.</returns>
    public static ReflectionMemberInfo[] GetProperties(object obj)
    {
      return GetProperties(GetReflectionInfo(obj));
    }
    /// <summary>
    /// Gets the properties for the type.
    /// </summary>
    /// <param name="type">The type to get the properties returned for.</param>
    /// <returns>Returns the properties information for the type.</returns>
    public static ReflectionMemberInfo[] GetProperties(Type type)
    {
      return GetProperties(GetReflectionInfo(type));
    }
    /// <summary>
    /// Gets a property for the type of an object.
    /// </summary>
    /// <param name="obj">The object to get the property returned for.</param>
    /// <param name="propertyName">The property to get for the type.</param>
    /// <returns>Returns the property information for the type of the object.</returns>
    public static ReflectionMemberInfo GetProperty(object obj, string propertyName)
    {
      var properties = GetProperties(obj);
      if (properties == null) return null;
      return properties.FirstOrDefault(x => x.Name == propertyName);
    }
    /// <summary>
    /// Gets a property for the type.
    /// </summary>
    /// <param name="type">The type to get the property returned for.</param>
    /// <param name="propertyName">The property to get for the type.</param>
    /// <returns>Returns the property information for the type of the object.</returns>
    public static ReflectionMemberInfo GetProperty(Type type, string propertyName)
    {
      var properties = GetProperties(type);
      if (properties == null) return null;
      return properties.FirstOrDefault(x => x.Name == propertyName);
    }
    /// <summary>
    /// Clears all catched reflection information.
    /// </summary>
    public static void ClearAll()
    {
      // ReflectionInfo objects that callers already hold stay usable. The next lookup rebuilds the
      // entry and compiles the property delegates again.
      ReflectionCache.Clear();
    }

    #region Get...

    /// <summary>
    /// This method returns cached or calls reflection to get all the information about a type.
    /// </summary>
    /// <param name="info">The actual type to get the reflection information.</param>
    /// <returns>Returns reflection information about the type.</returns>
    static void GetAll(ReflectionInfo info)
    {
      // The order does not matter. GetMembers fills properties and fields itself if they are still
      // null.
      GetConstructors(info);
      GetCustomAttributes(info);
      GetEvents(info);
      GetFields(info);
      GetInterfaces(info);
      GetMembers(info);
      GetMethods(info);
      GetNestedTypes(info);
      GetProperties(info);
    }
    /// <summary>
    /// This method returns cached or calls reflection to get all the constructor information for the type.
    /// </summary>
    /// <param name="info">The reflection information cache for this type.</param>
    /// <returns>Returns reflection constructor information about the type.</returns>
    static ConstructorInfo[] GetConstructors(ReflectionInfo info)
    {
      // The check and the assignment are not locked. Concurrent callers may both query reflection,
      // and the last assignment wins with an equivalent array.
      if (info != null)
        if (info.Constructors == null)
          info.Constructors = info.ObjectType.GetConstructors();

      return info?.Constructors;
    }
    /// <summary>
    /// This method returns cached or calls reflection to get all the custom attribute information for the type.
    /// </summary>
    /// <param name="info">The reflection information cache for this type.</param>
    /// <returns>Returns reflection custom attribute information about the type.</returns>
    static object[] GetCustomAttributes(ReflectionInfo info)
    {
      if (info != null)
        if (info.CustomAttributes == null)
          info.CustomAttributes = info.ObjectType.GetCustomAttributes().ToArray();

      return info?.CustomAttributes;
    }
    /// <summary>
    /// This method returns cached or calls reflection to get all the event information for the type.
    /// </summary>
    /// <param name="info">The reflection information cache for this type.</param>
    /// <returns>Returns reflection event information about the type.</returns>
    static EventInfo[] GetEvents(ReflectionInfo info)
    {
      if (info != null)
        if (info.Events == null)
          info.Events = info.ObjectType.GetEvents();

      return info?.Events;
    }
    /// <summary>
    /// This method returns cached or calls reflection to get all the field information for the type.
    /// </summary>
    /// <param name="info">The reflection information cache for this type.</param>
    /// <returns>Returns reflection field information about the type.</returns>
    static ReflectionMemberInfo[] GetFields(ReflectionInfo info)
    {
      if (info != null)
        if (info.Fields == null)
          info.Fields = info.ObjectType.GetFields(BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Select((x) => { return new ReflectionMemberInfo(x); }).ToArray();

      return info?.Fields;
    }
    /// <summary>
    /// This method returns cached or calls reflection to get all the interface information for the type.
    /// </summary>
    /// <param name="info">The reflection information cache for this type.</param>
    /// <returns>Returns reflection interface information about the type.</returns>
    static Type[] GetInterfaces(ReflectionInfo info)
    {
      if (info != null)
        if (info.Interfaces == null)
          info.Interfaces = info.ObjectType.GetInterfaces();

      return info?.Interfaces;
    }
    /// <summary>
    /// This method returns cached or calls reflection to get all the member information for the type.
    /// </summary>
    /// <param name="info">The reflection information cache for this type.</param>
    /// <returns>Returns reflection member information about the type.</returns>
    static ReflectionMemberInfo[] GetMembers(ReflectionInfo info)
    {
      if (info != null)
        if (info.Members == null)
        {
          // Get all the properties.
          var properties = GetProperties(info);
          // Get all the fields.
          var fields = GetFields(info);
          // Create member array.
          var members = new ReflectionMemberInfo[(properties?.Length ?? 0) + (fields?.Length ?? 0)];
          // Copy in any properties.
          if (properties != null)
            Array.Copy(properties, members, properties.Length);
          // Copy in any fields.
          if (fields != null)
            Array.Copy(fields, 0, members, properties?.Length ?? 0, fields.Length);
          // Properties come first, then fields. For example, 3 properties and 2 fields give a
          // length of 5, with the fields at indices 3 and 4.
          info.Members = members;
        }

      return info?.Members;
    }
    /// <summary>
    /// This method returns cached or calls reflection to get all the method information for the type.
    /// </summary>
    /// <param name="info">The reflection information cache for this type.</param>
    /// <returns>Returns reflection method information about the type.</returns>
    static MethodInfo[] GetMethods(ReflectionInfo info)
    {
      if (info != null)
        if (info.Methods == null)
          info.Methods = info.ObjectType.GetMethods();

      return info?.Methods;
    }
    /// <summary>
    /// This method returns cached or calls reflection to get all the nested type information for the type.
    /// </summary>
    /// <param name="info">The reflection information cache for this type.</param>
    /// <returns>Returns reflection nested type information about the type.</returns>
    static Type[] GetNestedTypes(ReflectionInfo info)
    {
      if (info != null)
        if (info.NestedTypes == null)
          info.NestedTypes = info.ObjectType.GetNestedTypes();

      return info?.NestedTypes;
    }
    /// <summary>
    /// This method returns cached or calls reflection to get all the property information for the type.
    /// </summary>
    /// <param name="info">The reflection information cache for this type.</param>
    /// <returns>Returns reflection property information about the type.</returns>
    static ReflectionMemberInfo[] GetProperties(ReflectionInfo info)
    {
      if (info != null)
        if (info.Properties == null)
          info.Properties = info.ObjectType.GetProperties(BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Select((x) => { return new ReflectionMemberInfo(x); }).ToArray();

      return info?.Properties;
    }

    #endregion
  }
}
