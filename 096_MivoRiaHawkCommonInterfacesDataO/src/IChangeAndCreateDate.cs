/*
 * Extends ICreateDate with a change date and a nullable changing-contact id.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public interface IChangeAndCreateDate : ICreateDate
    {
        DateTime ChangeDate { get; set; }

        int? ChangeContactId { get; set; }
    }
}
