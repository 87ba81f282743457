/*
 * Describes one named configuration parameter: flags telling its kind (boolean, double, e-mail,
 * date-time, directory, file) and whether it is required or explicit, typed views of its value,
 * help and display text, and setters that load it from command-line arguments, the environment, a
 * name-value string or a NameValueCollection.
 */
using System.Collections.Specialized;

namespace MivoRia.Common.Interfaces.Core
{
    public interface IConfigParameter
    {
        string ExtraConditionString { get; }
        string InputTypeString { get; }
        bool IsBoolean { get; }
        bool IsDouble { get; }
        bool IsEmail { get; }
        bool IsDateTime { get; }
        bool IsDirectory { get; }
        bool IsExplicit { get; }
        bool IsFile { get; }
        bool IsRequired { get; }
        string Name { get; }
        string ParamTypeString { get; }
        bool UsesCommandLine { get; }
        bool UsesEnvironment { get; }
        /// <summary>
        /// Value and ValueOriginal are set separately, which keeps the current value apart from the
        /// original.
        /// </summary>
        object Value { get; set; }
        bool ValueBool { get; }
        string ValueString { get; }
        System.DateTime ValueDateTime { get; }
        object ValueOriginal { get; set; }
        string ValueOriginalString { get; }
        void Clear();
        string GetCommandLineHelp();
        string GetDisplayParameterKeyValue(int maxParamNameLength);
        void SetValueFromCommandLine(string[] args);
        void SetValueFromEnvironment();
        void SetValueFromNameValue(string value, bool checkIfUsesNameValueCollection);
        void SetValueFromNameValueCollection(NameValueCollection nameValues);
    }
}
