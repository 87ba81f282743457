/*
 * Limits a request-header item. The pattern and value strings are checked by length, with null
 * counted as 0, and the header type id must be 0 through 17. ArgumentOutOfRangeException is thrown
 * at the first field that fails.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators
{
    using System;
    using Domain.Entities.Hawk.Interfaces;

    internal class FeederAssociatedRequestHeaderFlyweightValidator : IValidator<IFeederAssociatedRequestHeaderFlyweight>
    {
        public void Validate(IFeederAssociatedRequestHeaderFlyweight value)
        {
            if ((value.ChildHostPattern?.Length ?? 0) > 255)
                throw new ArgumentOutOfRangeException("ChildHostPattern > byte.max");

            // Header names longer than 32 characters throw.
            if ((value.HeaderName?.Length ?? 0) > 32)
                throw new ArgumentOutOfRangeException("HeaderName > 32");

            if ((int)value.RequestHeaderTypeId != 0 && (int)value.RequestHeaderTypeId < 0)
                throw new ArgumentOutOfRangeException("RequestHeaderTypeId < 0");

            if ((int)value.RequestHeaderTypeId > 17)
                throw new ArgumentOutOfRangeException("RequestHeaderTypeId > 17");

            // RequestValue may hold up to 65535 characters; 65536 throws.
            if ((value.RequestValue?.Length ?? 0) > 65535)
                throw new ArgumentOutOfRangeException("RequestValue > ushort.max");
        }
    }
}
