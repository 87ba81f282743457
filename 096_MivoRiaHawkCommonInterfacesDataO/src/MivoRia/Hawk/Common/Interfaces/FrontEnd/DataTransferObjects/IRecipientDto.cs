/*
 * Describes a recipient transferred to the front end, with an id, names, email and recipient type.
 * Through IEquatable, one recipient can be compared with another IRecipientDto.
 */
using MivoRia.Common.Interfaces.UI.DataTransferObjects;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;

namespace MivoRia.Hawk.Common.Interfaces.FrontEnd.DataTransferObjects
{
    public interface IRecipientDto : IDto, IEquatable<IRecipientDto>
    {
        long Id { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string Email { get; set; }
        AvailableRecipientType RecipientType { get; set; }
    }
}
