/*
 * Carries one global variable record (a key, a value, identifiers, a flag and two optional
 * timestamps) as public auto-properties. It exposes them through a read-only interface and a
 * mutable interface. Each explicit interface member passes through to the same backing property,
 * so both views read the current state of one object. No constructor or initializer fills anything
 * here, so the nullable members start as null, the numbers as zero and the flag as false.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    using System;
    using Interfaces;

    /// <inheritdoc cref="IGlobalVariableDataContract" />
    internal class GlobalVariableDataContract : IGlobalVariableDataContract, IGlobalVariableDataContractMutable
    {
        /// <inheritdoc />
        public DateTime? ChangeDateUtc { get; set; }

        /// <inheritdoc />
        public DateTime? CreateDateUtc { get; set; }

        /// <inheritdoc />
        public long Id { get; set; }

        /// <inheritdoc />
        public bool IsInstantaneous { get; set; }

        /// <inheritdoc />
        public string KeyName { get; set; }

        /// <inheritdoc />
        public int? MachineId { get; set; }

        /// <inheritdoc />
        public short? SyntheticPopulationId { get; set; }

        /// <inheritdoc />
        public string Value { get; set; }

        /// <summary>
        /// Returns null until a change time is assigned; the setter stores whatever DateTime it is
        /// given and does not convert it to UTC or check its Kind.
        /// </summary>
        DateTime? IGlobalVariableDataContract.ChangeDateUtc
        {
            get { return ChangeDateUtc; }
        }

        DateTime? IGlobalVariableDataContractMutable.ChangeDateUtc
        {
            get { return ChangeDateUtc; }
            set { ChangeDateUtc = value; }
        }

        DateTime? IGlobalVariableDataContract.CreateDateUtc
        {
            get { return CreateDateUtc; }
        }

        DateTime? IGlobalVariableDataContractMutable.CreateDateUtc
        {
            get { return CreateDateUtc; }
            set { CreateDateUtc = value; }
        }

        long IGlobalVariableDataContract.Id
        {
            get { return Id; }
        }

        long IGlobalVariableDataContractMutable.Id
        {
            get { return Id; }
            set { Id = value; }
        }

        bool IGlobalVariableDataContract.IsInstantaneous
        {
            get { return IsInstantaneous; }
        }

        bool IGlobalVariableDataContractMutable.IsInstantaneous
        {
            get { return IsInstantaneous; }
            set { IsInstantaneous = value; }
        }

        string IGlobalVariableDataContract.KeyName
        {
            get { return KeyName; }
        }

        string IGlobalVariableDataContractMutable.KeyName
        {
            get { return KeyName; }
            set { KeyName = value; }
        }

        /// <summary>
        /// MachineId and SyntheticPopulationId are nullable, so a reader in either view must handle
        /// a missing value rather than treat it as zero.
        /// </summary>
        int? IGlobalVariableDataContract.MachineId
        {
            get { return MachineId; }
        }

        int? IGlobalVariableDataContractMutable.MachineId
        {
            get { return MachineId; }
            set { MachineId = value; }
        }

        short? IGlobalVariableDataContract.SyntheticPopulationId
        {
            get { return SyntheticPopulationId; }
        }

        short? IGlobalVariableDataContractMutable.SyntheticPopulationId
        {
            get { return SyntheticPopulationId; }
            set { SyntheticPopulationId = value; }
        }

        /// <summary>
        /// Value is a plain string with no parsing or checks here; null and empty strings are
        /// stored and returned unchanged.
        /// </summary>
        string IGlobalVariableDataContract.Value
        {
            get { return Value; }
        }

        string IGlobalVariableDataContractMutable.Value
        {
            get { return Value; }
            set { Value = value; }
        }
    }
}
