using Microsoft.EntityFrameworkCore;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace HawkData.Tests;

public class DataObjectsEFTests
{
    [Fact]
    public void EfContextBuildsAModelAndAQueryStringForTheSameEntity()
    {
        // the query string is built without opening the connection
        using var connection = new Microsoft.Data.SqlClient.SqlConnection("Server=localhost;Database=hawk;User Id=hawk;Password=unused;Encrypt=false");
        // The connection is never opened: ToQueryString only renders the SQL, so these credentials
        // never reach a server.
        using var db = new HawkDataContextBase(connection);

        Assert.Equal("agent_monitor_error", db.Model.FindEntityType(typeof(AgentMonitorError)).GetTableName());
        var sql = db.Set<AgentMonitorError>().Where(e => e.MonitorTypeId == 3).Select(e => e.Name).ToQueryString();

        Assert.Contains("FROM [agent_monitor_error]", sql);
        // The literal is cast to tinyint because the model maps monitor_type_id as tinyint; a
        // different column type changes this text.
        Assert.Contains("[monitor_type_id] = CAST(3 AS tinyint)", sql);
    }
}
