/*
 * Turns a metric's error-code string into an integer SSL error code for a mapped member, looking
 * it up in one error table and then a second one.
 */
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.SslMapper.ValueResolvers
{
  internal class SslErrorValueResolver : IMemberValueResolver<IMetricItem, object, string, int>
  {
    public int Resolve(IMetricItem source, object destination, string key, int destMember, ResolutionContext context)
    {
      // If the key is absent, the incoming destMember is returned unchanged.
      if(source.MetricData.TryGetValue<string>("common.results.error-code", out var slog))
      {
        // A blank string, or one found in neither table, leaves the enum default, which still
        // overwrites destMember.
        AvailableSslErrorCode u = default(AvailableSslErrorCode);
        if(!string.IsNullOrWhiteSpace(slog))
        {
          if(!SslMapperConstants.SslErrorsTable.TryGetValue(slog, out u))
          {
            SslMapperConstants.OpenSslErrorsTable.TryGetValue(slog, out u);
          }
        }
        destMember = (int)u;
      }
      return destMember;
    }
  }
}
