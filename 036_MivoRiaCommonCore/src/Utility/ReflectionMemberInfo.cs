using System;
using System.Reflection;
using System.Linq;
using System.Linq.Expressions;

namespace MivoRia.Common.Core.Utility
{
  /// <summary>
  /// This class create a delegate for a getter and setter for a member, so that the calls aren't using reflection and performing faster.
  /// </summary>
  public class ReflectionMemberInfo
  {
    /// <summary>
    /// The property info for the member.
    /// </summary>
    public PropertyInfo PropertyInfo { get; private set; }
    /// <summary>
    /// The field info for the member.
    /// </summary>
    public FieldInfo FieldInfo { get; private set; }
    /// <summary>
    /// The custom attributes of the member.
    /// </summary>
    public Attribute[] CustomAttributes { get; private set; }
    /// <summary>
    /// The setter delegate for the member.
    /// </summary>
    public Action<object, object> SetValue { get; private set; }
    /// <summary>
    /// The getter delegate for the member.
    /// </summary>
    public Func<object, object> GetValue { get; private set; }

    #region Property

    /// <summary>
    /// Gets the declaring type which contains the member.
    /// </summary>
    public Type DeclaringType { get { return IsProperty ? PropertyInfo.DeclaringType : FieldInfo.DeclaringType; } }
    /// <summary>
    /// Gets the type of member.
    /// </summary>
    public Type MemberType { get { return IsProperty ? PropertyInfo.PropertyType : FieldInfo.FieldType; } }
    /// <summary>
    /// Gets the name of the member.
    /// </summary>
    public string Name { get { return IsProperty ? PropertyInfo.Name : FieldInfo.Name; } }
    /// <summary>
    /// Gets the value to indicate if this is a property or a field.
    /// </summary>
    /// <remarks>
    /// If false, this is a field.
    /// </remarks>
    public bool IsProperty { get { return PropertyInfo != null; } }

    #endregion

    #region Constructor

    /// <summary>
    /// Creates an object that controls the getter and setter for the property.
    /// </summary>
    /// <param name="prop"></param>
    public ReflectionMemberInfo(PropertyInfo prop)
    {
      // Store the property.
      PropertyInfo = prop;

      // Get the instance passed around in a weakly form to the method.
      var methodGet = prop.GetGetMethod();
      // The compiled delegates take the instance as object, so it is cast back to the declaring
      // type before the accessor is called.
      var instanceGet = Expression.Parameter(typeof(object), "instance");
      // Value types are unboxed with Convert. Reference types use TypeAs, so an instance of the
      // wrong type becomes null and the instance call then throws.
      Expression callGet = prop.DeclaringType.IsValueType ? Expression.Convert(instanceGet, prop.DeclaringType) : Expression.TypeAs(instanceGet, prop.DeclaringType);

      // GetGetMethod() returns only a public getter. A property whose getter is non-public, or
      // which has no getter, gets null here and falls back to reflection below.
      if (methodGet != null)
      {
        // Populate getter.
        if (!methodGet.IsStatic)
          GetValue = Expression.Lambda<Func<object, object>>(Expression.TypeAs(Expression.Call(callGet, methodGet), typeof(object)), instanceGet).Compile();
        else
          GetValue = Expression.Lambda<Func<object, object>>(Expression.TypeAs(Expression.Call(methodGet), typeof(object)), instanceGet).Compile();
      }
      else
      {
        // This is a plain reflection call and is slower than the compiled path. For a property
        // with no getter at all, calling it throws.
        GetValue = prop.GetValue;
      }

      // Get the set method of the property.
      var methodSet = prop.GetSetMethod();

      // Check if there is a set method for the property.
      if (methodSet != null)
      {
        // For instance properties on a struct, the setter uses prop.SetValue. A compiled Convert
        // would unbox to a copy, so the write would be lost. In the compiled path, a null value
        // for a value-type property throws when unboxed.
        var valueSet = Expression.Parameter(typeof(object), "value");

        // Get the appropriate expression type for the parameters.
        UnaryExpression expressionSet = prop.PropertyType.IsValueType ? Expression.Convert(valueSet, prop.PropertyType) : Expression.TypeAs(valueSet, prop.PropertyType);

        // Set the setters delegate.
        if (!methodSet.IsStatic && prop.DeclaringType.IsValueType)
          SetValue = prop.SetValue;
        else if (!methodSet.IsStatic)
          SetValue = Expression.Lambda<Action<object, object>>(Expression.Call(callGet, methodSet, expressionSet), instanceGet, valueSet).Compile();
        else
          SetValue = Expression.Lambda<Action<object, object>>(Expression.Call(methodSet, expressionSet), instanceGet, valueSet).Compile();
      }
      // No set method, but check to see if the set method property exists.
      else if (prop.CanWrite)
      {
        // CanWrite is true when the setter is non-public. Such setters are reached only through
        // reflection, because GetSetMethod() returned null.
        SetValue = prop.SetValue;
      }

      // Get the custom attributes for the property.
      CustomAttributes = prop.GetCustomAttributes().ToArray();
    }
    /// <summary>
    /// Creates an object that controls the getter and setter for the field.
    /// </summary>
    /// <param name="field"></param>
    public ReflectionMemberInfo(FieldInfo field)
    {
      // Fields never get compiled delegates. Both accessors are reflection calls.
      FieldInfo = field;
      CustomAttributes = field.GetCustomAttributes().ToArray();
      // For static fields the instance argument is ignored, so callers may pass null.
      SetValue = field.SetValue;
      GetValue = field.GetValue;
    }

    #endregion

    #region Custom Attributes

    /// <summary>
    /// Checks to see if the custom attribute of type "T" exists in <see cref="CustomAttributes"/>.
    /// </summary>
    /// <typeparam name="T">The type of custom attribute to attempt to find in just this member's <see cref="CustomAttributes"/>.</typeparam>
    /// <param name="attribute">The attribute of type "T" that was found.</param>
    /// <returns>True if the custom attribute of type "T" exists, false otherwise.</returns>
    public bool HasCustomAttribute<T>(out T attribute) where T : Attribute
    {
      // Loop through all the custom attributes.
      for (int i = 0; i < CustomAttributes.Length; i++)
      {
        // Get the current attribute.
        var attributeFound = CustomAttributes[i];

        // Check to see if the attribute found is assignable as type "T".
        if (typeof(T).IsAssignableFrom(attributeFound.GetType()))
        {
          // Set to the attribute found.
          attribute = (T)attributeFound;
          
          // Return true, found the custom attribute.
          return true;
        }
      }

      // Set to not found.
      attribute = default(T);

      // Return false, we didn't find the member.
      return false;
    }

    /// <summary>
    /// Gets the array of type "T" for all custom attributes found for this member.
    /// </summary>
    /// <typeparam name="T">The type of the custom attribute to attempt to find.</typeparam>
    /// <returns></returns>
    public T[] GetCustomAttributes<T>() where T: Attribute
    {
      // "as T" also keeps attributes derived from T, in their stored order. The result is an empty
      // array, never null, when nothing matches.
      return CustomAttributes.Select((a) => { return a as T; }).Where((a) => { return a != null; }).ToArray();
    }

    #endregion
  }
}
