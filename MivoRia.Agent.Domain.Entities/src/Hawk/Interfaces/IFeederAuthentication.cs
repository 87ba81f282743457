/*
 * Exposes a get-only authentication record linked to an object: an alias string and a key,
 * password and username held as byte arrays, plus a division, a type id and an active flag.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederAuthentication
    {
        string AuthenticationAlias { get; }
        byte[] AuthenticationKey { get; }
        byte[] AuthenticationPassword { get; }
        sbyte AuthenticationTypeId { get; }
        byte[] AuthenticationUsername { get; }
        DateTime ChangeDate { get; }
        int DivisionId { get; }
        int Id { get; }
        bool IsActive { get; }
        long ObjectId { get; }
        byte ObjectTypeId { get; }
        byte Version { get; }
    }
}
