/*
 * A creation timestamp plus the nullable id of the creating contact.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public interface ICreateDate
    {
        DateTime CreateDate { get; set; }
        int? CreateContactId { get; set; }
    }
}
