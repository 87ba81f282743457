using System;

namespace MivoRia.Agent.Monitor.Sdk.Tools
{
  public static class ValidationHelper
  {
    public const string UnknownParameterName = "(UNKNOWN PARAMETER NAME)";
    public const string ErrorStringParameterIsEmpty = "String parameter is empty";

    /// <summary>
    /// Validates the specified string, checking for null and empty
    /// </summary>
    /// <param name="argument">String to check</param>
    /// <param name="argumentName">Name of the argument being checked</param>
    /// <param name="checkFlags">String null and empty checking options</param>
    public static void VerifyArgument( string argument, string argumentName,
      StringCheck checkFlags = StringCheck.NotNullAndNotEmpty )
    {
      // Flags are tested independently, so NotNull alone lets an empty string through and NotEmpty
      // alone still rejects null.
      if( ( checkFlags & StringCheck.NotNull ) != 0 )
      {
        CheckNullArgument( argument, argumentName );
      }

      if( ( checkFlags & StringCheck.NotEmpty ) != 0 )
      {
        // IsNullOrEmpty also rejects null, so null gives ArgumentException here when only NotEmpty
        // is set.
        CheckEmptyStringArgument( argument, argumentName );
      }
    }

    /// <summary>
    /// Validates the specified object, checking for null
    /// </summary>
    /// <param name="argument">Object to validate</param>
    /// <param name="argumentName">Name of the argument being validated</param>
    public static void VerifyArgument( object argument, string argumentName )
    {
      CheckNullArgument( argument, argumentName );
    }

    private static void CheckNullArgument( object arg, string argName )
    {
      if( arg == null )
      {
        // A null name is replaced so the exception always names some parameter.
        throw new ArgumentNullException( argName ?? UnknownParameterName );
      }
    }

    private static void CheckEmptyStringArgument( string arg, string argName )
    {
      if( string.IsNullOrEmpty( arg ) )
      {
        throw new ArgumentException( ErrorStringParameterIsEmpty, argName ?? UnknownParameterName );
      }
    }

    [Flags]
    public enum StringCheck
    {
      NotNull = 1,
      NotEmpty = 1 << 1,
      NotNullAndNotEmpty = NotNull | NotEmpty
    }
  }
}
