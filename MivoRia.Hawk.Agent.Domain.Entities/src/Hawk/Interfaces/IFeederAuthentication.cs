/*
 * An authentication record with a text alias, an int id and three byte-array fields, in read-only
 * and settable forms.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederAuthentication
    {
        string AuthenticationAlias { get; }
        /// <summary>
        /// Key, password and username are raw bytes, not strings, so any text encoding is up to the
        /// code that fills them.
        /// </summary>
        byte[] AuthenticationKey { get; }
        byte[] AuthenticationPassword { get; }
        byte[] AuthenticationUsername { get; }
        int Id { get; }
    }

    public interface IFeederAuthenticationMutable
    {
        string AuthenticationAlias { get; set; }
        byte[] AuthenticationKey { get; set; }
        byte[] AuthenticationPassword { get; set; }
        byte[] AuthenticationUsername { get; set; }
        int Id { get; set; }
    }
}
