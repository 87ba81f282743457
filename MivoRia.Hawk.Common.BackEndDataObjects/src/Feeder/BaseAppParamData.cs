/*
 * Checks candidate values for an application parameter definition against its type, length or
 * numeric bounds, optional regex and null-allowing flag. The constructor caches the string regex
 * and validates the default value once. AddParameter keeps a list and a name-keyed dictionary in
 * step, replacing same-named entries and capping new ones. Add accepts an associated parameter
 * only when its value validates and it is tied to an object.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public abstract class BaseAppParamData
    {
        /// <summary>
        /// Set only for String parameters; it stays null otherwise, and IsValid treats null as "no
        /// regex".
        /// </summary>
        private Regex _regexValidation = null;
        public AvailableApplicationType ApplicationType { get { return (AvailableApplicationType)AppParam.ApplicationTypeId; } }
        public ApplicationParameter AppParam { get; private set; }
        public bool HasValidDefaultValue { get; }
        public string ParameterKey { get { return AppParam.ParameterKey; } }
        public BaseAppParamData(ApplicationParameter appParam)
        {
            AppParam = appParam;
            if (AppParam.ApplicationParameterTypeId == (int)AvailableApplicationParameterType.String)
            {
                _regexValidation = StringUtility.OptimizeRegularExpression(appParam.RegexValidation);
            }
            // Must run after the regex is assigned, since IsValid reads it.
            HasValidDefaultValue = IsValid(AppParam.ParameterValue);
        }
        public static bool AddParameter(FeederApplicationMachineParameter parameter, ref List<FeederApplicationMachineParameter> listParameters, ref Dictionary<string, FeederApplicationMachineParameter> dictionaryParameters, int defaultCapacity, Int16 maxParameters)
        {
            if (parameter == null) { throw new ArgumentNullException("parameter"); }
            if (listParameters == null) { listParameters = new List<FeederApplicationMachineParameter>(defaultCapacity); }
            if (dictionaryParameters == null) { dictionaryParameters = new Dictionary<string, FeederApplicationMachineParameter>(defaultCapacity); }
            bool ok = true;
            FeederApplicationMachineParameter existing;
            string name = parameter.Name;
            // A known name replaces its old entry and ignores the cap. If the list lacks that
            // entry, nothing is added and false is returned. Example: with maxParameters 10 and 10
            // entries, a new name returns false, while an existing name is swapped and the count
            // stays 10.
            if (dictionaryParameters.TryGetValue(name, out existing))
            {
                ok = listParameters.Remove(existing);
            }
            else
            {
                ok = (listParameters.Count < maxParameters);
            }
            if (ok)
            {
                listParameters.Add(parameter);
                dictionaryParameters[name] = parameter;
            }
            return ok;
        }
        public bool IsValid(string value)
        {
            FeederApplicationMachineParameter.AvailableApplicationParameterFlags flags = (FeederApplicationMachineParameter.AvailableApplicationParameterFlags)AppParam.ApplicationParameterFlags;
            // AllowsNull passes any value, even text that would fail the type checks below.
            if ((flags & FeederApplicationMachineParameter.AvailableApplicationParameterFlags.AllowsNull) > 0)
            {
                return true;
            }
            bool ok = false;
            bool isEmpty = string.IsNullOrEmpty(value);
            switch ((AvailableApplicationParameterType)AppParam.ApplicationParameterTypeId)
            {
                case AvailableApplicationParameterType.String:
                    {
                        bool hasMax = AppParam.MaxValue.HasValue, hasRegex = (_regexValidation != null);
                        int valueLength = value?.Length ?? 0;
                        // The regex must match, with null matched as empty, and the length must
                        // not exceed Max. With Min set, the length must reach it; without Min, a
                        // Max or a regex must exist, so an unbounded, regex-less string never
                        // validates. Example: no Min, Max 5, "abc" gives length 3 and is valid.
                        ok = (!hasRegex || _regexValidation.Match(value ?? string.Empty).Success) && (!hasMax || AppParam.MaxValue.Value >= valueLength) && (AppParam.MinValue.HasValue ? (AppParam.MinValue.Value <= valueLength) : (hasMax || hasRegex));
                    }
                    break;
                case AvailableApplicationParameterType.Int:
                    // Text outside the long range fails the parse and is invalid.
                    if (!isEmpty && (long.TryParse(value, out long valueLong)))
                    {
                        ok = (!AppParam.MaxValue.HasValue || AppParam.MaxValue.Value >= valueLong) && (!AppParam.MinValue.HasValue || AppParam.MinValue.Value <= valueLong);
                    }
                    break;
                case AvailableApplicationParameterType.Bool:
                    if (!isEmpty)
                    {
                        // Accepts "true" or "false" in any letter case, and also "0" or "1". Other
                        // parameter types reach no case and stay invalid.
                        ok = bool.TryParse(value, out bool _) || string.Equals("0", value) || string.Equals("1", value);
                    }
                    break;
            }
            return ok;
        }
        public virtual bool Add(AssociatedApplicationParameter item)
        {
            if (item != null && IsValid(item.ParameterValue))
            {
                // Machine-level items need nonzero partition flags; all other items need an
                // ObjectId.
                if (item.ObjectTypeId == (int)AvailableObjectType.ApplicationMachine ? item.PartitionTypeBitFlags.GetValueOrDefault() != 0 : item.ObjectId.HasValue)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
