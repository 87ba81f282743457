/*
 * Checks and queries JSON text with Newtonsoft.Json. Input is trimmed and must be wrapped in
 * braces or brackets before it is parsed. JsonPathQuery gets its parsed token from
 * ValidateJsonAndReturnJToken and runs a JSONPath selection on it. The IsValidJson overloads
 * answer yes or no, by parsing to a token or by deserializing into a given type. Parse failures
 * become false, while the query rethrows selection errors.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Mivoria.Hawk.Agent.Common.Utility
{
    public static class JsonUtility
    {
        public static IEnumerable<JToken> JsonPathQuery(string jsonObjectString, string jsonPath)
        {
            if (jsonObjectString == null)
                throw new ArgumentNullException(nameof(jsonObjectString));

            if (jsonObjectString == string.Empty)
                throw new ArgumentException($"{nameof(jsonObjectString)} cannot be empty string");

            if (jsonPath == null)
                throw new ArgumentNullException(nameof(jsonPath));

            if (jsonPath == string.Empty)
                throw new ArgumentException($"{nameof(jsonPath)} cannot be empty string");

            // The text is parsed once here, and the same token is used for the selection below.
            var jsonValidity = ValidateJsonAndReturnJToken(jsonObjectString);
            bool isValidJson = jsonValidity.Item1;
            JToken jsonObject = jsonValidity.Item2;
            IEnumerable<JToken> jsonKeyValuePairs = default(IEnumerable<JToken>);

            if (isValidJson)
            {
                try
                {
                    jsonKeyValuePairs = jsonObject.SelectTokens(jsonPath);
                }
                catch(Exception ex)
                {
                    // Any error from SelectTokens is wrapped, with the original kept as the inner
                    // exception.
                    throw new InvalidOperationException("Invalid Operation Occurred During Jsonpath Querying",ex);
                }
                   
            }
            // If the text failed validation, such as "abc" or "{bad", this is null rather than an
            // exception.
            return jsonKeyValuePairs;
        }

        public static bool IsValidJson(String strInput)
        {
            if (strInput == null)
                return false;

            // Trimming lets padded input such as " [1] " pass the bracket check.
            strInput = strInput.Trim();

            if (ContainsJsonObjectOrArray(strInput))
            {
                try
                {
                    // The parsed token is thrown away, so only whether parsing throws decides the
                    // result.
                    JToken.Parse(strInput);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
                return false;

        }

        /// <summary>
        /// Returns (false, null) for null, empty, unwrapped or unparseable text, and otherwise true
        /// with a JObject for "{...}" or a JArray for "[...]".
        /// </summary>
        public static Tuple<bool,JToken> ValidateJsonAndReturnJToken(String strInput)
        {
            bool isValidJson = true;
            JToken jObj = default(JToken);
            if (string.IsNullOrEmpty(strInput))
            {
                isValidJson = false;
            }
            else
            {
                try
                {
                    strInput = strInput.Trim();

                    if (strInput.StartsWith("{") && strInput.EndsWith("}"))
                    {
                        jObj = JObject.Parse(strInput);
                    }
                    else if (strInput.StartsWith("[") && strInput.EndsWith("]"))
                    {
                        jObj = JArray.Parse(strInput);
                    }
                    else
                    {
                        isValidJson = false;
                    }
                }
                catch (Exception)
                {
                    isValidJson = false;
                }
            }

            return Tuple.Create(isValidJson, jObj);
        }

        /// <summary>
        /// The text counts as valid only if it deserializes into T, not merely if it is well-formed
        /// JSON.
        /// </summary>
        public static bool IsValidJson<T>(this string strInput)
        {
            if (strInput == null)
                return false;

            strInput = strInput.Trim();

            if (ContainsJsonObjectOrArray(strInput))
            {
                try
                {
                    JsonConvert.DeserializeObject<T>(strInput);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
                return false;

        }


        /// <summary>
        /// Only the first and last characters are checked, so "{x}" passes here and is left to the
        /// parser to reject. The input must already be trimmed and not null.
        /// </summary>
        static bool ContainsJsonObjectOrArray(string strInput)
        {
            if ((strInput.StartsWith("{") && strInput.EndsWith("}")) ||
                (strInput.StartsWith("[") && strInput.EndsWith("]")))
                return true;

            return false;
        }
    }
}
