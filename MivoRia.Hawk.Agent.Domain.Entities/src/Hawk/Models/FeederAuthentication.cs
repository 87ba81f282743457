/*
 * Groups an alias and three byte arrays (key, password and username) under an id. They are exposed
 * through a read-only interface and a mutable interface, both of which forward to the same public
 * properties.
 */
using System.Net.Http.Headers;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Models
{
    internal class FeederAuthentication : IFeederAuthentication, IFeederAuthenticationMutable
    {
        string IFeederAuthentication.AuthenticationAlias => this.AuthenticationAlias;
        string IFeederAuthenticationMutable.AuthenticationAlias { get => this.AuthenticationAlias; set => this.AuthenticationAlias = value; }
        /// <summary>
        /// The getter hands back the stored array itself, not a copy. A caller holding only the
        /// read-only interface can still change the bytes in place, and every other holder sees
        /// that change.
        /// </summary>
        byte[] IFeederAuthentication.AuthenticationKey => this.AuthenticationKey;
        byte[] IFeederAuthenticationMutable.AuthenticationKey { get => this.AuthenticationKey; set => this.AuthenticationKey = value; }
        byte[] IFeederAuthentication.AuthenticationPassword => this.AuthenticationPassword;
        byte[] IFeederAuthenticationMutable.AuthenticationPassword { get => this.AuthenticationPassword; set => this.AuthenticationPassword = value; }
        byte[] IFeederAuthentication.AuthenticationUsername => this.AuthenticationUsername;
        byte[] IFeederAuthenticationMutable.AuthenticationUsername { get => this.AuthenticationUsername; set => this.AuthenticationUsername = value; }
        int IFeederAuthentication.Id => this.Id;
        int IFeederAuthenticationMutable.Id { get => this.Id; set => this.Id = value; }


        ///<summary>
        ///Public Properties
        ///</summary>
        public string AuthenticationAlias { get; set; }
        /// <summary>
        /// All three arrays default to null and may have any length, since nothing here allocates
        /// or checks them.
        /// </summary>
        public byte[] AuthenticationKey { get; set; }
        public byte[] AuthenticationPassword { get; set; }
        public byte[] AuthenticationUsername { get; set; }
        public int Id { get; set; }
    }
}
