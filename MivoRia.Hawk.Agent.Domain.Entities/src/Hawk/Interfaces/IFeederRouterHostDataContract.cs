/*
 * A router host's id with country, state and city ids; country is a byte (0 to 255) and state a
 * short, in read-only and settable forms.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederRouterHostDataContract
    {
        int CityId { get; }
        byte CountryId { get; }
        int Id { get; }
        short StateId { get; }
    }

    public interface IFeederRouterHostDataContractMutable
    {
        int CityId { get; set; }
        byte CountryId { get; set; }
        int Id { get; set; }
        short StateId { get; set; }
    }
}
