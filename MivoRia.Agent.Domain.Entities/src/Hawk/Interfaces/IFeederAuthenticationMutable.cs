/*
 * Settable twin of the get-only authentication record; key, password and username stay byte arrays
 * while the alias is a string, and the type id is a signed sbyte.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederAuthenticationMutable
    {
        string AuthenticationAlias { get; set; }
        byte[] AuthenticationKey { get; set; }
        byte[] AuthenticationPassword { get; set; }
        sbyte AuthenticationTypeId { get; set; }
        byte[] AuthenticationUsername { get; set; }
        DateTime ChangeDate { get; set; }
        int DivisionId { get; set; }
        int Id { get; set; }
        bool IsActive { get; set; }
        long ObjectId { get; set; }
        byte ObjectTypeId { get; set; }
        byte Version { get; set; }
    }
}
