using System.Globalization;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using Xunit;

namespace BackEnd.Tests;

public class SyntheticNodeTriggeredAlertGroupItemDataTests
{
    [Fact]
    public void The_csv_trigger_value_uses_a_decimal_point_under_a_comma_culture()
    {
        var item = new SyntheticNodeTriggeredAlertGroupItemData(7, 1, 2, false, true, 1.5f, 0, null, null, null, 0, null, null, null);
        var saved = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            string csv = item.GetCsvData();

            Assert.StartsWith("7,1,2,1.50,", csv);
            Assert.Equal(10, csv.TrimEnd('\r', '\n').Split(',').Length - 1);
        }
        finally
        {
            CultureInfo.CurrentCulture = saved;
        }
    }
}
