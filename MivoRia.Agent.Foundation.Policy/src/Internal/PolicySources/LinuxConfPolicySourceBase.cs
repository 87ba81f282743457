/*
 * Reads key=value policy settings from a per-application .conf file in a directory chosen by the
 * derived class. GetPolicyConfiguration builds the file name, returns an empty dictionary when the
 * directory or file is absent, reads the text through ReadTextFromFile and passes each non-empty
 * line to SplitStringIntoKeyValue, which drops comments and malformed lines and checks keys with
 * the inherited IsValidPolicyKey.
 */
using System;
using System.Collections.Generic;
using System.IO;

using MivoRia.Agent.Foundation.Policy.Attributes;
using MivoRia.Agent.Foundation.Platform;
using MivoRia.Agent.Foundation.Policy.Interfaces;
using MivoRia.Agent.Foundation.Object;

namespace MivoRia.Agent.Foundation.Policy.Internal.PolicySources
{
    internal abstract class LinuxConfPolicySourceBase : PolicySourceBase, IPolicySource
    {
        private const char CommentCharacter = '#';
        private const char KeyValueSeparator = '=';
        private const char DoubleQuotesCharacter = '"';
        private const string ConfigFileExtension = "conf";


        /// <summary>
        /// Fixed at construction; each GetPolicyConfiguration call re-reads the file, so edits show
        /// up on the next call.
        /// </summary>
        private string _configDirPath;

        public LinuxConfPolicySourceBase(string configDirPath)
        {
            _configDirPath = configDirPath;
        }

        public IReadOnlyDictionary<string, string> GetPolicyConfiguration()
        {
            Dictionary<string, string> collector = new Dictionary<string, string>();

            // The file name is the second item from
            // ReflectionUtility.GetAssemblyDirectoryAndClassName followed by ".conf".
            var appName = ReflectionUtility.GetAssemblyDirectoryAndClassName().Item2;
            var confFileName = appName + '.' + ConfigFileExtension;

            if (!Directory.Exists(_configDirPath))
            {
                return collector;
            }
            string confFile = Path.Combine(_configDirPath, confFileName);
            if (!File.Exists(confFile)) return collector;
            {
                string input = ReadTextFromFile(confFile);
                // Splitting on all three line-ending forms handles CRLF, CR and LF files alike,
                // and RemoveEmptyEntries skips blank lines.
                var lineReaderForString = input.Split(new string[] { "\r\n", "\r", "\n" },
                                                      StringSplitOptions.RemoveEmptyEntries);
                foreach (string line in lineReaderForString)
                {
                    (string, string) outPut;
                    if (SplitStringIntoKeyValue(line, out outPut))
                    {
                        // Add throws ArgumentException when a key appears twice in the file, so
                        // one repeated key fails the whole read.
                        collector.Add(outPut.Item1, outPut.Item2);
                    }
                }

                return collector;
            }
        }

        /// <summary>
        /// Wraps the listed I/O and security exceptions in InvalidDataException, so a file removed
        /// between the existence check and the read surfaces as that type.
        /// </summary>
        private string ReadTextFromFile(string filePath)
        {
            try
            {
                string textData = File.ReadAllText(filePath);
                return textData;
            }
            catch (UnauthorizedAccessException exp)
            {
                throw new InvalidDataException("Program does not have access to the file.", exp);
            }
            catch (FileNotFoundException exp)
            {
                throw new InvalidDataException("Program did not find OPTIONAL conf file.", exp);
            }
            catch (PathTooLongException exp)
            {
                throw new InvalidDataException("Path to conf files is too long", exp);
            }
            catch (DirectoryNotFoundException exp)
            {
                throw new InvalidDataException("Program did not find the directory for OPTIONAL conf files", exp);
            }
            catch (IOException exp)
            {
                throw new InvalidDataException("", exp);
            }
            catch (System.Security.SecurityException exp)
            {
                throw new InvalidDataException("", exp);
            }
        }

        private bool SplitStringIntoKeyValue(string input, out (string, string) keyValue)
        {
            keyValue = (null, null);
            // Only a '#' in the very first column marks a comment; a line such as "  # x=1" is not
            // treated as one here.
            if (input.StartsWith(CommentCharacter))
                return false;

            var equalIndex = input.IndexOf(KeyValueSeparator);

            // -1 means no '=' at all and 0 means an empty key; both lines are dropped.
            if (equalIndex < 1)
                return false;

            // Trailing whitespace is trimmed from the key, so "a.b = 1" yields the key "a.b".
            var localKey = input.Substring(0, equalIndex).TrimEnd();

            if (!IsValidPolicyKey(localKey))
                return false;

            string localValue = string.Empty;
            if( equalIndex < input.Length)
            {
                var valueString = input.Substring(equalIndex + 1);
                // Whitespace after '=' is not stripped before this test, so k= "x" takes the
                // unquoted branch, trims to "x" with its quotes, and is rejected below for
                // containing a quote.
                if (valueString.StartsWith(DoubleQuotesCharacter))
				{
                    if (valueString.Length < 2)
                        return false;
                    if (!valueString.EndsWith(DoubleQuotesCharacter))
                        return false;

                    // Text between the quotes is kept verbatim, so k="  a " yields "  a ".
                    localValue = valueString.Substring(1, valueString.Length - 2);
                }
                else
                {
                    localValue = valueString.Trim();
                }

                if (localValue.IndexOf(DoubleQuotesCharacter) > -1)
                    return false;
            }
            keyValue = (localKey, localValue);
            return true;
        }
    }
}
