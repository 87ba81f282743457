/*
 * Checks strings for JSON object or array shape, parses them with Newtonsoft.Json and runs
 * JSONPath queries over them. JsonPathQuery rejects null or empty arguments and then relies on
 * ValidateJsonAndReturnJToken. Both IsValidJson overloads use the same first-and-last-character
 * test before parsing, so bare scalars such as a number or a quoted string count as invalid
 * throughout.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    internal static class JsonUtility
    {
        /// <summary>
        /// Returns null, not an empty sequence, when the input is not an object or array or does
        /// not parse; only exceptions thrown by the SelectTokens call are wrapped in
        /// InvalidOperationException.
        /// </summary>
        public static IEnumerable<JToken> JsonPathQuery(string jsonObjectString, string jsonPath)
        {
            if (jsonObjectString == null) throw new ArgumentNullException(nameof(jsonObjectString));
            if (jsonObjectString == string.Empty) throw new ArgumentException("jsonObjectString cannot be empty string");
            if (jsonPath == null) throw new ArgumentNullException(nameof(jsonPath));
            if (jsonPath == string.Empty) throw new ArgumentException("jsonPath cannot be empty string");
            var validatedJsonObj = ValidateJsonAndReturnJToken(jsonObjectString);
            bool isValidJson = validatedJsonObj.Item1;
            IEnumerable<JToken> jPathValues = null;
            if (isValidJson)
            {
                try
                {
                    JToken json = validatedJsonObj.Item2;
                    jPathValues = json.SelectTokens(jsonPath);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Invalid Operation Occurred During Jsonpath Querying", ex);
                }
            }
            return jPathValues;
        }

        /// <summary>
        /// For example, " [1,2] " returns true, "42" returns false without parsing, and "{a}"
        /// passes the shape test but fails JToken.Parse, so it also returns false.
        /// </summary>
        public static bool IsValidJson(string strInput)
        {
            if (strInput == null)
                return false;
            strInput = strInput.Trim();
            if (ContainsJsonObjectOrArray(strInput))
            {
                try
                {
                    var parsedToken = JToken.Parse(strInput);
                    return true;
                }
                catch (Exception jex)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// If the passed string is a valid Json then it tries to convert the string to relevent JToken
        /// </summary>
        /// <param name="strInput"></param>
        /// <returns></returns>
        public static Tuple<bool, JToken> ValidateJsonAndReturnJToken(string strInput)
        {
            // Item1 is false and Item2 null for null, empty, wrongly shaped or unparsable input;
            // when Item1 is true, Item2 is a JObject or a JArray.
            bool isValidJson = true;
            JToken jToken = null;
            if (string.IsNullOrEmpty(strInput))
            {
                isValidJson = false;
            }
            else
            {
                try
                {
                    strInput = strInput.Trim();
                    // The parser is chosen by the outer characters, so mismatched ends such as
                    // "{...]" go to the else branch without being parsed.
                    if (strInput.StartsWith("{") && strInput.EndsWith("}"))
                    { //For object
                        jToken = JObject.Parse(strInput);
                    }
                    else if (strInput.StartsWith("[") && strInput.EndsWith("]"))
                    {  //For Array
                        jToken = JArray.Parse(strInput);
                    }
                    else
                    { //For anything else which is do not consider as a valid Json
                        isValidJson = false;
                    }
                }
                catch (Exception jex)
                { //some other exception
                    isValidJson = false;
                }
            }
            return Tuple.Create(isValidJson, jToken);
        }

        /// <summary>
        /// Requires a non-null string, since Trim is called without a check; returns true only when
        /// shaped text deserializes to T without throwing.
        /// </summary>
        public static bool IsValidJson<T>(this string strInput)
        {
            strInput = strInput.Trim();
            if (ContainsJsonObjectOrArray(strInput))
            {
                try
                {
                    var deserializedValue = JsonConvert.DeserializeObject<T>(strInput);
                    return true;
                }
                catch (Exception jex)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks only at the first and last characters and does not check that inner brackets
        /// balance.
        /// </summary>
        private static bool ContainsJsonObjectOrArray(string strInput)
        {
            if ((strInput.StartsWith("{") && strInput.EndsWith("}")) ||
                (strInput.StartsWith("[") && strInput.EndsWith("]")))
            {
                return true;
            }
            return false;
        }
    }
}
