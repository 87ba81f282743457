/*
 * Names database kinds; MSSQL aliases SqlServer, and Unknown is -1.
 */
namespace MivoRia.Common.Interfaces.Core
{
    public enum DatabaseKind
    {
        SqlServer = 0,
        Kafka = 1,
        DynamoDB = 2,
        Unknown = -1,
        MSSQL = SqlServer, // spelling used by callers
    }
}
