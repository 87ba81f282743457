/*
 * Describes one proxy configuration for a division: the proxy type, proxy and bypass URLs, a list
 * of authentications, a name and description, an active flag, create and change dates, and a
 * version. A read-only and a mutable interface are both implemented explicitly over the same
 * public auto-properties. One instance can therefore be handed out as read-only while a holder of
 * the mutable view, or of the class itself, keeps changing it.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class FeederProxyConfig : IFeederProxyConfig, IFeederProxyConfigMutable
    {
        public DateTime ChangeDate { get; set; }

        DateTime IFeederProxyConfig.ChangeDate => ChangeDate;

        DateTime IFeederProxyConfigMutable.ChangeDate { get => ChangeDate; set => ChangeDate = value; }

        /// <summary>
        /// Both dates default to DateTime.MinValue when not assigned. Nothing here keeps ChangeDate
        /// at or after CreateDate.
        /// </summary>
        public DateTime CreateDate { get; set; }

        DateTime IFeederProxyConfig.CreateDate => CreateDate;

        DateTime IFeederProxyConfigMutable.CreateDate { get => CreateDate; set => CreateDate = value; }

        public string? Description { get; set; }

        string? IFeederProxyConfig.Description => Description;

        string? IFeederProxyConfigMutable.Description { get => Description; set => Description = value; }

        public int DivisionId { get; set; }

        int IFeederProxyConfig.DivisionId => DivisionId;

        int IFeederProxyConfigMutable.DivisionId { get => DivisionId; set => DivisionId = value; }

        public int Id { get; set; }

        int IFeederProxyConfig.Id => Id;

        int IFeederProxyConfigMutable.Id { get => Id; set => Id = value; }

        public bool IsActive { get; set; }

        bool IFeederProxyConfig.IsActive => IsActive;

        bool IFeederProxyConfigMutable.IsActive { get => IsActive; set => IsActive = value; }

        /// <summary>
        /// The read-only view casts this list instead of copying it. Any list assigned here must
        /// also implement IReadOnlyList&lt;IFeederAuthentication&gt;, as List&lt;T&gt; does, or
        /// reading through that view throws InvalidCastException. Later additions to the list show
        /// up through that view too.
        /// </summary>
        public IList<IFeederAuthentication> ListAuthentications { get; set; }

        IReadOnlyList<IFeederAuthentication> IFeederProxyConfig.ListAuthentications => (IReadOnlyList<IFeederAuthentication>)ListAuthentications;

        IList<IFeederAuthentication> IFeederProxyConfigMutable.ListAuthentications { get => ListAuthentications; set => ListAuthentications = value; }

        public string? Name { get; set; }

        string? IFeederProxyConfig.Name => Name;

        string? IFeederProxyConfigMutable.Name { get => Name; set => Name = value; }

        public string? ProxyBypassUrl { get; set; }

        string? IFeederProxyConfig.ProxyBypassUrl => ProxyBypassUrl;

        string? IFeederProxyConfigMutable.ProxyBypassUrl { get => ProxyBypassUrl; set => ProxyBypassUrl = value; }

        public AvailableProxyConfigType ProxyType { get; set; }

        AvailableProxyConfigType IFeederProxyConfig.ProxyType => ProxyType;

        AvailableProxyConfigType IFeederProxyConfigMutable.ProxyType { get => ProxyType; set => ProxyType = value; }

        public string? ProxyUrl { get; set; }

        string? IFeederProxyConfig.ProxyUrl => ProxyUrl;

        string? IFeederProxyConfigMutable.ProxyUrl { get => ProxyUrl; set => ProxyUrl = value; }

        public byte Version { get; set; }

        byte IFeederProxyConfig.Version => Version;

        byte IFeederProxyConfigMutable.Version { get => Version; set => Version = value; }
    }
}
