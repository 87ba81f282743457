/*
 * Carries one key/value entry with its id, machine id, synthetic population id, an instantaneous
 * flag, and creation and change timestamps. Every value is kept in a single public auto-property
 * and surfaced through a read-only interface and a mutable one that share that storage. The class
 * performs no conversion, validation or lookup.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Models
{
    using System;

    using Interfaces;

    /// <inheritdoc cref="IGlobalVariableDataContract" />
    /// <inheritdoc cref="IGlobalVariableDataContractMutable" />
    internal class
        GlobalVariableDataContract : IGlobalVariableDataContract, IGlobalVariableDataContractMutable
    {
        #region Implementation of IGlobalVariableDataContract

        /// <inheritdoc />
        DateTime IGlobalVariableDataContract.ChangeDateUtc => this.ChangeDateUtc;

        /// <inheritdoc />
        DateTime IGlobalVariableDataContractMutable.ChangeDateUtc
        {
            get => this.ChangeDateUtc;
            set => this.ChangeDateUtc = value;
        }

        /// <inheritdoc />
        DateTime IGlobalVariableDataContract.CreateDateUtc => this.CreateDateUtc;

        /// <inheritdoc />
        DateTime IGlobalVariableDataContractMutable.CreateDateUtc
        {
            get => this.CreateDateUtc;
            set => this.CreateDateUtc = value;
        }

        /// <inheritdoc />
        long IGlobalVariableDataContract.Id => this.Id;

        /// <inheritdoc />
        long IGlobalVariableDataContractMutable.Id
        {
            get => this.Id;
            set => this.Id = value;
        }

        /// <inheritdoc />
        bool IGlobalVariableDataContract.IsInstantaneous => this.IsInstantaneous;

        /// <inheritdoc />
        bool IGlobalVariableDataContractMutable.IsInstantaneous
        {
            get => this.IsInstantaneous;
            set => this.IsInstantaneous = value;
        }

        /// <inheritdoc />
        string IGlobalVariableDataContract.KeyName => this.KeyName;

        /// <inheritdoc />
        string IGlobalVariableDataContractMutable.KeyName
        {
            get => this.KeyName;
            set => this.KeyName = value;
        }

        /// <inheritdoc />
        int IGlobalVariableDataContract.MachineId => this.MachineId;

        /// <inheritdoc />
        int IGlobalVariableDataContractMutable.MachineId
        {
            get => this.MachineId;
            set => this.MachineId = value;
        }

        /// <inheritdoc />
        short IGlobalVariableDataContract.SyntheticPopulationId => this.SyntheticPopulationId;

        /// <inheritdoc />
        short IGlobalVariableDataContractMutable.SyntheticPopulationId
        {
            get => this.SyntheticPopulationId;
            set => this.SyntheticPopulationId = value;
        }

        /// <inheritdoc />
        string IGlobalVariableDataContract.Value => this.Value;

        /// <inheritdoc />
        string IGlobalVariableDataContractMutable.Value
        {
            get => this.Value;
            set => this.Value = value;
        }

        #endregion

        #region Implementation of IGlobalVariableDataContract for auto-gen

        /// <summary>
        /// The Utc in the name is not enforced. Assigned values keep whatever DateTime.Kind they
        /// had, and no conversion happens here.
        /// </summary>
        public DateTime ChangeDateUtc { get; set; }

        /// <summary>
        /// The two timestamps are independent: nothing makes CreateDateUtc earlier than or equal to
        /// ChangeDateUtc, and both default to DateTime.MinValue.
        /// </summary>
        public DateTime CreateDateUtc { get; set; }

        /// <summary>
        /// Id is a long, MachineId an int and SyntheticPopulationId a short, so copying between
        /// them must respect the narrower ranges. For example, 40000 does not fit a short.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// False unless set.
        /// </summary>
        public bool IsInstantaneous { get; set; }

        /// <summary>
        /// KeyName is not checked for null, emptiness or uniqueness.
        /// </summary>
        public string KeyName { get; set; }

        public int MachineId { get; set; }

        public short SyntheticPopulationId { get; set; }

        /// <summary>
        /// Value is an untyped string. No parsing into other types happens here, and null is
        /// allowed.
        /// </summary>
        public string Value { get; set; }

        #endregion Implementation of IGlobalVariableDataContract for auto-gen
        #region Implementation of IGlobalVariableDataContractMutable for auto-gen
        #endregion Implementation of IGlobalVariableDataContractMutable for auto-gen
    }
}
