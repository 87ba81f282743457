/*
 * Guid-based test execution id that uses BaseId equality; NewInstance returns null for a null Guid
 * and wraps any other value.
 */
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using System;

namespace MivoRia.Hawk.Agent.Service.Api.Models
{
    public class TestId : BaseId<Guid>, ITestId
    {
        public TestId(Guid value)
            : base( value )
        {
        }
        public static TestId NewInstance( Guid? value )
        {
            return value == null ? default( TestId ) : new TestId( value.Value );
        }
    }
}
