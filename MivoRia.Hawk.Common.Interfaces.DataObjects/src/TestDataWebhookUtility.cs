/*
 * Holds the delimiter strings for reserved webhook keywords and a public table of parameter
 * signatures for the If and Switch keywords.
 */
using System.Collections.Generic;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
   public static class TestDataWebhookUtility
   {
      public const string ReservedKeywordPrefix                = "${";
      public const string ReservedKeywordSuffix                = "}";

      public const string ReservedKeywordParameterPrefix       = "(";
      public const string ReservedKeywordParameterSeparator    = ",";
      public const string ReservedKeywordParameterSuffix       = ")";

      /// <summary>
      /// Signatures are joined with ReservedKeywordParameterSeparator, so If reads
      /// condition,trueValue,falseValue and Switch reads expression,case|value...; changing the
      /// separator constant rewrites both strings.
      /// </summary>
      public static IDictionary<AvailableTestDataWebhookKeyword, string> TestDataKeywordMethodSignatures = new Dictionary<AvailableTestDataWebhookKeyword, string>
      {
         [AvailableTestDataWebhookKeyword.If]                  = $"condition{ReservedKeywordParameterSeparator}trueValue{ReservedKeywordParameterSeparator}falseValue",
         [AvailableTestDataWebhookKeyword.Switch]              = $"expression{ReservedKeywordParameterSeparator}case|value...",
      };
   }
}
