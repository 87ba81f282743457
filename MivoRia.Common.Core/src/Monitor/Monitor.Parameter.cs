using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Interfaces = MivoRia.Common.Interfaces;
using IO = MivoRia.Common.Core.IO;
using Utility = MivoRia.Common.Core.Utility;
using Web = MivoRia.Common.Core.Web;

namespace MivoRia.Common.Core.Monitor {

    /// <summary>
    /// Monitor parameters.
    /// </summary>
    public class MonitorParameter : ICloneable {

        /// <summary>
        /// Values of SelectYesValue.
        /// </summary>
        public const string SelectYesValue = "1";

        /// <summary>
        /// Values of SelectNoValue.
        /// </summary>
        public const string SelectNoValue = "0";

        /// <summary>
        /// The prefix of any control names.
        /// </summary>
        private const string ControlNamePrefix = "search_";

        /// <summary>
        /// The name of the JavaScript function to search.
        /// </summary>
        private const string ScriptFunctionNameSearch = "searchByElements";

        /// <summary>
        /// The label of Total, used if unspecified.
        /// </summary>
        private const string LabelTotalDefault = "Criteria";

        /// <summary>
        /// Data type of the parameter.
        /// </summary>
        public enum DataType {
            /// <summary>
            /// The order of these members must match DataTypeStrings, and the script compares
            /// against those strings.
            /// </summary>
            Integer,
            String,
            Bool
        }

        /// <summary>
        /// Data type.
        /// </summary>
        public DataType DataTypeValue { get; set; }

        /// <summary>
        /// Default value.
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// A flag indicating if this parameter should be treated as a select control. 
        /// </summary>
        public bool IsControlSelect { get { return 0 < (SelectOptions?.Count ?? 0); } }

        /// <summary>
        /// A flag indicating whether the select control to support multiple values. Used when (IsControlSelect == true).
        /// </summary>
        public bool IsControlSelectMultiple { get; set; }

        /// <summary>
        /// A flag indicating whether data type is boolean.
        /// </summary>
        public bool IsDataTypeBoolean { get { return DataTypeValue == DataType.Bool; } }

        /// <summary>
        /// A flag indicating whether data type is integer.
        /// </summary>
        public bool IsDataTypeInteger { get { return DataTypeValue == DataType.Integer; } }

        /// <summary>
        /// A flag indicating whether this parameter is exclusive.
        /// </summary>
        public bool IsExclusive { get; set; }

        /// <summary>
        /// A flag indicating whether this parameter is required.
        /// </summary>
        public bool IsRequired { get; set; } = true;

        /// <summary>
        /// The label for UI.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// The name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Select options.
        /// </summary>
        public Dictionary<string, string> SelectOptions { get; set; }

        /// <summary>
        /// Width.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// The strings to represent each data type, indexed by DataType.
        /// </summary>
        private static readonly string[] DataTypeStrings = new string[] { "int", "string", "bool" };

        /// <summary>
        /// The options for a Yes/No selection control.
        /// </summary>
        public static readonly Dictionary<string, string> SelectOptionsYesNo = new Dictionary<string, string>(1 + 2) {
            { "Yes", SelectYesValue },
            { "No", SelectNoValue }
        };

        /// <summary>
        /// Default width - for Boolean input.
        /// </summary>
        public const int DefaultWidthBool = 25;

        /// <summary>
        /// Default width - for integer input.
        /// </summary>
        public const int DefaultWidthInteger = 50;

        /// <summary>
        /// Default width.
        /// </summary>
        public const int DefaultWidth = 100;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="label"></param>
        /// <param name="dataType"></param>
        /// <param name="defaultValue"></param>
        /// <param name="isRequired"></param>
        /// <param name="isControlSelectMultiple"></param>
        /// <param name="width"></param>
        public MonitorParameter(string name, string label, DataType dataType = DataType.Integer, string defaultValue = null, int width = 0, bool isRequired = true, bool isControlSelectMultiple = false) {
            // SelectOptions stays null, so the control is a text box until options are assigned.
            // IsExclusive is false.
            Name = name;
            Label = label;
            Width = width;
            DataTypeValue = dataType;
            DefaultValue = defaultValue;
            IsRequired = isRequired;
            IsControlSelectMultiple = isControlSelectMultiple;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="copyFrom"></param>
        public MonitorParameter(MonitorParameter copyFrom) {
            // Every settable property is copied, so a clone renders the same control and JSON as
            // its source.
            Name = copyFrom.Name;
            Label = copyFrom.Label;
            Width = copyFrom.Width;
            DataTypeValue = copyFrom.DataTypeValue;
            DefaultValue = copyFrom.DefaultValue;
            IsExclusive = copyFrom.IsExclusive;
            IsRequired = copyFrom.IsRequired;
            IsControlSelectMultiple = copyFrom.IsControlSelectMultiple;
            if (null != copyFrom.SelectOptions) {
                // The options are copied so that a clone and its source can change their options
                // independently.
                SelectOptions = new Dictionary<string, string>(copyFrom.SelectOptions);
            }
        }

        /// <summary>
        /// Create a snippet of HTML and JavaScript codes, can be used by the web UI, to include both the JavaScript code and the HTML code for a Search button.
        /// </summary>
        /// <param name="monitorQuery"></param>
        /// <param name="applyTableStartAndTableHeader"></param>
        /// <returns></returns>
        public static string CreateScriptForSearchOnClick(Interfaces.Core.IMonitorQuery monitorQuery, bool applyTableStartAndTableHeader = true) {
            // With no query there is no monitor name to target, so no script is emitted.
            if (null == monitorQuery) {
                return string.Empty;
            }
            // The monitor name is escaped because it is placed into the query string of the URL
            // the script navigates to.
            string monitorName = Uri.EscapeDataString(monitorQuery.MonitorName ?? string.Empty);
            var writer = new Web.HtmlWriter();
            writer.Append("<script type='text/javascript'>\n\n" +
"function " + ScriptFunctionNameSearch + @"(parameters) {
    var countParameters = parameters.length;
    var isOK = true;
    var keyValuePairs = '';

    for (var i=0; i < countParameters; ++i) {
        var param = parameters[i];
        var name = param.name;
        var isInteger = param.type == '" + DataTypeStrings[(int)DataType.Integer] + @"';
        var isBoolean = !isInteger && (param.type == '" + DataTypeStrings[(int)DataType.Bool] + @"');
        var elementId = '" + ControlNamePrefix + @"' + name;
        var element = document.getElementById(elementId);
        var value = !isBoolean ? element.value : element.checked ? '" + SelectYesValue + @"' : null;
        var isIntegerMultiple = isInteger && element.multiple;
        if (isIntegerMultiple) {
            var values = Array.from(element.selectedOptions).map(option => option.value);
            var countValues = values.length;
            value = 0;
            for (var j=0; j < countValues; ++j) {
                value += parseInt(values[j]);
            }
        }

        if ((null != value) && (isIntegerMultiple ? !isNaN(value) : (value.length > 0) && (isInteger ? !isNaN(value) : true))) {
            if (param.exclusive) {
                keyValuePairs = name + ',' + value;
                break;
            }
            else {
                if (keyValuePairs.length > 0)
                    keyValuePairs = keyValuePairs + '|';
                keyValuePairs = keyValuePairs + name + ',' + value;
            }
        }
        else if (param.required) {
            isOK = false;
            break;
        }
    }

    if (isOK)
        window.location = './query?name=" + monitorName + @"&parameters=' + encodeURIComponent(keyValuePairs);
}

</script>
");
            if (applyTableStartAndTableHeader) {
                // This opens a table but never closes it. A later call with applyTableEnd set to
                // true is expected to close it.
                writer.Table().Append(CreateTableHeaderForSearchOnClick());
            }
            return writer.ToString();
        }

        /// <summary>
        /// Create HTML codes of a table header for the parameters.
        /// </summary>
        /// <returns></returns>
        public static string CreateTableHeaderForSearchOnClick() {
            var writer = new Web.HtmlWriter();
            writer.Tr().Th("Search-By").Th("Input").Th("Go").TrEnd();
            return writer.ToString();
        }

        /// <summary>
        /// Create HTML codes expressed as string. It takes parameters to initialize and then use a simplified method of CreateTableRecordForSearchOnClick to complete. It is assumed that TABLE starts, TABLE header is generated, and when it is called, a new TR is needed.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="label"></param>
        /// <param name="dataType"></param>
        /// <param name="defaultValue"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        public static string CreateTableRecordForSearchOnClick(string name, string label, DataType dataType = DataType.Integer, string defaultValue = null, int width = 0) {
            // The parameter built here is required, single-select and non-exclusive, because the
            // constructor defaults are used.
            var me = new MonitorParameter(name, label, dataType, defaultValue, width);
            return me.CreateTableRecordForSearchOnClick();
        }

        /// <summary>
        /// Create HTML codes expressed as string. It assumes that TABLE starts, TABLE header is generated.
        /// </summary>
        /// <param name="listParameters"></param>
        /// <param name="applyTableEnd"></param>
        /// <returns></returns>
        public static string CreateTableRecordsForSearchOnClick(IList<MonitorParameter> listParameters, bool applyTableEnd = false) {
            // A null or empty list produces an empty string, not an empty table.
            int countParameters = listParameters?.Count ?? 0;
            if (0 == countParameters) {
                return string.Empty;
            }
            var writer = new Web.HtmlWriter();
            for (int i = 0; i < countParameters; i++) {
                writer.Append(listParameters[i].CreateTableRecordForSearchOnClick());
            }
            if (applyTableEnd) {
                writer.TableEnd();
            }
            return writer.ToString();
        }

        /// <summary>
        /// Create HTML codes expressed as string. It assumes that TABLE starts, TABLE header is generated. This method assumes that prefill value override is not applicable, and all parameters have one single name.
        /// </summary>
        /// <param name="listParameters"></param>
        /// <param name="labelTotal">An optional string. It defaults to "Criteria" when it is not specified.</param>
        /// <param name="applyTableEnd"></param>
        /// <returns></returns>
        public static string CreateTableRecordForSearchOnClick(IList<MonitorParameter> listParameters, string labelTotal = null, bool applyTableEnd = false) {
            // A null override makes each control fall back to its DefaultValue.
            var listParametersA = listParameters.Select(p => (p, (string)null)).ToList();
            return CreateTableRecordForSearchOnClick(listParametersA, labelTotal, applyTableEnd);
        }

        /// <summary>
        /// Create HTML codes expressed as string. It assumes that TABLE starts, TABLE header is generated.
        /// </summary>
        /// <param name="listParameters"></param>
        /// <param name="labelTotal">An optional string. It defaults to "Criteria" when it is not specified.</param>
        /// <param name="applyTableEnd"></param>
        /// <param name="additionalKeyValues">An optional collection of additional key-value pairs.</param>
        /// <returns></returns>
        public static string CreateTableRecordForSearchOnClick(IList<(MonitorParameter, string)> listParameters, string labelTotal = null, bool applyTableEnd = false, IList<(string, string)> additionalKeyValues = null) {
            // A null or empty list returns nothing, even when additional key-values are given.
            int countParameters = listParameters?.Count ?? 0;
            if (0 == countParameters) {
                return string.Empty;
            }
            // The additional key-values are shown as label and text only. They are not added to
            // the JSON, so they are never submitted.
            int countAdditionalKeyValues = Utility.ObjectUtility.SafeCount(additionalKeyValues);
            var writer = new Web.HtmlWriter();
            var jsonArray = new List<IO.JsonObject>(countParameters);
            var jsonResult = new IO.JsonObject(jsonArray);
            // A nested table with a total label is used only when more than one row will be shown,
            // counting the additional key-values. For example, 1 parameter plus 1 key-value gives
            // two rows and uses the nested table.
            var more = (1 < (countParameters + countAdditionalKeyValues));
            if (more) {
                writer.Tr().Td(labelTotal ?? LabelTotalDefault).Td().Table();
            }
            for (int i = 0; i < countParameters; i++) {
                var tuple = listParameters[i];
                var param = tuple.Item1;
                var value = tuple.Item2;
                // With a single row the TR is left open here, so the Go cell below is added to
                // that same row.
                writer.Tr().Td(Web.HtmlUtility.Nobr(param.Label)).Td(param.ToStringInputTextControl(more, value));
                if (more) {
                    writer.TrEnd();
                }
                jsonArray.Add(param.ToJson());
            }
            for (int i = 0; i < countAdditionalKeyValues; i++) {
                var tuple = additionalKeyValues[i];
                var keyLabel = tuple.Item1;
                var valueLabel = tuple.Item2;
                writer.Tr().Td(Web.HtmlUtility.Nobr(keyLabel)).Td(valueLabel);
                if (more) {
                    writer.TrEnd();
                }
            }
            if (more) {
                // This closes the nested table and its cell, so the Go cell becomes a sibling in
                // the outer row.
                writer.TableEnd().TdEnd();
            }
            // One Go button submits every parameter in order. The script stops at the first filled
            // exclusive parameter, or at the first empty required one, which blocks navigation.
            writer.Td($"<button onClick='{ScriptFunctionNameSearch}({jsonResult})'>Go</button>").TrEnd();
            if (applyTableEnd) {
                writer.TableEnd();
            }
            return writer.ToString();
        }

        /// <summary>
        /// Get the control name for a parameter.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetControlName(string name) {
            // The script builds element ids with the same prefix, so the two must stay in sync.
            return ControlNamePrefix + name;
        }

        /// <summary>
        /// Clone.
        /// </summary>
        /// <returns></returns>
        public object Clone() {
            return new MonitorParameter(this);
        }

        /// <summary>
        /// Create HTML codes expressed as string. It assumes that TABLE starts, TABLE header is generated, and when it is called, a new TR is needed.
        /// </summary>
        /// <param name="applyTableEnd"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public string CreateTableRecordForSearchOnClick(bool applyTableEnd = false, string value = null) {
            var writer = new Web.HtmlWriter();
            writer.Tr();
            writer.Td(Web.HtmlUtility.Nobr(Label));
            writer.Td(ToStringInputTextControl(false, value));
            // The JSON is wrapped in an array because the search function iterates over a list of
            // parameters.
            writer.Td("<button onclick='" + ScriptFunctionNameSearch + "([" + ToStringJson() + "])'>Go</button>");
            writer.TrEnd();
            if (applyTableEnd) {
                writer.TableEnd();
            }
            return writer.ToString();
        }

        /// <summary>
        /// Convert into JSON.
        /// </summary>
        /// <returns></returns>
        public IO.JsonObject ToJson() {
            var jsonPairs = new Dictionary<string, IO.JsonObject>(3);
            var jsonAll = new IO.JsonObject(jsonPairs);
            // DataTypeStrings is indexed by the DataType ordinal. A DataType added without a
            // matching entry here would throw IndexOutOfRangeException.
            var dataType = DataTypeStrings[(int)DataTypeValue];
            jsonPairs.Add("name", new IO.JsonObject(Name));
            // DataTypeStrings has no empty entries, so "type" is always written.
            if (!string.IsNullOrEmpty(dataType)) {
                jsonPairs.Add("type", new IO.JsonObject(dataType));
            }
            // Keys with a false value are omitted, and the script treats a missing key as false.
            if (IsRequired) {
                jsonPairs.Add("required", IO.JsonObject.True);
            }
            if (IsExclusive) {
                jsonPairs.Add("exclusive", IO.JsonObject.True);
            }
            return jsonAll;
        }

        /// <summary>
        /// Create HTML codes expressed as a string. It does not include TABLE.
        /// </summary>
        /// <param name="hasMultipleParameters"></param>
        /// <param name="valueOverride"></param>
        /// <returns></returns>
        public string ToStringInputTextControl(bool hasMultipleParameters = false, string valueOverride = null) {
            bool isInteger = IsDataTypeInteger;
            bool isBoolean = IsDataTypeBoolean;
            int width = Width;
            // An explicit override wins over DefaultValue. Both may be null, and then no value is
            // pre-filled.
            valueOverride = valueOverride ?? DefaultValue;
            // A width of 0 means "use the default for the data type": 50 for integers, 25 for
            // booleans and 100 otherwise.
            if (0 == width) {
                width = isInteger ? DefaultWidthInteger : isBoolean ? DefaultWidthBool : DefaultWidth;
            }
            if (isBoolean) {
                // The checkbox is pre-checked unless its value is SelectNoValue, or it sits in a
                // multi-parameter form with no value. A single-parameter form with no value
                // therefore shows it checked. When the box
                // is ticked the script sends SelectYesValue, not this value attribute.
                return $"<input type='checkbox' id='{GetControlName(Name)}' style='width:{width}px;' value='{(string.IsNullOrEmpty(valueOverride) ? SelectYesValue : WebUtility.HtmlEncode(valueOverride))}'{((string.IsNullOrEmpty(valueOverride) ? hasMultipleParameters : string.Equals(valueOverride, SelectNoValue)) ? string.Empty : " checked")}/>";
            }
            // A non-boolean parameter without select options is rendered as a plain text box.
            // Integers are right-aligned.
            if (!IsControlSelect) {
                return $"<input type='text' id='{GetControlName(Name)}' style='width:{width}px; text-align:{(isInteger ? "right" : "left")}'{(string.IsNullOrEmpty(valueOverride) ? string.Empty : " value='" + WebUtility.HtmlEncode(valueOverride) + "'")}/>\r\n";
            }
            var writer = new StringBuilder();
            long valueAssigned = 0;
            writer.Append("<select id='").Append(GetControlName(Name)).Append("'");
            if (IsControlSelectMultiple) {
                // The visible height is capped at four rows. With 10 options the size is 4, and
                // with 2 options it is 2.
                writer.Append(" multiple size=").Append(Math.Min(4, SelectOptions.Count));
                if (IsDataTypeInteger) {
                    // A failed parse leaves valueAssigned at 0, and so does a value of 0. In both
                    // cases the exact string match below is used instead of bit flags.
                    long.TryParse(valueOverride, out valueAssigned);
                }
            }
            writer.Append(" style='width:").Append(width).Append("px'>\r\n");
            foreach (var tuple in SelectOptions) {
                // Values and labels are HTML-encoded because they come from callers or enumeration
                // names.
                writer.Append("<option value='").Append(WebUtility.HtmlEncode(tuple.Value)).Append('\'');
                // When a positive integer was parsed for a multi-select, options are treated as
                // bit flags and an option is selected if it shares any bit with it. For example,
                // with options 1, 2 and 4 and a value of "5", options 1 and 4 are selected.
                // Otherwise the option value must equal the value string exactly.
                if (0 < valueAssigned ?
                    long.TryParse(tuple.Value, out long selected) && (0 < (selected & valueAssigned)) :
                    (string.Equals(valueOverride, tuple.Value))) {
                    writer.Append("selected");
                }
                writer.Append(">").Append(WebUtility.HtmlEncode(tuple.Key)).Append("</option>\r\n");
            }
            writer.Append("</select>\r\n");
            return writer.ToString();
        }

        /// <summary>
        /// Convert into JSON.
        /// </summary>
        /// <returns></returns>
        public string ToStringJson() {
            return ToJson().ToString();
        }

        /// <summary>
        /// Assign SelectOptions via values of an Enum type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="delValidate"></param>
        /// <param name="delName"></param>
        /// <param name="delValue"></param>
        public void AssignSelectOptionsViaEnum<T>
            (Func<T, bool> delValidate = null, Func<T, string> delName = null, Func<T, string> delValue = null) {
            var array = Enum.GetValues(typeof(T));
            int count = array.Length;
            var listAll = new List<T>(count);
            // Collect values of the enumeration.
            foreach (var item in array) {
                listAll.Add((T)item);
            }
            // Sort values, by the specified delegate, or by default as per their text.
            listAll.Sort((x, y) => (null != delName ? string.Compare(delName(x), delName(y)) : string.Compare(x.ToString(), y.ToString())));
            // This is only a capacity hint and has no effect on the result.
            var dict = new Dictionary<string, string>(1 + (2 * count));
            bool hasDelValidate = (null != delValidate);
            foreach (var item in listAll) {
                // Filered by the specified delegate.
                if (!hasDelValidate || delValidate(item)) {
                    // If delName returns the same text for two values, the later one in sorted
                    // order overwrites the earlier. Without delValue the option value is the
                    // numeric enumeration value. With a flags enumeration this lets a multi-select
                    // sum to a bit mask.
                    dict[delName?.Invoke(item) ?? item.ToString()] = delValue?.Invoke(item) ?? Convert.ToInt64(item).ToString();
                }
            }
            // Assigning any non-empty dictionary makes IsControlSelect true. If every value is
            // filtered out, the result is an empty dictionary and the control renders as a text
            // box.
            SelectOptions = dict;
        }

    }

}
