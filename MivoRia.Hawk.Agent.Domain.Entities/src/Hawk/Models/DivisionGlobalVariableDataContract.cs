/*
 * Holds one division's global variables and the time they changed. The same backing properties are
 * exposed two ways: through a read-only interface for consumers and through a mutable interface
 * for code that fills the object in.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;
using System;
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Models
{
    internal class DivisionGlobalVariableDataContract : IDivisionGlobalVariableDataContract, IDivisionGlobalVariableDataContractMutable
    {
        public DateTime ChangeDateUtc { get; set; }

        public int DivisionId { get; set; }

        public IList<IGlobalVariableDataContract> GlobalVariables { get; set; }
            
        DateTime IDivisionGlobalVariableDataContract.ChangeDateUtc => ChangeDateUtc;

        DateTime IDivisionGlobalVariableDataContractMutable.ChangeDateUtc { get => ChangeDateUtc; set => ChangeDateUtc = value; }

        int IDivisionGlobalVariableDataContract.DivisionId => DivisionId;

        int IDivisionGlobalVariableDataContractMutable.DivisionId { get => DivisionId; set => DivisionId = value; }

        /// <summary>
        /// This is a hard cast, unlike the `as` casts in the locator models. A null list stays
        /// null, and a List&lt;T&gt; or an array passes straight through. Any other IList that does
        /// not also implement IReadOnlyList throws InvalidCastException when this property is read.
        /// </summary>
        IReadOnlyList<IGlobalVariableDataContract> IDivisionGlobalVariableDataContract.GlobalVariables => (IReadOnlyList<IGlobalVariableDataContract>)GlobalVariables;
        IList<IGlobalVariableDataContract> IDivisionGlobalVariableDataContractMutable.GlobalVariables { get => GlobalVariables; set => GlobalVariables = value; }
    }
}
