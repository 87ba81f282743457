/*
 * Renders HTML search forms for a monitor query, plus the browser script that turns their inputs
 * into a query URL. Each MonitorParameter describes one input and produces two things: its
 * control, whose id is the name with a fixed prefix, and a JSON descriptor carrying the name, the
 * type and the required and exclusive flags. The static builders lay out table rows whose Go
 * button calls the generated script function with an array of those descriptors. The script finds
 * each control by the same prefixed id, joins the valid values as name,value pairs separated by
 * '|' and navigates to ./query. The script from CreateScriptForSearchOnClick must therefore be on
 * the page, and a table it opens is closed by a later call with applyTableEnd.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Monitor
{
    /// <summary>
    /// Input parameter.
    /// </summary>
    public class MonitorParameter : ICloneable
    {
        #region Static Fields / Properties

        /// <summary>
        /// Indexed by the numeric DataType value (Integer 0, String 1, Bool 2) in ToJson, and the
        /// script compares against entries 0 and 2, so the order must match the enum.
        /// </summary>
        static readonly string[] DataTypeStrings = new string[] {"int", "string", "bool"};

        /// <summary>
        /// Widths in pixels that ToStringInputTextControl uses when Width is 0: checkboxes, integer
        /// inputs, and everything else.
        /// </summary>
        public const int DefaultWidthBool = 25;

        public const int DefaultWidthInteger = 50;

        public const int DefaultWidth = 100;

        /// <summary>
        /// A checked checkbox sends "1" from the script, and a checkbox whose value is "0" renders
        /// unchecked.
        /// </summary>
        public const string SelectYesValue = "1";

        public const string SelectNoValue = "0";

        /// <summary>
        /// Maps display text to option value and can be assigned to SelectOptions for a yes/no
        /// drop-down; it holds two entries.
        /// </summary>
        public static readonly Dictionary<String, String> SelectOptionsYesNo = new Dictionary<String, String>(3)
                                                                          {{"Yes", SelectYesValue}, {"No", SelectNoValue}};

        #endregion

        #region User Defined Types

        /// <summary>
        /// Every member is an alias of one of three underlying values, so whatever name a caller
        /// uses, ToJson and rendering only see 0, 1 or 2.
        /// </summary>
        public enum DataType : int
        {
            Integer = 0,
            String = 1,
            Bool = 2,
            INT = Integer, // spelling used by callers
            // names used by the back-end data objects for the values above
            Byte = Integer, INT32 = Integer, Int = Integer, Int16 = Integer, Int32 = Integer, Int32Nullable = Integer, IntegerType = Integer,
            Number = Integer, Numeric = Integer, NumericInteger = Integer,
            Boolean = Bool,
            Auto = String, Text = String, DateTime = String,
        }

        #endregion

        #region Constants

        /// <summary>
        /// Shared by GetControlName, the rendered control ids and the script's getElementById
        /// lookup; all three must agree or the script cannot find the controls.
        /// </summary>
        private const string ControlNamePrefix = "search_";

        private const string ScriptFunctionNameSearch = "searchByElements";
        /// <summary>
        /// Label of the outer cell when several inputs are grouped and no labelTotal is passed.
        /// </summary>
        private const string LabelTotalDefault = "Criteria";

        #endregion

        #region Properties

        public DataType DataTypeValue { get; set; }

        public string DefaultValue { get; set; }

        /// <summary>
        /// A drop-down is rendered when at least one option is set; null or empty options mean a
        /// text box, and boolean parameters stay checkboxes regardless.
        /// </summary>
        public Boolean IsControlSelect => 0 < (SelectOptions?.Count ?? 0);

        public Boolean IsControlSelectMultiple { get; set; }

        public Boolean IsDataTypeBoolean => DataTypeValue == DataType.Bool;

        public Boolean IsDataTypeInteger => DataTypeValue == DataType.Integer;

        /// <summary>
        /// When the script reaches a valid exclusive value, it discards the pairs gathered so far
        /// and searches by this one alone.
        /// </summary>
        public Boolean IsExclusive { get; set; }

        /// <summary>
        /// A required parameter without a valid value stops the script from navigating at all.
        /// </summary>
        public Boolean IsRequired { get; set; } = true;

        /// <summary>
        /// The label shown in HTML before the input control.
        /// </summary>
        public String Label { get; set; }

        public String Name { get; set; }

        public Dictionary<string, string> SelectOptions { get; set; }

        /// <summary>
        /// in pixels
        /// </summary>
        public Int32 Width { get; set; }

        #endregion

        #region Constructor, setup, cleanup

        /// <summary>
        /// A width of 0 means the type's default width is chosen at render time; IsExclusive is not
        /// set here and stays false.
        /// </summary>
        public MonitorParameter(String name, String label, DataType dataType = DataType.Integer,
                                String defaultValue = default(String), Int32 width = default(Int32),
                                Boolean isRequired = true, Boolean isControlSelectMultiple = false)
        {
            Name = name;
            Label = label;
            Width = width;
            DataTypeValue = dataType;
            DefaultValue = defaultValue;
            IsRequired = isRequired;
            IsControlSelectMultiple = isControlSelectMultiple;
        }

        /// <summary>
        /// SelectOptions gets its own dictionary so that editing the copy leaves the original's
        /// options alone; null stays null.
        /// </summary>
        public MonitorParameter(MonitorParameter copyFrom)
        {
            Name = copyFrom.Name;
            Label = copyFrom.Label;
            Width = copyFrom.Width;
            DataTypeValue = copyFrom.DataTypeValue;
            DefaultValue = copyFrom.DefaultValue;
            IsExclusive = copyFrom.IsExclusive;
            IsRequired = copyFrom.IsRequired;
            IsControlSelectMultiple = copyFrom.IsControlSelectMultiple;
            if (null != copyFrom.SelectOptions)
                SelectOptions = new Dictionary<String, String>(copyFrom.SelectOptions);
        }

        #endregion

        #region Public Methods

        public static String CreateScriptForSearchOnClick(IMonitorQuery monitorQuery, Boolean applyTableStartAndTableHeader = true)
        {
            // Without a query there is no target URL, so nothing is emitted.
            if (null == monitorQuery)
                return String.Empty;
            var monitorName = monitorQuery.MonitorName;
            var writer = new HtmlWriter();
            // Per descriptor, the script reads the text or select value, '1' or null for a
            // checkbox, or the sum of the selected values for an integer multi-select (options 1
            // and 4 give 5). Non-multiple values must be non-empty, and integer values must be
            // numeric. The Replace turns the verbatim string's line endings into \n.
            writer.Append($@"<script type='text/javascript'>

function {ScriptFunctionNameSearch}(parameters) {{
    var countParameters = parameters.length;
    var isOK = true;
    var keyValuePairs = '';

    for (var i=0; i < countParameters; ++i) {{
        var param = parameters[i];
        var name = param.name;
        var isInteger = param.type == '{DataTypeStrings[0]}';
        var isBoolean = !isInteger && (param.type == '{DataTypeStrings[2]}');
        var elementId = '{ControlNamePrefix}' + name;
        var element = document.getElementById(elementId);
        var value = !isBoolean ? element.value : element.checked ? '1' : null;
        var isIntegerMultiple = isInteger && element.multiple;
        if (isIntegerMultiple) {{
            var values = Array.from(element.selectedOptions).map(option => option.value);
            var countValues = values.length;
            value = 0;
            for (var j=0; j < countValues; ++j) {{
                value += parseInt(values[j]);
            }}
        }}

        if ((null != value) && (isIntegerMultiple ? !isNaN(value) : (value.length > 0) && (isInteger ? !isNaN(value) : true))) {{
            if (param.exclusive) {{
                keyValuePairs = name + ',' + value;
                break;
            }}
            else {{
                if (keyValuePairs.length > 0)
                    keyValuePairs = keyValuePairs + '|';
                keyValuePairs = keyValuePairs + name + ',' + value;
            }}
        }}
        else if (param.required) {{
            isOK = false;
            break;
        }}
    }}

    if (isOK)
        window.location = './query?name={monitorName}&parameters=' + encodeURIComponent(keyValuePairs);
}}

</script>
".Replace("\r\n", "\n"));
            // Opens a table and writes its header row; the caller closes it later, for example
            // through applyTableEnd.
            if (applyTableStartAndTableHeader)
                writer.Table().Append(CreateTableHeaderForSearchOnClick());
            return writer.ToString();
        }

        public static String CreateTableHeaderForSearchOnClick()
        {
            var writer = new HtmlWriter();
            writer.Tr().Th("Search-By").Th("Input").Th("Go").TrEnd();
            return writer.ToString();
        }

        public static String CreateTableRecordForSearchOnClick(String name, String label, DataType dataType = DataType.Integer, String defaultValue = default(String), Int32 width = default(Int32))
        {
            // Builds a temporary required, single-choice parameter so the instance method can
            // render its row.
            var me = new MonitorParameter(name, label, dataType, defaultValue, width, true, false);
            return me.CreateTableRecordForSearchOnClick();
        }

        public static String CreateTableRecordsForSearchOnClick(IList<MonitorParameter> listParameters, Boolean applyTableEnd = false)
        {
            // Null or empty input gives an empty string; otherwise each parameter gets its own row
            // and a Go button that searches by it alone.
            int countParams = listParameters?.Count ?? 0;
            if (0 == countParams)
                return String.Empty;
            var writer = new HtmlWriter();
            for (int i = 0; i < countParams; i++)
            {
                writer.Append(listParameters[i].CreateTableRecordForSearchOnClick());
            }
            if (applyTableEnd)
                writer.TableEnd();
            return writer.ToString();
        }

        public static String CreateTableRecordForSearchOnClick(
            IList<MonitorParameter> listParameters, String labelTotal = default(String), Boolean applyTableEnd = false)
        {
            // Pairs each parameter with a null override so its DefaultValue is shown;
            // listParameters must not be null here, since Select throws before the overload's own
            // check.
            IList<(MonitorParameter, String)> list = listParameters.Select(p => (p, default(String))).ToList();
            return CreateTableRecordForSearchOnClick(list, labelTotal, applyTableEnd);
        }

        public static String CreateTableRecordForSearchOnClick(
            IList<(MonitorParameter parameter, String valueOverride)> listParameters,
            String labelTotal = default(String),
            Boolean applyTableEnd = false,
            IList<(String name, String value)> additionalKeyValues = default(IList<(String, String)>))
        {
            int countParams = listParameters?.Count ?? 0;
            if (0 == countParams)
                return String.Empty;
            // Additional pairs are shown as label and value rows but never enter the JSON, so the
            // script does not send them.
            int countAdditional = ObjectUtility.SafeCount(additionalKeyValues);
            var writer = new HtmlWriter();
            // listParams is filled in the loop below after being wrapped; the button's argument is
            // rendered from the wrapper once every descriptor has been added.
            var listParams = new List<JsonObject>(countParams);
            var listParamsJson = new JsonObject(listParams);
            // One parameter plus one additional pair counts as two, so both go into a nested table
            // inside one outer row; a lone parameter sits in a single flat row with its label,
            // input and button.
            bool hasMultipleParameters = 1 < (countParams + countAdditional);
            if (hasMultipleParameters)
            {
                writer.Tr().Td(labelTotal ?? LabelTotalDefault).Td().Table();
            }
            for (int i = 0; i < countParams; i++)
            {
                var (parameter, value) = listParameters[i];
                // Rows are closed here only when nested; a flat row stays open for the button
                // cell. The flag also makes an empty checkbox start unchecked in a group.
                writer.Tr()
                      .Td(parameter.Label.Nobr())
                      .Td(parameter.ToStringInputTextControl(hasMultipleParameters, value));
                if (hasMultipleParameters)
                    writer.TrEnd();
                listParams.Add(parameter.ToJson());
            }
            for (int i = 0; i < countAdditional; i++)
            {
                var (label, value) = additionalKeyValues[i];
                writer.Tr().Td(label.Nobr()).Td(value);
                if (hasMultipleParameters)
                    writer.TrEnd();
            }
            if (hasMultipleParameters)
                writer.TableEnd().TdEnd();
            // Closes the outer or only row; the button passes all descriptors as one array, so the
            // script searches by them together.
            writer.Td($"<button onClick='{ScriptFunctionNameSearch}({listParamsJson})'>Go</button>").TrEnd();
            if (applyTableEnd)
                writer.TableEnd();
            return writer.ToString();
        }

        /// <summary>
        /// Gives the element id that the script looks up for a parameter name.
        /// </summary>
        public static String GetControlName(String name)
        {
            return String.Concat(ControlNamePrefix, name);
        }

        #endregion

        /// <summary>
        /// Copies through the copy constructor, so the clone gets its own SelectOptions dictionary.
        /// </summary>
        public object Clone()
        {
            return new MonitorParameter(this);
        }

        #region Public Methods

        /// <summary>
        /// Renders one complete row whose Go button searches by this parameter alone; value
        /// overrides DefaultValue for this rendering only.
        /// </summary>
        public String CreateTableRecordForSearchOnClick(
            Boolean applyTableEnd = false, String value = default(String))
        {
            var writer = new HtmlWriter();
            writer.Tr()
                  .Td(Label.Nobr())
                  .Td(ToStringInputTextControl(false, value))
                  .Td($"<button onclick='{ScriptFunctionNameSearch}([{ToStringJson()}])'>Go</button>").TrEnd();
            if (applyTableEnd)
                writer.TableEnd();
            return writer.ToString();
        }

        public JsonObject ToJson()
        {
            var dicValues = new Dictionary<String, JsonObject>(3);
            var jsonResult = new JsonObject(dicValues);
            // The cast indexes DataTypeStrings by the enum's numeric value, so DataTypeValue must
            // be 0, 1 or 2; for example, Boolean (2) gives "bool".
            var typeJSON = MonitorParameter.DataTypeStrings[(Byte) DataTypeValue];

            dicValues.Add("name", new JsonObject(Name));
            if (!String.IsNullOrEmpty(typeJSON))
                dicValues.Add("type", new JsonObject(typeJSON));
            // False flags are omitted; the script reads a missing property as undefined and treats
            // it as false.
            if (IsRequired)
                dicValues.Add("required", JsonObject.True);
            if (IsExclusive)
                dicValues.Add("exclusive", JsonObject.True);
            return jsonResult;
        }

        /// <summary>
        /// Creates <![CDATA[ <input type='text'...>]]>
        /// </summary>
        /// <returns>input text control for a user to input value</returns>
        public String ToStringInputTextControl(Boolean hasMultipleParameters = false, String valueOverride = default(String))
        {
            var isInteger = IsDataTypeInteger;
            var isBoolean = IsDataTypeBoolean;
            var width = Width;
            // A null override falls back to DefaultValue, but an empty string does not, and it
            // then counts as no value below.
            valueOverride = valueOverride ?? DefaultValue;
            if (0 == width)
                width = isInteger ? MonitorParameter.DefaultWidthInteger : isBoolean ? MonitorParameter.DefaultWidthBool : MonitorParameter.DefaultWidth;
            if (isBoolean)
            {
                // The checkbox starts checked unless its value is "0", or there are several
                // parameters and no value is given. A lone checkbox with no value is therefore
                // checked. Its value defaults to "1", the same value the script sends when it is
                // checked.
                return
                    $"<input type='checkbox' id='{GetControlName(Name)}' style='width:{width}px;' value='{(String.IsNullOrEmpty(valueOverride) ? MonitorParameter.SelectYesValue : WebUtility.HtmlEncode(valueOverride))}'{((String.IsNullOrEmpty(valueOverride) ? hasMultipleParameters : String.Equals(valueOverride, MonitorParameter.SelectNoValue)) ? String.Empty : " checked")}/>";
            }
            else if (!IsControlSelect)
            {
                // Integers are right-aligned; the value attribute is written only for a non-empty
                // value and is HTML-encoded.
                return
                    $"<input type='text' id='{GetControlName(Name)}' style='width:{width}px; text-align:{(isInteger ? "right" : "left")}'{(!String.IsNullOrEmpty(valueOverride) ? " value='" + WebUtility.HtmlEncode(valueOverride) + "'" : String.Empty)}/>\r\n";
            }
            else
            {
                var strCtrl = new StringBuilder();
                Int64 valueBits = 0;
                strCtrl.Append("<select id='").Append(GetControlName(Name)).Append("'");
                // The list shows at most four rows. For integer data the override is read as a bit
                // mask, and non-numeric text leaves the mask at 0.
                if (IsControlSelectMultiple)
                {
                    strCtrl.Append(" multiple size=").Append(Math.Min(4, SelectOptions.Count));
                    if (IsDataTypeInteger)
                        Int64.TryParse(valueOverride, out valueBits);
                }
                strCtrl.Append(" style='width:").Append(width).Append("px'>\r\n");
                foreach (var keyValuePair in SelectOptions)
                {
                    strCtrl.Append("<option value='").Append(keyValuePair.Value).Append('\'');
                    // With a non-zero mask, an option is selected when its numeric value shares a
                    // bit with the mask, so "5" selects options "1" and "4" but not "2"; otherwise
                    // the option's value must equal the override exactly.
                    if (0L < valueBits ? (Int64.TryParse(keyValuePair.Value, out Int64 value) && (value & valueBits) > 0) : String.Equals(valueOverride, keyValuePair.Value))
                        strCtrl.Append("selected");
                    strCtrl.Append(">").Append(keyValuePair.Key).Append("</option>\r\n");
                }
                strCtrl.Append("</select>\r\n");
                return strCtrl.ToString();
            }
        }

        public String ToStringJson()
        {
            return ToJson().ToString();
        }

        public void AssignSelectOptionsViaEnum<T>(Func<T, Boolean> delValidate = default(Func<T, Boolean>), Func<T, String> delName = default(Func<T, String>), Func<T, string> delValue = default(Func<T, string>))
        {
            // T must be an enum type, or GetValues throws.
            System.Array arrayEnum = Enum.GetValues(typeof(T));
            int countEnums = arrayEnum.Length;
            var listEnums = new List<T>(countEnums);
            foreach (var enumObj in arrayEnum)
            {
                listEnums.Add((T) enumObj);
            }
            // Orders the options by display name, from delName when it is given and otherwise the
            // enum name.
            listEnums.Sort((x, y) => delName != default(Func<T, String>) ? String.Compare((delName(x)), (delName(y))) : String.Compare(x.ToString(), y.ToString()));
            var dicOptions = new Dictionary<String, String>(1 + 2 * countEnums);
            var isValidateNotNull = delValidate != default(Func<T, Boolean>);
            foreach (var enumObj in listEnums)
            {
                if (isValidateNotNull && !delValidate(enumObj))
                    continue;
                // The key is the display text, and the value is by default the enum's numeric
                // value in decimal, which suits bit-mask selects; a repeated display name
                // overwrites the earlier entry.
                dicOptions[delName?.Invoke(enumObj) ?? enumObj.ToString()] = delValue?.Invoke(enumObj) ?? Convert.ToInt64(enumObj).ToString();
            }
            // Replaces any existing options, which makes a non-boolean parameter a drop-down if at
            // least one value passed validation.
            SelectOptions = dicOptions;
        }
        #endregion
    }
}
