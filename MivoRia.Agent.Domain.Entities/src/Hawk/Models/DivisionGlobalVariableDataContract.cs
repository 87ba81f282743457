/*
 * Groups the global variables of one division with its id and change time. Writers get an IList,
 * and readers get an IReadOnlyList view of the same list object.
 */
using System;
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class DivisionGlobalVariableDataContract : IDivisionGlobalVariableDataContract, IDivisionGlobalVariableDataContractMutable
    {
        #region Properties


        #region Interfaces Properties


        /// <summary>
        /// The Utc suffix is not enforced: DateTime keeps whatever Kind the assigner supplies.
        /// </summary>
        public DateTime ChangeDateUtc { get; set; }
        DateTime IDivisionGlobalVariableDataContract.ChangeDateUtc => ChangeDateUtc;
        DateTime IDivisionGlobalVariableDataContractMutable.ChangeDateUtc
        {
            get => ChangeDateUtc;
            set => ChangeDateUtc = value;
        }


        public int DivisionId { get; set; }
        int IDivisionGlobalVariableDataContract.DivisionId => DivisionId;
        int IDivisionGlobalVariableDataContractMutable.DivisionId
        {
            get => DivisionId;
            set => DivisionId = value;
        }


        public IList<IGlobalVariableDataContract> GlobalVariables { get; set; }
        /// <summary>
        /// Casts instead of copying, so readers see later edits. Null gives null, and a list that
        /// does not also implement IReadOnlyList, as List&lt;T&gt; and arrays do, throws
        /// InvalidCastException here.
        /// </summary>
        IReadOnlyList<IGlobalVariableDataContract> IDivisionGlobalVariableDataContract.GlobalVariables => (IReadOnlyList<IGlobalVariableDataContract>)GlobalVariables;
        IList<IGlobalVariableDataContract> IDivisionGlobalVariableDataContractMutable.GlobalVariables
        {
            get => GlobalVariables;
            set => GlobalVariables = value;
        }


        #endregion


        #endregion
    }
}
