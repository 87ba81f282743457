/*
 * Holds one authentication record, including an alias, three credential byte arrays and the ids
 * that tie it to a division and an object. A read-only interface and a mutable interface both
 * reach the same public auto-properties through explicit forwarding members, so any change made
 * through one view shows in the other. No member validates, copies or converts its value.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class FeederAuthentication
        : IFeederAuthentication
        , IFeederAuthenticationMutable
    {
        /// <summary>
        /// Leaves the alias and all three byte arrays null, every number at 0, IsActive false and
        /// ChangeDate at DateTime.MinValue until they are assigned.
        /// </summary>
        public FeederAuthentication()
        {
        }

        public string AuthenticationAlias { get; set; }
        /// <summary>
        /// The getters of both views return the stored array reference itself, so changing an
        /// element through either view changes the array this object holds.
        /// </summary>
        public byte[] AuthenticationKey { get; set; }
        public byte[] AuthenticationPassword { get; set; }
        /// <summary>
        /// An sbyte, so its range is -128 through 127, unlike the byte-typed ObjectTypeId and
        /// Version, which run 0 through 255.
        /// </summary>
        public sbyte AuthenticationTypeId { get; set; }
        public byte[] AuthenticationUsername { get; set; }
        public DateTime ChangeDate { get; set; }
        public int DivisionId { get; set; }
        public int Id { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// ObjectId and ObjectTypeId are non-nullable here, so an unset record reads as 0 rather
        /// than null.
        /// </summary>
        public long ObjectId { get; set; }
        public byte ObjectTypeId { get; set; }
        public byte Version { get; set; }

        /// <summary>
        /// Each explicit member reads or writes the public property, so there is no second copy of
        /// any value to keep in step.
        /// </summary>
        string IFeederAuthentication.AuthenticationAlias => AuthenticationAlias;
        string IFeederAuthenticationMutable.AuthenticationAlias
        {
            get => AuthenticationAlias;
            set => AuthenticationAlias = value;
        }

        byte[] IFeederAuthentication.AuthenticationKey => AuthenticationKey;
        byte[] IFeederAuthenticationMutable.AuthenticationKey
        {
            get => AuthenticationKey;
            set => AuthenticationKey = value;
        }

        byte[] IFeederAuthentication.AuthenticationPassword => AuthenticationPassword;
        byte[] IFeederAuthenticationMutable.AuthenticationPassword
        {
            get => AuthenticationPassword;
            set => AuthenticationPassword = value;
        }

        sbyte IFeederAuthentication.AuthenticationTypeId => AuthenticationTypeId;
        sbyte IFeederAuthenticationMutable.AuthenticationTypeId
        {
            get => AuthenticationTypeId;
            set => AuthenticationTypeId = value;
        }

        byte[] IFeederAuthentication.AuthenticationUsername => AuthenticationUsername;
        byte[] IFeederAuthenticationMutable.AuthenticationUsername
        {
            get => AuthenticationUsername;
            set => AuthenticationUsername = value;
        }

        DateTime IFeederAuthentication.ChangeDate => ChangeDate;
        DateTime IFeederAuthenticationMutable.ChangeDate
        {
            get => ChangeDate;
            set => ChangeDate = value;
        }

        int IFeederAuthentication.DivisionId => DivisionId;
        int IFeederAuthenticationMutable.DivisionId
        {
            get => DivisionId;
            set => DivisionId = value;
        }

        int IFeederAuthentication.Id => Id;
        int IFeederAuthenticationMutable.Id
        {
            get => Id;
            set => Id = value;
        }

        bool IFeederAuthentication.IsActive => IsActive;
        bool IFeederAuthenticationMutable.IsActive
        {
            get => IsActive;
            set => IsActive = value;
        }

        long IFeederAuthentication.ObjectId => ObjectId;
        long IFeederAuthenticationMutable.ObjectId
        {
            get => ObjectId;
            set => ObjectId = value;
        }

        byte IFeederAuthentication.ObjectTypeId => ObjectTypeId;
        byte IFeederAuthenticationMutable.ObjectTypeId
        {
            get => ObjectTypeId;
            set => ObjectTypeId = value;
        }

        byte IFeederAuthentication.Version => Version;
        byte IFeederAuthenticationMutable.Version
        {
            get => Version;
            set => Version = value;
        }
    }
}
